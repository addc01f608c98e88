namespace AIVideoStudio.Core.Services;

// A style's cover, backgrounds and grooming board.
public partial class CloudStyleLibraryClient
{
    public Task<string> CoverAsync(string styleId, StyleCover cover, CancellationToken cancellationToken) =>
        CoverAsync(styleId, cover, false, cancellationToken);

    public Task<string> CoverThumbnailAsync(string styleId, StyleCover cover, CancellationToken cancellationToken) =>
        CoverAsync(styleId, cover, true, cancellationToken);

    /// <summary>
    /// The thumbnail flag goes to both the query and the cache name, so a full cover and a
    /// thumbnail are requested and cached as separate files.
    /// </summary>
    private Task<string> CoverAsync(string styleId, StyleCover cover, bool thumbnail, CancellationToken cancellationToken) =>
        DownloadAsync($"styles/{Id(styleId)}/cover{Query(thumbnail)}",
            CacheName("covers", cover.Sha256, styleId + "/cover", thumbnail, cover.Mime), cancellationToken);

    /// <summary>
    /// The file goes up as the "image" part. The answer is the updated style.
    /// </summary>
    public Task<StyleLibraryStyle> UploadCoverAsync(string styleId, string path, CancellationToken cancellationToken) =>
        UploadAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}/cover", null, [("image", path)], cancellationToken);

    /// <summary>
    /// The answer is the style without its cover, so callers can replace their copy.
    /// </summary>
    public Task<StyleLibraryStyle> ClearCoverAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Delete, $"styles/{Id(styleId)}/cover", null, cancellationToken);

    // Backgrounds

    public Task<string> BackgroundAsync(string styleId, StyleBackground background, CancellationToken cancellationToken) =>
        BackgroundAsync(styleId, background, false, cancellationToken);

    public Task<string> BackgroundThumbnailAsync(string styleId, StyleBackground background, CancellationToken cancellationToken) =>
        BackgroundAsync(styleId, background, true, cancellationToken);

    /// <summary>
    /// The cache key joins the style id and the background id, because one style holds several
    /// backgrounds.
    /// </summary>
    private Task<string> BackgroundAsync(string styleId, StyleBackground background, bool thumbnail, CancellationToken cancellationToken) =>
        DownloadAsync($"styles/{Id(styleId)}/backgrounds/{Id(background.BackgroundId)}/image{Query(thumbnail)}",
            CacheName("backgrounds", background.Sha256, styleId + "/" + background.BackgroundId, thumbnail, background.Mime),
            cancellationToken);

    /// <summary>The photos whose background extraction the service reserved room for.</summary>
    public sealed record BackgroundClaim(IReadOnlyList<string> Granted);

    /// <summary>
    /// Reserves room among the style's backgrounds for the ones about to be extracted, so that two
    /// clients cannot fill the same places; null when the service holds no reservations.
    /// </summary>
    public Task<BackgroundClaim?> ClaimBackgroundsAsync(string styleId, IReadOnlyList<StyleBackgroundClaimItem> items,
        CancellationToken cancellationToken) =>
        SendAsync<BackgroundClaim?>(HttpMethod.Post, $"styles/{Id(styleId)}/backgrounds/claims", new { items }, cancellationToken);

    /// <summary>
    /// This gives back the places reserved by ClaimBackgroundsAsync for the listed backgrounds, so
    /// other clients can use them.
    /// </summary>
    public Task ReleaseBackgroundClaimsAsync(string styleId, IReadOnlyList<string> backgroundIds, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, $"styles/{Id(styleId)}/backgrounds/claims/release", new { backgroundIds }, cancellationToken);

    /// <summary>Saves the background extracted from <paramref name="photoId"/> (whose bytes had <paramref name="sourceSha256"/>).</summary>
    public Task<StyleLibraryStyle> UploadBackgroundAsync(string styleId, string backgroundId, string photoId, string sourceSha256,
        string path, bool makeCurrent, CancellationToken cancellationToken) =>
        UploadAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}/backgrounds/{Id(backgroundId)}",
            new { photoId, sourceSha256, makeCurrent }, [("image", path)], cancellationToken);

    /// <summary>
    /// The answer is the updated style, including which background is now active.
    /// </summary>
    public Task<StyleLibraryStyle> DeleteBackgroundAsync(string styleId, string backgroundId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Delete, $"styles/{Id(styleId)}/backgrounds/{Id(backgroundId)}", null, cancellationToken);

    /// <summary>
    /// The background id goes in the body, and the route stays fixed at "active".
    /// </summary>
    public Task<StyleLibraryStyle> SetActiveBackgroundAsync(string styleId, string backgroundId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}/backgrounds/active", new { backgroundId }, cancellationToken);

    // Grooming

    /// <summary>Saves the grooming board at <paramref name="boardPath"/>, taken from the photo <paramref name="photoId"/>.</summary>
    public Task<StyleLibraryStyle> SaveGroomingAsync(string styleId, string photoId, string sourceSha256, string description,
        string boardPath, CancellationToken cancellationToken) =>
        UploadAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}/grooming",
            new { photoId, sourceSha256, description }, [("image", boardPath)], cancellationToken);

    /// <summary>Takes the style's grooming board off the style, so no client syncs it back.</summary>
    public Task<StyleLibraryStyle> DeleteGroomingAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Delete, $"styles/{Id(styleId)}/grooming", null, cancellationToken);

    /// <summary>
    /// A style has a single board, so its cache key is the style id plus "/grooming".
    /// </summary>
    public Task<string> GroomingBoardAsync(string styleId, StyleGrooming grooming, bool thumbnail, CancellationToken cancellationToken) =>
        DownloadAsync($"styles/{Id(styleId)}/grooming{Query(thumbnail)}",
            CacheName("grooming", grooming.Sha256, styleId + "/grooming", thumbnail, grooming.Mime), cancellationToken);
}
