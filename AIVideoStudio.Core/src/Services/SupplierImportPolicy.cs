namespace AIVideoStudio.Core.Services;

/// <summary>
/// Where each file of a supplier import goes: uploaded to the product (CLOUD), kept on this machine
/// (LOCAL), left for a person to decide (REVIEW) or not imported (SKIP).
/// </summary>
public static class SupplierImportPolicy
{
    public sealed record Counts(int CloudCount, int LocalCount, int ReviewCount);

    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".webp"];

    /// <summary>True for the picture types the garment library takes.</summary>
    public static bool IsImage(string? path) =>
        ImageExtensions.Contains(Path.GetExtension(path ?? "").ToLowerInvariant());

    public static string Destination(SupplierImportImage image)
    {
        if (!image.Selected) return "SKIP";
        if (image.StorageDisposition == "LOCAL" || image.Kind == "LOCAL_OUTPUT") return "LOCAL";
        if (image.StorageDisposition == "CLOUD") return "CLOUD";
        // Left to the kind: a file of no known use waits for a person.
        return image.Kind is "" or "OTHER" || !IsImage(image.Path) ? "REVIEW" : "CLOUD";
    }

    public static bool IsCloud(SupplierImportImage image) => Destination(image) == "CLOUD";

    /// <summary>A picture the AI can look at: not a finished output kept on this machine.</summary>
    public static bool IsAnalyzable(SupplierImportImage image) =>
        IsImage(image.Path) && image.Kind != "LOCAL_OUTPUT" && image.StorageDisposition != "LOCAL";

    public static Counts Summarize(IEnumerable<SupplierImportStyle> styles)
    {
        var destinations = styles.SelectMany(style => style.Images).Select(Destination).ToArray();
        return new Counts(destinations.Count(d => d == "CLOUD"), destinations.Count(d => d == "LOCAL"), destinations.Count(d => d == "REVIEW"));
    }

    public static string FormatSummary(Counts counts) =>
        $"上传清单 {counts.CloudCount} 张 · 本地保留 {counts.LocalCount} 张" + (counts.ReviewCount > 0 ? $" · 待人工核对 {counts.ReviewCount} 张" : "");
}
