namespace AIVideoStudio.Core.Services;

/// <summary>The steps of importing blank garments (bases for printing) from a supplier's folder.</summary>
public static class BlankImportWorkflow
{
    /// <summary>One colour of a blank: its front picture and, when there is one, its back.</summary>
    public sealed record Variant(string Color, SupplierImportImage Front, SupplierImportImage? Back);

    private static readonly char[] ColorSeparators = ['/', '、', ',', '，', ';', '；', '|'];

    public static IEnumerable<SupplierImportImage> SelectedImages(SupplierImportStyle style) => style.Images.Where(image => image.Selected);

    public static SupplierImportImage? Front(SupplierImportStyle style) =>
        SelectedImages(style).FirstOrDefault(image => image.View == "FRONT" && image.Kind != "COLOR_COLLECTION");

    /// <summary>The colour names in a colour field such as "白色/黑色、灰色".</summary>
    public static string[] Colors(string? text) =>
        [.. (text ?? "").Split(ColorSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct(StringComparer.Ordinal)];

    /// <summary>
    /// One variant per colour named on the style's chosen front and back pictures. A picture naming no
    /// colour serves every colour; with no colour named at all there is one default colour. Throws when
    /// a colour has no front picture.
    /// </summary>
    public static IReadOnlyList<Variant> ColorVariants(SupplierImportStyle style)
    {
        var views = SelectedImages(style).Where(image => image.Kind != "COLOR_COLLECTION" && image.View is "FRONT" or "BACK").ToList();
        var colors = views.SelectMany(image => Colors(image.Color)).Distinct(StringComparer.Ordinal).ToList();
        if (colors.Count == 0) colors.Add("默认颜色");
        bool Shows(SupplierImportImage image, string color) => Colors(image.Color) is { Length: > 0 } named ? named.Contains(color) : true;
        return [.. colors.Select(color => new Variant(color,
            views.FirstOrDefault(image => image.View == "FRONT" && Shows(image, color))
                ?? throw new InvalidOperationException($"款式 {style.StyleNo} 的{color}缺少正面图，请在核对页选择一张正面图片。"),
            views.FirstOrDefault(image => image.View == "BACK" && Shows(image, color))))];
    }
}
