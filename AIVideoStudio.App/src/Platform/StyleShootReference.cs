/*
 * Holds what a style shoot confirmation needs: the style reference, image paths, optional capture,
 * makeup and body hints, and one view merging both background fields into a list.
 */
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>风格拍摄确认用参考：推荐理由、传给图像编辑的参考图与一张缩略预览。</summary>
public sealed record StyleShootReference(
    PhotoStyleReference Reference,
    string ReferencePath,
    string PreviewPath,
    string? BackgroundPath = null,
    string? FullBodyReferencePath = null,
    string? CaptureEvidencePath = null,
    CaptureLook? SuggestedCapture = null,
    bool SuggestedHeadless = false,
    IReadOnlyList<string>? ActionEvidencePaths = null,
    string BackgroundLabel = "",
    string? MakeupPath = null,
    string? MakeupDescription = null,
    IReadOnlyList<string>? BackgroundPaths = null,
    string? BodyReferencePath = null,
    ShootBodyMetrics? BodyMetrics = null,
    string? OriginalReferencePath = null,
    bool HalfBodyHeroCrop = false)
{
    /// <summary>
    /// A non-empty BackgroundPaths wins; otherwise BackgroundPath becomes a one-item list, so []
    /// plus "a.png" gives ["a.png"], and with neither set the result is empty, never null.
    /// </summary>
    public IReadOnlyList<string> EffectiveBackgroundPaths =>
        BackgroundPaths is { Count: > 0 } ? BackgroundPaths :
        BackgroundPath is { } one ? [one] : [];
}
