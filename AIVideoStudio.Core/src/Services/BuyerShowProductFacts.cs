using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>What a buyer-show shoot must know of the product: its category, colours, fit and length.</summary>
public sealed record BuyerShowProductFacts(string Category, IReadOnlyList<string> Colors, string Fit, string Length)
{
    public static BuyerShowProductFacts Empty { get; } = new("", [], "", "");

    /// <summary>
    /// Reads a garment's attributes (under "attributes" or at the root); the chosen colour, when
    /// given, stands for the product's colours.
    /// </summary>
    public static BuyerShowProductFacts FromAttributes(JsonElement root, string? colorName)
    {
        var attributes = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("attributes", out var nested)
            && nested.ValueKind == JsonValueKind.Object ? nested : root;
        var colors = !string.IsNullOrWhiteSpace(colorName)
            ? [colorName.Trim()]
            : attributes.ValueKind == JsonValueKind.Object && attributes.TryGetProperty("colors", out var list) && list.ValueKind == JsonValueKind.Array
                ? list.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.String)
                    .Select(item => item.GetString()!.Trim()).Where(item => item.Length > 0).ToArray()
                : Array.Empty<string>();
        return new(Text(attributes, "category"), colors, Text(attributes, "fit"), Text(attributes, "length"));
    }

    private static string Text(JsonElement attributes, string name) =>
        attributes.ValueKind == JsonValueKind.Object && attributes.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()!.Trim()
            : "";
}
