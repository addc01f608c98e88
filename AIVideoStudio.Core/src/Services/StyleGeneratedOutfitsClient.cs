/*
 * Lists a style's generated outfit boards from the style-library service, page by page, and caches
 * each board's thumbnail or original as a local JPEG. The list methods return a Page whose
 * NextOffset and Total drive further paging. The three image methods all go through DownloadAsync,
 * which returns the cached file when it exists and otherwise downloads it.
 */
using System.Text.Json.Serialization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The outfit boards generated for a style, page by page, and their images: thumbnails and
/// originals are downloaded once into <c>style-generated-outfits</c> under the data folder.
/// </summary>
public sealed class StyleGeneratedOutfitsClient(HttpClient http, string baseUrl, string token, string rootDirectory)
{
    private const string Api = "api/style-library/styles/";
    private const int PageSize = 20;

    public sealed record Page(
        [property: JsonPropertyName("items")] IReadOnlyList<StyleGeneratedOutfit> Items,
        [property: JsonPropertyName("next_offset")] int NextOffset,
        [property: JsonPropertyName("total")] int Total)
    {
        public IReadOnlyList<StyleGeneratedOutfit> Outfits => Items;
        /// <summary>
        /// For example, next_offset 20 with total 45 gives true, while next_offset 45 with total 45
        /// gives false.
        /// </summary>
        public bool HasMore => NextOffset < Total;
    }

    /// <summary>
    /// A null reply becomes an empty page whose NextOffset and Total both equal offset, so HasMore
    /// is false and paging stops there.
    /// </summary>
    public async Task<Page> ListAsync(string styleId, int offset, int limit, CancellationToken cancellationToken) =>
        await CloudHttp.SendAsync<Page>(http, HttpMethod.Get, baseUrl,
            $"{Api}{Uri.EscapeDataString(styleId)}/generated-outfits?offset={offset}&limit={limit}", token, null, cancellationToken)
        ?? new Page([], offset, offset);

    public Task<Page> PageAsync(string styleId, int offset, CancellationToken cancellationToken) =>
        ListAsync(styleId, offset, PageSize, cancellationToken);

    public Task<string> ThumbnailAsync(StyleGeneratedOutfit outfit, CancellationToken cancellationToken) =>
        DownloadAsync(outfit, "thumbnail", cancellationToken);

    public Task<string> OriginalAsync(StyleGeneratedOutfit outfit, CancellationToken cancellationToken) =>
        DownloadAsync(outfit, "original", cancellationToken);

    /// <summary>The original, for opening in a viewer outside the page's lifetime.</summary>
    public Task<string> FullImageAsync(StyleGeneratedOutfit outfit) => OriginalAsync(outfit, CancellationToken.None);

    private async Task<string> DownloadAsync(StyleGeneratedOutfit outfit, string kind, CancellationToken cancellationToken)
    {
        // Characters invalid in file names become '_', so garment "g1" and asset "a/2" give
        // "g1_a_2-thumbnail.jpg" for the thumbnail.
        var target = Path.Combine(rootDirectory, "style-generated-outfits",
            string.Concat((outfit.GarmentId + "_" + outfit.AssetId).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) +
            "-" + kind + ".jpg");
        // A file already at the target is returned as it is, without a request.
        if (File.Exists(target)) return target;
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, baseUrl,
            $"api/style-library/generated-outfits/{Uri.EscapeDataString(outfit.GarmentId)}/{Uri.EscapeDataString(outfit.AssetId)}/{kind}",
            token, null, cancellationToken);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        // The body is written to a uniquely named temporary file and only then moved into place,
        // so a half-written download never sits at the target path, where the existence check
        // above would take it as complete.
        var temporary = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await using (var file = File.Create(temporary)) await response.Content.CopyToAsync(file, cancellationToken);
        File.Move(temporary, target, true);
        return target;
    }
}
