using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The image a product card shows.</summary>
public static class GarmentDisplayCover
{
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.String
            ? field.GetString()! : "";

    private static bool Flag(JsonElement record, string name) =>
        record.TryGetProperty("payload", out var payload) && payload.ValueKind == JsonValueKind.Object
        && payload.TryGetProperty(name, out var flag) && flag.ValueKind == JsonValueKind.True;

    /// <summary>
    /// A model photo marked as cover, else the product's cover photo, else its first product photo,
    /// else its newest board; a default element when the product has none of these.
    /// </summary>
    public static JsonElement Select(IEnumerable<JsonElement> assets)
    {
        var list = assets.ToList();
        var modelCover = list.LastOrDefault(a => Text(a, "asset_type") == "MODEL_PHOTO" && Flag(a, "model_cover"));
        if (modelCover.ValueKind == JsonValueKind.Object) return modelCover;
        var cover = GarmentMaterialPresentation.SelectCover(list);
        if (cover.ValueKind == JsonValueKind.Object) return cover;
        var product = list.FirstOrDefault(a => Text(a, "asset_type") == "PRODUCT_SOURCE");
        return product.ValueKind == JsonValueKind.Object ? product : list.LastOrDefault(a => Text(a, "asset_type") == "LOOK_BOARD");
    }
}
