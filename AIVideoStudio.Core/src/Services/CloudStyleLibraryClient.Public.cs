using System.Collections.ObjectModel;

namespace AIVideoStudio.Core.Services;

// The public style square: published snapshots of styles, their images, and their management.
public partial class CloudStyleLibraryClient
{
    public Task<List<PublicStyle>> PublicListAsync(CancellationToken cancellationToken) =>
        SendAsync<List<PublicStyle>>(HttpMethod.Get, "public/styles", null, cancellationToken);

    public Task<List<PublicStyle>> ListPublicAsync(CancellationToken cancellationToken) => PublicListAsync(cancellationToken);

    /// <summary>Every public style, hidden ones too; for administrators only (others get 403).</summary>
    public Task<List<PublicStyle>> PublicManageAsync(CancellationToken cancellationToken) =>
        SendAsync<List<PublicStyle>>(HttpMethod.Get, "public/styles?manage=true", null, cancellationToken);

    public Task<List<PublicStyle>> ListPublicAdminAsync(CancellationToken cancellationToken) => PublicManageAsync(cancellationToken);

    /// <summary>Publishes the style as it is now; publishing again replaces the earlier snapshot.</summary>
    public Task<PublicStyle> PublishAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync<PublicStyle>(HttpMethod.Post, $"styles/{Id(styleId)}/publish", null, cancellationToken);

    public Task UnpublishAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Delete, $"styles/{Id(styleId)}/publish", null, cancellationToken);

    private string PublicPath(PublicStyle style) => "public/styles/" + Id(style.PublicId);

    /// <summary>The cover; <paramref name="backgroundOnly"/> asks for its small card version.</summary>
    public Task<string> PublicCoverAsync(PublicStyle style, bool backgroundOnly = false, CancellationToken cancellationToken = default) =>
        DownloadAsync($"{PublicPath(style)}/cover{Query(backgroundOnly)}",
            CacheName("public", style.Cover?.Sha256, style.PublicId + "/cover", backgroundOnly, style.Cover?.Mime), cancellationToken);

    /// <summary>The snapshot's own background.</summary>
    public Task<string> PublicBackgroundAsync(PublicStyle style, bool thumbnail = false, CancellationToken cancellationToken = default) =>
        style.Background is { } background
            ? PublicBackgroundAsync(style, background, thumbnail, cancellationToken)
            : throw new InvalidOperationException($"公共风格「{style.DisplayTitle}」没有背景。");

    public Task<string> PublicBackgroundAsync(PublicStyle style, StyleBackground background, bool thumbnail,
        CancellationToken cancellationToken) =>
        DownloadAsync($"{PublicPath(style)}/backgrounds/{Id(background.BackgroundId)}/image{Query(thumbnail)}",
            CacheName("public", background.Sha256, style.PublicId + "/" + background.BackgroundId, thumbnail, background.Mime),
            cancellationToken);

    /// <summary>The backgrounds of the style the snapshot was published from, as they are now.</summary>
    public Task<IReadOnlyList<StyleBackground>> PublicBackgroundsAsync(PublicStyle style, CancellationToken cancellationToken) =>
        SendAsync<IReadOnlyList<StyleBackground>>(HttpMethod.Get, $"{PublicPath(style)}/backgrounds", null, cancellationToken);

    private Task<string> PublicPhotoAsync(PublicStyle style, StyleLibraryPhoto photo, bool thumbnail, CancellationToken cancellationToken) =>
        DownloadAsync($"{PublicPath(style)}/photos/{Id(photo.PhotoId)}/image{Query(thumbnail)}",
            CacheName("public", photo.Sha256, style.PublicId + "/" + photo.PhotoId, thumbnail, photo.Mime), cancellationToken);

    /// <summary>The snapshot's main reference photo.</summary>
    public Task<string> PublicReferenceAsync(PublicStyle style, bool thumbnail, CancellationToken cancellationToken) =>
        PublicPhotoAsync(style, style.Reference ?? throw new InvalidOperationException($"公共风格「{style.DisplayTitle}」没有参考图。"),
            thumbnail, cancellationToken);

    /// <summary>One of the snapshot's reference photos, taken at random.</summary>
    public Task<string> PublicReferenceVariantAsync(PublicStyle style, CancellationToken cancellationToken) =>
        style.Photos.Count == 0
            ? throw new InvalidOperationException($"公共风格「{style.DisplayTitle}」没有参考图。")
            : PublicPhotoAsync(style, style.Photos[Random.Shared.Next(style.Photos.Count)], false, cancellationToken);

    public Task<string> PublicGroomingBoardAsync(PublicStyle style, bool thumbnail = false, CancellationToken cancellationToken = default) =>
        style.Grooming is { } grooming
            ? PublicGroomingBoardAsync(style.PublicId, grooming.Sha256, grooming.Mime, thumbnail, cancellationToken)
            : throw new InvalidOperationException($"公共风格「{style.DisplayTitle}」没有固定妆发。");

    /// <summary>The grooming board with <paramref name="sha256"/> of a public style or of the style it came from.</summary>
    public Task<string> PublicGroomingBoardAsync(string publicId, string sha256, string mime, bool thumbnail = false,
        CancellationToken cancellationToken = default) =>
        DownloadAsync($"public/styles/{Id(publicId)}/grooming/{Id(sha256)}{Query(thumbnail)}",
            CacheName("grooming", sha256, publicId + "/grooming", thumbnail, mime), cancellationToken);

    public sealed record PublicPhotoBrief(StylePhotoBrief? Brief);

    /// <summary>The photography brief the service keeps for the public style; a null brief when it has none.</summary>
    public Task<PublicPhotoBrief> PublicPhotoBriefAsync(PublicStyle style, CancellationToken cancellationToken) =>
        SendAsync<PublicPhotoBrief>(HttpMethod.Get, $"{PublicPath(style)}/brief", null, cancellationToken);

    public Task<string> PublicAccessoryPhotoAsync(string publicId, StyleLibraryItem item, bool thumbnail, CancellationToken cancellationToken) =>
        DownloadAsync($"public/styles/{Id(publicId)}/items/{Id(item.ItemId)}/image{Query(thumbnail)}",
            CacheName("public", item.Sha256, publicId + "/" + item.ItemId, thumbnail, item.Mime), cancellationToken);

    public Task<string> GetPublicAccessoryImageAsync(string publicId, StyleLibraryItem item, bool thumbnail,
        CancellationToken cancellationToken) =>
        PublicAccessoryPhotoAsync(publicId, item, thumbnail, cancellationToken);

    /// <summary>The companion menu of a public board (the style published as one).</summary>
    public async Task<ObservableCollection<StyleLibraryAccessory>> PublicBoardItemsAsync(string styleId, CancellationToken cancellationToken) =>
        new(await SendAsync<List<StyleLibraryAccessory>>(HttpMethod.Get, $"public/boards/{Id(styleId)}/items", null, cancellationToken));

    /// <summary>The images generated so far for a public board's menu.</summary>
    public Task<List<StyleLibraryAccessory>> PublicGalleryAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync<List<StyleLibraryAccessory>>(HttpMethod.Get, $"public/boards/{Id(styleId)}/gallery", null, cancellationToken);
}
