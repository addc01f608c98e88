namespace AIVideoStudio.Core.Models;

/// <summary>The kinds of <see cref="JobSubject"/>: person, pet or object; anything else counts as a pet.</summary>
public static class JobSubjectKinds
{
    public const string Person = "person";
    public const string Pet = "pet";
    public const string Object = "object";

    public static string Normalize(string? kind) => (kind ?? "").Trim().ToLowerInvariant() switch
    {
        "person" or "human" or "人物" => Person,
        "object" or "product" or "物品" or "商品" => Object,
        _ => Pet
    };

    public static string DisplayName(string? kind) => Normalize(kind) switch
    {
        Person => "人物",
        Object => "物品",
        _ => "宠物"
    };
}
