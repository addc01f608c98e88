namespace AIVideoStudio.Core.Services;

/// <summary>A generated grooming look (妆发图) of a library model, as the cloud lists it.</summary>
public sealed record ModelGroomingLookRemote(
    string PreviewId,
    string ModelId,
    string AssetId,
    string StyleId,
    string StyleName,
    string ImageSha256,
    string ImageMime,
    string Description,
    long CreatedAt);
