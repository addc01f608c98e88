namespace AIVideoStudio.Core.Services;

/// <summary>A style's item policy: per category AUTO, REQUIRED or FORBIDDEN in its looks.</summary>
public static class StyleItemPolicy
{
    public static readonly IReadOnlyList<(string Category, string Label)> Categories =
    [
        ("TOP", "上装"), ("LOWER", "下装"), ("OUTER", "外套"), ("DRESS", "连衣裙"), ("SHOES", "鞋履"), ("BAG", "包袋"), ("ACCESSORY", "配饰"),
    ];

    /// <summary>One line for the style's header: the required and forbidden categories, or that all are chosen by the style.</summary>
    public static string Summary(IReadOnlyDictionary<string, string>? policy)
    {
        string Named(string value) => string.Join("、", Categories.Where(entry => policy?.GetValueOrDefault(entry.Category) == value)
            .Select(entry => entry.Label));
        var required = Named("REQUIRED");
        var forbidden = Named("FORBIDDEN");
        return required.Length + forbidden.Length == 0 ? "搭配品：按风格自动选择"
            : "搭配品：" + string.Join("；", new[] { required.Length > 0 ? "必须包含 " + required : "", forbidden.Length > 0 ? "禁止 " + forbidden : "" }
                .Where(part => part.Length > 0));
    }
}
