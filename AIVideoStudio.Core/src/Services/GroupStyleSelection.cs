using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Reads the rows of group-style previews and batches.</summary>
public static class GroupStyleSelection
{
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind != JsonValueKind.Null ? field.ToString() : "";

    /// <summary>The row's id (one product colour); a row without one stands for its product.</summary>
    public static string Id(JsonElement item) => Text(item, "item_id") is { Length: > 0 } id ? id : Text(item, "garment_id");

    public static string Color(JsonElement item) => Text(item, "color") is { Length: > 0 } color ? color : Text(item, "color_name");

    /// <summary>The product's chosen cover among its assets, else the picture a product card shows.</summary>
    public static JsonElement SelectCover(JsonElement product, IEnumerable<JsonElement> assets)
    {
        var list = assets.ToList();
        var chosen = Text(product, "cover_record_id");
        var cover = list.FirstOrDefault(asset => chosen.Length > 0 && Text(asset, "record_id") == chosen);
        return cover.ValueKind == JsonValueKind.Object ? cover : GarmentDisplayCover.Select(list);
    }
}
