using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The open product's neighbours in the library list: the products of its group in the same state
/// (live or archived), ordered by update time as the list shows them (newest first unless
/// <c>oldestFirst</c>). Position is 1-based, 0 when the product is not among them.
/// </summary>
public sealed record GarmentProductNavigation(JsonElement? Previous, JsonElement? Next, int Position, int Count)
{
    private static string Text(JsonElement value, string name) =>
        value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined) ? field.ToString() : "";

    public static GarmentProductNavigation Select(IEnumerable<JsonElement> products, string garment, string? group, bool archived, bool oldestFirst)
    {
        var same = products.Where(p => p.ValueKind == JsonValueKind.Object
                                       && (string.IsNullOrEmpty(group) || Text(p, "group_id") == group)
                                       && (Text(p, "archived") is "1" or "True" or "true") == archived);
        var list = (oldestFirst ? same.OrderBy(p => Text(p, "updated_at"), StringComparer.Ordinal)
            : same.OrderByDescending(p => Text(p, "updated_at"), StringComparer.Ordinal)).ToList();
        var index = list.FindIndex(p => Text(p, "garment_id") == garment);
        return index < 0
            ? new GarmentProductNavigation(null, null, 0, list.Count)
            : new GarmentProductNavigation(index > 0 ? list[index - 1] : null, index < list.Count - 1 ? list[index + 1] : null, index + 1, list.Count);
    }
}
