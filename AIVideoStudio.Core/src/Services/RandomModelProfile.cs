using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// A made-up person for jobs without a model: the same seed and gender always give the same person, so a
/// rerun of a job shows the same face. <see cref="English"/> goes into prompts, <see cref="Summary"/> to the user.
/// </summary>
public sealed record RandomModelProfile(string Seed, string Gender, string English, string Summary)
{
    private static readonly (string English, string Chinese)[] Hair =
    [
        ("shoulder-length straight black hair", "黑色齐肩直发"),
        ("long wavy dark-brown hair", "深棕色长卷发"),
        ("a sleek low ponytail", "低马尾"),
        ("a short textured bob", "短波波头"),
        ("long straight chestnut hair", "栗色长直发"),
    ];

    private static readonly (string English, string Chinese)[] MaleHair =
    [
        ("short neat black hair", "黑色短发"),
        ("a textured crop", "纹理短发"),
        ("slightly long swept-back hair", "后梳中短发"),
    ];

    private static readonly (string English, string Chinese)[] Face =
    [
        ("an oval face", "鹅蛋脸"),
        ("a soft round face", "圆脸"),
        ("a defined jawline", "轮廓分明"),
        ("a heart-shaped face", "心形脸"),
    ];

    private static readonly (string English, string Chinese)[] Build =
    [
        ("a slim build", "纤细"),
        ("an athletic build", "健美"),
        ("an average build", "匀称"),
    ];

    /// <summary>Builds the person for <paramref name="seed"/>; an unknown gender becomes FEMALE.</summary>
    public static RandomModelProfile Create(string seed, string? gender)
    {
        var normalized = NormalizeReferenceGender(gender) ?? "FEMALE";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(normalized + "|" + seed));
        T Pick<T>(T[] items, int at) => items[hash[at] % items.Length];
        var kids = normalized == "KIDS";
        var age = kids ? 6 + hash[0] % 5 : 21 + hash[0] % 12;
        var hair = Pick(normalized == "MALE" ? MaleHair : Hair, 1);
        var face = Pick(Face, 2);
        var build = kids ? ("a healthy child build", "健康") : Pick(Build, 3);
        var person = normalized switch { "MALE" => ("man", "男"), "KIDS" => ("child", "童"), _ => ("woman", "女") };
        var english = $"a {age}-year-old East Asian {person.Item1} with {hair.English}, {face.English} and {build.Item1}";
        var summary = $"{person.Item2} · {age}岁 · {hair.Chinese} · {face.Chinese} · {build.Item2}";
        return new RandomModelProfile(seed, normalized, english, summary);
    }

    /// <summary>MALE, FEMALE or KIDS from a gender value or word; null when it names none.</summary>
    public static string? NormalizeReferenceGender(string? gender) => gender?.Trim().ToUpperInvariant() switch
    {
        "MALE" or "M" or "MAN" or "MEN" or "男" or "男性" => "MALE",
        "FEMALE" or "F" or "WOMAN" or "WOMEN" or "女" or "女性" => "FEMALE",
        "KIDS" or "KID" or "CHILD" or "CHILDREN" or "童" or "儿童" => "KIDS",
        _ => null,
    };

    /// <summary>The reference person's gender, else the one the product text names, else the preference, else FEMALE.</summary>
    public static string ResolveGender(string? referenceGender, string? productText, string? preferredGender) =>
        NormalizeReferenceGender(referenceGender) ?? GenderFromText(productText)
        ?? NormalizeReferenceGender(preferredGender) ?? "FEMALE";

    public static string ResolveGender(string? productText, string? preferredGender) =>
        ResolveGender(null, productText, preferredGender);

    /// <summary>Children's wear wins over a gender word; text naming both genders names none.</summary>
    internal static string? GenderFromText(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        if (text.Contains("童装", StringComparison.Ordinal) || text.Contains("儿童", StringComparison.Ordinal)
            || Regex.IsMatch(text, @"\b(kids?|children|toddlers?)\b", RegexOptions.IgnoreCase)) return "KIDS";
        var male = text.Contains('男') || Regex.IsMatch(text, @"\b(men|man|male|boys?|menswear)\b", RegexOptions.IgnoreCase);
        var female = text.Contains('女') || Regex.IsMatch(text, @"\b(women|woman|female|girls?|lady|ladies|womenswear)\b", RegexOptions.IgnoreCase);
        return male == female ? null : male ? "MALE" : "FEMALE";
    }
}
