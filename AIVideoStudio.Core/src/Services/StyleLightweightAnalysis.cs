using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The lightweight (V5) analysis of a style: one summary of its whole group of reference photos.
/// Representative photos and branches name the photos by their reference numbers ("照片1"…).
/// </summary>
public sealed record StyleLightweightAnalysis
{
    [JsonPropertyName("summary")] public string Summary { get; init; } = "";
    [JsonPropertyName("style_keywords")] public IReadOnlyList<string> StyleKeywords { get; init; } = [];
    [JsonPropertyName("color_relationships")] public IReadOnlyList<string> ColorRelationships { get; init; } = [];
    [JsonPropertyName("silhouette_and_wearing")] public IReadOnlyList<string> SilhouetteAndWearing { get; init; } = [];
    [JsonPropertyName("key_elements")] public IReadOnlyList<string> KeyElements { get; init; } = [];
    [JsonPropertyName("hair_makeup_and_mood")] public string HairMakeupAndMood { get; init; } = "";
    [JsonPropertyName("photography")] public string Photography { get; init; } = "";
    [JsonPropertyName("camera_signature")] public StyleCameraSignature? CameraSignature { get; init; }
    [JsonPropertyName("representative_photos")] public IReadOnlyList<RepresentativePhoto>? RepresentativePhotos { get; init; }
    [JsonPropertyName("branches")] public IReadOnlyList<Branch>? Branches { get; init; }

    /// <summary>A photo that stands for the style, by its reference number, and why.</summary>
    public sealed record RepresentativePhoto(
        [property: JsonPropertyName("photo")] string Photo, [property: JsonPropertyName("reason")] string Reason);

    /// <summary>A variation within the group.</summary>
    public sealed record Branch(
        [property: JsonPropertyName("name")] string Name, [property: JsonPropertyName("features")] string Features);
}
