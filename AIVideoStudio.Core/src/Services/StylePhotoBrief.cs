using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The photography brief of a style: what its reference photos say about look and shooting.</summary>
public sealed record StylePhotoBrief(string? Summary, IReadOnlyList<string>? Traits, IReadOnlyList<string>? StyleKeywords,
    string? Photography, string? HairMakeupAndMood, IReadOnlyList<string>? ColorRelationships,
    IReadOnlyList<string>? SilhouetteAndWearing, IReadOnlyList<string>? KeyElements, string? EnergyLevel,
    IReadOnlyList<string>? PoseAndExpression, StyleCameraSignature? CameraSignature, string? ReferencePersonGender,
    int SelfiePhotoCount, int ReferencePhotoCount)
{
    public bool HasContent =>
        new[] { Summary, Photography, HairMakeupAndMood, EnergyLevel }.Any(text => !string.IsNullOrWhiteSpace(text))
        || new[] { Traits, StyleKeywords, ColorRelationships, SilhouetteAndWearing, KeyElements, PoseAndExpression }
            .Any(list => list?.Any(text => !string.IsNullOrWhiteSpace(text)) == true)
        || CameraSignature?.HasContent == true;

    /// <summary>The brief a lightweight analysis gives; it does not count the photos.</summary>
    public static StylePhotoBrief From(StyleLightweightAnalysis analysis) =>
        new(analysis.Summary, null, analysis.StyleKeywords, analysis.Photography, analysis.HairMakeupAndMood,
            analysis.ColorRelationships, analysis.SilhouetteAndWearing, analysis.KeyElements, null, null,
            analysis.CameraSignature, null, 0, 0);

    /// <summary>The "traits" of a stored style analysis; empty when it has none.</summary>
    public static IReadOnlyList<string> TraitsFromAnalysis(JsonElement analysis) =>
        analysis.ValueKind == JsonValueKind.Object && analysis.TryGetProperty("traits", out var traits)
            && traits.ValueKind == JsonValueKind.Array
            ? traits.EnumerateArray().Where(trait => trait.ValueKind == JsonValueKind.String)
                .Select(trait => trait.GetString()!).Where(trait => trait.Length > 0).ToArray()
            : [];
}
