using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The product an outfit workspace opens on: its id, name, colour and which layer it is.</summary>
public sealed record OutfitLookContext(string GarmentId, string Name, string Color, string TargetScope)
{
    /// <summary>The context of a product record; null when the record is missing or names no product.</summary>
    public static OutfitLookContext? FromGarment(JsonElement garment)
    {
        string Text(string name) => garment.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : "";
        if (garment.ValueKind != JsonValueKind.Object || Text("garment_id").Length == 0) return null;
        return new(Text("garment_id"), Text("name"), Text("color_name"), BoardStyleScope.Normalize(Text("target_scope")));
    }
}
