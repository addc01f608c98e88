using System.Text.Json;

namespace AIVideoStudio.Core.Services;

// What the style library page's batch records and board picker call beyond the rest of the client.
public partial class CloudStyleLibraryClient
{
    /// <summary>Goes on with the batch's items not yet generated; answers the batch as <see cref="BatchAsync"/> does.</summary>
    public Task<JsonElement> ResumeBatchAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"batches/{Id(batchId)}/resume", null, cancellationToken);

    /// <summary>Generates one failed item of the batch again (a charged request).</summary>
    public Task RetryBatchItemAsync(string batchId, string itemId, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, $"batches/{Id(batchId)}/items/{Id(itemId)}/retry", null, cancellationToken);

    /// <summary>Adds the picture at <paramref name="path"/> to the style as the photo <paramref name="photoId"/>.</summary>
    public Task<StyleLibraryStyle> UploadPhotoAsync(string styleId, string photoId, string path, CancellationToken cancellationToken) =>
        UploadAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}/photos/{Id(photoId)}", null, [("image", path)], cancellationToken);

    /// <summary>Keeps items extracted from the style's photos among the account's own accessories.</summary>
    public Task SaveAccessoriesAsync(string styleId, IReadOnlyList<string> itemIds, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, $"styles/{Id(styleId)}/items/saved", new { itemIds }, cancellationToken);
}
