using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Whether a style's analysis is the lightweight (V5) one and whether it still describes the
/// style. The service keeps it as the style's analysis: "depthVersion" 5, the analysed photos in
/// "photoIds" (numbered 照片1, 照片2… in that order) and the <see cref="StyleLightweightAnalysis"/>
/// fields beside them.
/// </summary>
public static class StyleLightweightPresentation
{
    /// <summary>The style has a lightweight analysis, current or not.</summary>
    public static bool Applies(StyleLibraryStyle style) =>
        style.Analysis.ValueKind == JsonValueKind.Object && style.Analysis.TryGetProperty("depthVersion", out var depth)
        && depth.TryGetInt32(out var version) && version == 5;

    /// <summary>
    /// The lightweight analysis while it covers exactly the style's photos and they have not changed
    /// since; null otherwise.
    /// </summary>
    public static StyleLightweightPayload? Current(StyleLibraryStyle style)
    {
        if (!Applies(style) || style.AnalysisNeedsRefresh || !style.Analysis.TryGetProperty("photoIds", out var ids)
            || ids.ValueKind != JsonValueKind.Array) return null;
        var photoIds = ids.EnumerateArray().Select(id => id.GetString() ?? "").ToArray();
        if (!photoIds.Order(StringComparer.Ordinal).SequenceEqual(style.Photos.Select(photo => photo.PhotoId).Order(StringComparer.Ordinal)))
            return null;
        var analysis = style.Analysis.Deserialize<StyleLightweightAnalysis>(CloudHttp.Json);
        return analysis is null ? null
            : new StyleLightweightPayload(photoIds.Select((id, index) => new StyleLightweightPayload.Reference($"照片{index + 1}", id)).ToArray(), analysis);
    }

    /// <summary>The style can be applied and matched: its analysis is current and no photo is being analysed.</summary>
    public static bool Ready(StyleLibraryStyle style) =>
        Current(style) is not null && style.Photos.All(photo => photo.AnalysisStatus is null or "SUCCEEDED" or "FAILED");

    /// <summary>The reference number the current analysis gives the photo; null without one.</summary>
    public static string? Number(StyleLibraryStyle style, string photoId) =>
        Current(style)?.References.FirstOrDefault(reference => reference.PhotoId == photoId)?.Number;
}
