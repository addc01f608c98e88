/*
 * Holds one grooming asset's identifiers, board file path, hash and metadata as an immutable
 * record.
 */
namespace AIVideoStudio.App.Platform;

/// <summary>
/// The last three parameters are optional and default to an empty crop path, Remote false and
/// "image/png".
/// </summary>
public sealed record ModelGroomingAsset(
    string AssetId,
    string ModelId,
    string StyleId,
    string StyleName,
    string BoardPath,
    string Sha256,
    string Description,
    long CreatedAt,
    bool IsDefault,
    string SourceCropPath = "",
    bool Remote = false,
    string BoardMime = "image/png");
