/*
 * Immutable resolved style: main background, every existing background path, downloaded
 * companions, and a policy map set only for private styles.
 */
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform.StyleShootV2;

public sealed record StyleShootV2StyleAssets(
    string StyleName,
    bool IsPublic,
    string BackgroundPath,
    IReadOnlyList<StyleShootV2Companion> Companions,
    IReadOnlyDictionary<string, string>? ItemPolicy,
    string BackgroundLabel = "",
    IReadOnlyList<string>? BackgroundPaths = null)
{
    /// <summary>
    /// False for an empty or whitespace path.
    /// </summary>
    public bool HasBackground => !string.IsNullOrWhiteSpace(BackgroundPath);
}
