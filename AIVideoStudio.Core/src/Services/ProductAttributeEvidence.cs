using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>What a garment's catalogue attributes say about it, as facts for the author of a generated look.</summary>
public static class ProductAttributeEvidence
{
    private static readonly (string Key, string Label)[] Fields =
        [("category", "品类"), ("product_type", "商品"), ("fit", "版型"), ("length", "衣长"), ("features", "特点"), ("summary", "概述")];

    /// <summary>
    /// One line of the known attributes of <paramref name="garmentId"/> and, when a colour is
    /// chosen, that colour; null when nothing is known or the attributes cannot be read.
    /// </summary>
    public static async Task<string?> LoadAsync(CloudGarmentClient client, string garmentId, string? selectedColor, Action<string> log,
        CancellationToken cancellationToken)
    {
        JsonElement root;
        try { root = await client.GetAttributesAsync(garmentId, cancellationToken); }
        catch (HttpRequestException error)
        {
            log($"商品属性依据读取失败，按通用描述继续：{error.Message}");
            return null;
        }
        var attributes = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("attributes", out var nested) && nested.ValueKind == JsonValueKind.Object
            ? nested : root;
        var parts = Fields.Select(field => (field.Label, Value: Known(attributes, field.Key))).Where(part => part.Value.Length > 0)
            .Select(part => $"{part.Label}：{part.Value}").ToList();
        if (!string.IsNullOrWhiteSpace(selectedColor)) parts.Add("目标颜色：" + selectedColor.Trim());
        return parts.Count == 0 ? null : "商品属性依据：" + string.Join("；", parts);
    }

    /// <summary>A text attribute that is filled in; recognition marks what it could not tell as "待确认".</summary>
    internal static string Known(JsonElement attributes, string key) =>
        attributes.ValueKind == JsonValueKind.Object && attributes.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.String
        && value.GetString()!.Trim() is { Length: > 0 } text && text != "待确认" ? text : "";
}
