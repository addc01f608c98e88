using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Reads the items of a product match report: each product ("garment_id", "status", "result")
/// graded HIGH, MEDIUM, LOW or INSUFFICIENT by "intrinsic_grade" and "styling_grade", and each of
/// its colours ("result.colors") graded the same way. A filter is a metric (one of those two, or
/// "color_" before one of them for the colours) and a grade; "ALL" keeps everything and "PENDING"
/// keeps the products not yet (or not successfully) graded.
/// </summary>
public static class StyleMatchPresentation
{
    private const string ColorPrefix = "color_";

    public static bool Matches(JsonElement item, string metric, string grade) => grade switch
    {
        "ALL" => true,
        "PENDING" => Text(item, "status") != "SUCCEEDED" || !HasResult(item, out _),
        _ => HasResult(item, out var result) && (metric.StartsWith(ColorPrefix, StringComparison.Ordinal)
            ? Colors(result).Any(color => Text(color, metric[ColorPrefix.Length..]) == grade)
            : Text(result, metric) == grade),
    };

    /// <summary>The product's graded colours; a colour metric filtered to one grade keeps only the colours of that grade.</summary>
    public static IReadOnlyList<JsonElement> FilteredColors(JsonElement item, string metric, string grade)
    {
        if (!HasResult(item, out var result)) return [];
        var colors = Colors(result);
        return metric.StartsWith(ColorPrefix, StringComparison.Ordinal) && grade is not ("ALL" or "PENDING")
            ? colors.Where(color => Text(color, metric[ColorPrefix.Length..]) == grade).ToArray()
            : colors.ToArray();
    }

    /// <summary>How far the product's colours were graded one by one.</summary>
    public static string Coverage(JsonElement item) =>
        !HasResult(item, out var result) ? "尚无逐色结果"
        : Colors(result).Count() is var count and > 0 ? $"已逐色分析 {count} 个颜色"
        : "历史结果未逐色分析，需重新分析";

    /// <summary>
    /// The rows of a batch preview (one per product colour, "garment_id" and "color") whose colour
    /// passes the filter in the report's successfully graded products.
    /// </summary>
    public static IReadOnlyList<JsonElement> GenerationItems(JsonElement preview, JsonElement report, string metric, string grade)
    {
        var wanted = report.GetProperty("items").EnumerateArray()
            .Where(item => Text(item, "status") == "SUCCEEDED" && Matches(item, metric, grade))
            .SelectMany(item => FilteredColors(item, metric, grade).Select(color => (Text(item, "garment_id"), Text(color, "name"))))
            .ToHashSet();
        return preview.GetProperty("items").EnumerateArray()
            .Where(row => wanted.Contains((Text(row, "garment_id"), Text(row, "color"))))
            .ToArray();
    }

    private static bool HasResult(JsonElement item, out JsonElement result) =>
        item.TryGetProperty("result", out result) && result.ValueKind == JsonValueKind.Object;

    private static IEnumerable<JsonElement> Colors(JsonElement result) =>
        result.TryGetProperty("colors", out var colors) && colors.ValueKind == JsonValueKind.Array ? colors.EnumerateArray() : [];

    private static string Text(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) ? value.ToString() : "";
}
