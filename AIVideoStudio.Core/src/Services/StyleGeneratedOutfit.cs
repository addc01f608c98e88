using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>An outfit board generated for a style: the product it dresses, the archived board asset and when it was made (Unix seconds).</summary>
public sealed record StyleGeneratedOutfit
{
    [JsonPropertyName("garment_id")] public string GarmentId { get; init; } = "";
    [JsonPropertyName("garment_name")] public string GarmentName { get; init; } = "";
    [JsonPropertyName("asset_id")] public string AssetId { get; init; } = "";
    [JsonPropertyName("look_id")] public string LookId { get; init; } = "";
    [JsonPropertyName("created_at")] public long CreatedAt { get; init; }
}
