namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// The pictures a V2 shoot sends. Empty paths are absent pictures; the background plates rotate
/// over the shots from BackgroundStartIndex.
/// </summary>
public sealed record StyleShootV2Assets(
    string IdentityPath,
    string ProductPath,
    string OutfitSheetPath,
    string BackgroundPath,
    string? ActionEvidencePath = null,
    string? DetailEvidencePath = null,
    string? MakeupEvidencePath = null,
    IReadOnlyList<string>? CompanionSourcePaths = null,
    IReadOnlyList<string>? BackgroundPlatePaths = null,
    int BackgroundStartIndex = 0);
