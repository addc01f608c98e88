namespace AIVideoStudio.Core.Services;

// The pictures the style detail view shows: reference thumbnails, the large original and the
// current background. The card's upload time keeps a replaced card from reading an older cached
// file.
public partial class CloudStyleLibraryClient
{
    public Task<string> CardPreviewPathAsync(string styleId, long cardUploadedAt, string photoId, string? thumb,
        CancellationToken cancellationToken) =>
        DownloadAsync($"styles/{Id(styleId)}/photos/{Id(photoId)}/image{Query(true)}",
            CacheName("photos", thumb, $"{styleId}/{photoId}/{cardUploadedAt}", true, null), cancellationToken);

    /// <summary>The photo's original, or the style's cover when no photo is named.</summary>
    public Task<string> OriginalPathAsync(string styleId, long cardUploadedAt, string? sha256, string? photoId,
        CancellationToken cancellationToken) =>
        string.IsNullOrEmpty(photoId)
            ? DownloadAsync($"styles/{Id(styleId)}/cover", CacheName("covers", sha256, $"{styleId}/cover/{cardUploadedAt}", false, null), cancellationToken)
            : DownloadAsync($"styles/{Id(styleId)}/photos/{Id(photoId)}/image",
                CacheName("photos", sha256, $"{styleId}/{photoId}/{cardUploadedAt}", false, null), cancellationToken);

    /// <summary>The small image of the style's current background.</summary>
    public async Task<string> CardBackgroundPreviewPathAsync(string styleId, long cardUploadedAt, CancellationToken cancellationToken)
    {
        var style = await GetAsync(styleId, cancellationToken);
        return style.Background is { } background
            ? await BackgroundThumbnailAsync(styleId, background, cancellationToken)
            : throw new InvalidOperationException("风格还没有当前背景。");
    }
}
