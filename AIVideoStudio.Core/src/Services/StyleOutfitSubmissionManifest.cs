namespace AIVideoStudio.Core.Services;

/// <summary>
/// What a shoot submits from a prepared outfit session: the outfit hash that ties the photographs to
/// their look, the style, the shot ids and the SHA-256 of every image the prompts bind.
/// </summary>
public sealed record StyleOutfitSubmissionManifest(
    string OutfitHash,
    string StyleId,
    IReadOnlyList<string> ShotIds,
    IReadOnlyList<string> MediaSha256);
