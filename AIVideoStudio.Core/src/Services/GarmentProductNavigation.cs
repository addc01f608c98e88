using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The open product's neighbours in the library list: the products of its group in the same state
/// (live or archived), in the list's order (<see cref="Order"/>). Position is 1-based, 0 when the
/// product is not among them.
/// </summary>
public sealed record GarmentProductNavigation(JsonElement? Previous, JsonElement? Next, int Position, int Count)
{
    private static string Text(JsonElement value, string name) =>
        value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined) ? field.ToString() : "";

    /// <summary>The library list's order: by name when the 名称 sort is chosen, else newest update first.</summary>
    public static IEnumerable<JsonElement> Order(IEnumerable<JsonElement> products, bool byName) => byName
        ? products.OrderBy(p => Text(p, "name"), StringComparer.CurrentCulture)
        : products.OrderByDescending(p => Text(p, "updated_at"), StringComparer.Ordinal);

    public static GarmentProductNavigation Select(IEnumerable<JsonElement> products, string garment, string? group, bool archived, bool byName)
    {
        var same = products.Where(p => p.ValueKind == JsonValueKind.Object
                                       && (string.IsNullOrEmpty(group) || Text(p, "group_id") == group)
                                       && (Text(p, "archived") is "1" or "True" or "true") == archived);
        var list = Order(same, byName).ToList();
        var index = list.FindIndex(p => Text(p, "garment_id") == garment);
        return index < 0
            ? new GarmentProductNavigation(null, null, 0, list.Count)
            : new GarmentProductNavigation(index > 0 ? list[index - 1] : null, index < list.Count - 1 ? list[index + 1] : null, index + 1, list.Count);
    }
}
