using System.Globalization;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// How a garment really fits, read from its catalogue attributes (size chart and fit): a text for
/// the prompt author and a lock line that keeps generated images to these proportions.
/// </summary>
public sealed record ProductFitEvidence(string AuthorEvidence, string PromptLock)
{
    /// <summary>The fit evidence of garment <paramref name="garmentId"/>; null when its attributes say nothing about fit or cannot be read.</summary>
    public static async Task<ProductFitEvidence?> LoadAsync(CloudGarmentClient client, string garmentId, Action<string> log, CancellationToken cancellationToken)
    {
        try { return FromAttributes(await client.GetAttributesAsync(garmentId, cancellationToken)); }
        catch (HttpRequestException error)
        {
            log($"商品尺码依据读取失败，按通用描述继续：{error.Message}");
            return null;
        }
    }

    /// <summary>The evidence of the attributes (nested under "attributes" or at the root); null when they say nothing about fit.</summary>
    public static ProductFitEvidence? FromAttributes(JsonElement root)
    {
        var attributes = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("attributes", out var nested) && nested.ValueKind == JsonValueKind.Object
            ? nested : root;
        if (attributes.ValueKind != JsonValueKind.Object) return null;
        var rows = new List<string>();
        foreach (var key in new[] { "size_chart", "size_table" })
            if (attributes.TryGetProperty(key, out var chart) && chart.ValueKind == JsonValueKind.Array)
                foreach (var row in chart.EnumerateArray().Where(row => row.ValueKind == JsonValueKind.Object))
                {
                    var size = row.TryGetProperty("size", out var label) ? label.ToString().Trim() : "";
                    var measures = row.EnumerateObject().Where(item => item.Name != "size" && Number(item.Value) is not null)
                        .Select(item => $"{item.Name} {Number(item.Value)!.Value.ToString("0.#", CultureInfo.InvariantCulture)}cm").ToArray();
                    if (size.Length > 0 && measures.Length > 0) rows.Add($"{size}：{string.Join("，", measures)}");
                }
        var fit = ProductAttributeEvidence.Known(attributes, "fit");
        if (rows.Count == 0 && fit.Length == 0) return null;
        var author = string.Join("\n", new[] { rows.Count > 0 ? "商品尺码表（平铺实测）：" + string.Join("；", rows) : "", fit.Length > 0 ? "版型：" + fit : "" }
            .Where(line => line.Length > 0));
        var locked = "TARGET FIT LOCK: keep the garment's real proportions on the body"
            + (fit.Length > 0 ? $"; fit: {fit}" : "") + (rows.Count > 0 ? $"; measured sizes: {string.Join(" | ", rows)}" : "") + ".";
        return new ProductFitEvidence(author, locked);
    }

    private static double? Number(JsonElement value) =>
        value.ValueKind == JsonValueKind.Number ? value.GetDouble()
        : value.ValueKind == JsonValueKind.String && double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed
        : null;
}
