using System.Text.Json;

namespace AIVideoStudio.Core.Services;

// Group-style batches (one style applied to a product group), style boards by group, the outfit
// catalog, and catalog reference photos.
public sealed partial class CloudGarmentClient
{
    private const string GroupStyleBatches = "group-style-batches";

    private static string GroupBoards(string group) => "garment-groups/" + E(group) + "/style-boards";

    /// <summary>The board requests group-style batches have made for the product (items), and the ones dismissed.</summary>
    public Task<JsonElement> GetGroupStyleActivityAsync(string garment, CancellationToken ct) =>
        GetAsync(Garment(garment) + "/group-style-activity", ct);

    /// <summary>The styles that have boards among the group's products (items: style_key, name, board_count).</summary>
    public Task<JsonElement> GetGroupStyleTrashStylesAsync(string group, CancellationToken ct) => GetAsync(GroupBoards(group), ct);

    /// <summary>How many boards of the styles the group holds now, with a fingerprint of that set.</summary>
    public Task<JsonElement> PreviewGroupStyleTrashAsync(string group, string[] styleKeys, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupBoards(group) + "/preview", new { style_keys = styleKeys }, ct);

    /// <summary>Moves the styles' boards to the trash, only if they are still the set the fingerprint was taken of.</summary>
    public Task<JsonElement> TrashGroupStyleAsync(string group, string[] styleKeys, string fingerprint, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupBoards(group) + "/trash", new { style_keys = styleKeys, fingerprint }, ct);

    /// <summary>The styles of the outfit catalog within a group (all groups when empty): style_key, name, product_count.</summary>
    public Task<List<JsonElement>> GetOutfitCatalogStylesAsync(string group, CancellationToken ct) =>
        ListAsync("garments/outfit-catalog/styles?group_id=" + E(group), ct);

    /// <summary>What applying the board's style to the group would make, per product colour, with its fingerprint.</summary>
    public Task<JsonElement> PreviewGroupStyleWithPersonAsync(string garment, string board, string group, string existingPolicy,
        string? gender, BoardModelReference? model, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupStyleBatches + "/preview", new
        {
            garment_id = garment, board_id = board, group_id = group, existing_policy = existingPolicy, gender, model = Model(model),
        }, ct);

    /// <summary>Starts (and pays for) the batch over the chosen rows of the preview the fingerprint was taken of.</summary>
    public Task<JsonElement> ConfirmSelectedGroupStyleWithPersonAsync(string garment, string board, string group, string existingPolicy,
        string batch, string fingerprint, string[] selectedIds, string? gender, BoardModelReference? model, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupStyleBatches, new
        {
            batch_id = batch, garment_id = garment, board_id = board, group_id = group, existing_policy = existingPolicy, fingerprint,
            selected_ids = selectedIds, gender, model = Model(model),
        }, ct);

    public Task<JsonElement> GetGroupStyleBatchAsync(string batch, CancellationToken ct) => GetAsync(GroupStyleBatches + "/" + E(batch), ct);

    /// <summary>Reads the batch and sets its unfinished items going again.</summary>
    public Task<JsonElement> ResumeGroupStyleBatchAsync(string batch, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupStyleBatches + "/" + E(batch) + "/resume", new { }, ct);

    /// <summary>Retries one failed item of the batch (paid again).</summary>
    public Task<JsonElement> RetryGroupStyleItemAsync(string batch, string item, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupStyleBatches + "/" + E(batch) + "/retry", new { garment = item }, ct);

    /// <summary>The batch's failed items that can be retried together, with a fingerprint of them.</summary>
    public Task<JsonElement> PrepareGroupStyleBatchRetryAsync(string batch, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupStyleBatches + "/" + E(batch) + "/retry-preview", new { }, ct);

    /// <summary>Retries the chosen rows of a retry preview.</summary>
    public Task<JsonElement> CreateGroupStyleBatchRetryAsync(string batch, object request, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, GroupStyleBatches + "/" + E(batch) + "/retries", request, ct);
}
