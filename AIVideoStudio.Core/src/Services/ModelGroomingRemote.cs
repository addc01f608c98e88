namespace AIVideoStudio.Core.Services;

/// <summary>A grooming (妆发) asset saved with a library model in the cloud: its board image is named by hash.</summary>
public sealed record ModelGroomingRemote(
    string AssetId,
    string ModelStableId,
    string StyleId,
    string StyleName,
    string BoardSha256,
    string BoardMime,
    string Description,
    bool IsDefault,
    long CreatedAt,
    long UpdatedAt);
