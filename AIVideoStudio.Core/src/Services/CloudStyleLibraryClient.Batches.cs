using System.Text.Json;

namespace AIVideoStudio.Core.Services;

// Batches: a style applied to every product of a garment group, and recipe batches. They come as
// the service's JSON (snake_case: batch_id, style_id, generate_count, fingerprint…).
public partial class CloudStyleLibraryClient
{
    public Task<IReadOnlyList<JsonElement>> BatchesAsync(CancellationToken cancellationToken) =>
        SendAsync<IReadOnlyList<JsonElement>>(HttpMethod.Get, "batches", null, cancellationToken);

    public Task<JsonElement> BatchAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Get, "batches/" + Id(batchId), null, cancellationToken);

    /// <summary>What applying the style to the garment group would generate and cost; nothing is started.</summary>
    public Task<JsonElement> PreviewBatchAsync(string styleId, string groupId, string duplicateMode, string gender,
        CancellationToken cancellationToken) =>
        PreviewBatchWithPersonAsync(styleId, groupId, duplicateMode, gender, null, cancellationToken);

    /// <summary><see cref="PreviewBatchAsync"/> with the model the products are worn by.</summary>
    public Task<JsonElement> PreviewBatchWithPersonAsync(string styleId, string groupId, string duplicateMode, string gender,
        CloudGarmentClient.BoardModelReference? model, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"styles/{Id(styleId)}/batch-previews",
            new { groupId, duplicateMode, gender, model }, cancellationToken);

    /// <summary>The items of the batch that can be generated again, with the fingerprint of that state.</summary>
    public Task<JsonElement> PreviewContinuationAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Get, $"batches/{Id(batchId)}/continuation", null, cancellationToken);

    /// <summary>
    /// Generates the chosen items of the batch again; <paramref name="key"/> makes a resent request
    /// the same one, and <paramref name="fingerprint"/> is refused once the batch has moved on.
    /// </summary>
    public Task ContinueBatchAsync(string batchId, string key, string fingerprint, IReadOnlyList<string> itemIds,
        CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, $"batches/{Id(batchId)}/continuation", new { key, fingerprint, itemIds }, cancellationToken);

    public Task<IReadOnlyList<JsonElement>> RecipeBatchesAsync(CancellationToken cancellationToken) =>
        SendAsync<IReadOnlyList<JsonElement>>(HttpMethod.Get, "recipe-batches", null, cancellationToken);

    public Task<JsonElement> PreviewRecipeContinuationAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Get, $"recipe-batches/{Id(batchId)}/continuation", null, cancellationToken);

    public Task ContinueRecipeBatchAsync(string batchId, string key, string fingerprint, IReadOnlyList<string> itemIds,
        CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, $"recipe-batches/{Id(batchId)}/continuation", new { key, fingerprint, itemIds }, cancellationToken);

    /// <summary>
    /// Makes the record of one product of a client-side batch: the garment's colour worn in the
    /// style. <paramref name="objectKey"/> makes the same product map to the same record; it comes
    /// back as record_id.
    /// </summary>
    public Task<JsonElement> ImportStyleAsync(string styleId, string garmentId, IReadOnlyList<string> sourceIds, string color,
        string objectKey, string gender, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"styles/{Id(styleId)}/imports",
            new { garmentId, sourceIds, color, objectKey, gender }, cancellationToken);
}
