using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

// Generation: operations (boards, analyses, videos, director looks) that the cloud keeps by the
// request key, paid jobs (board presentations, styling analysis), looks and director sessions.
public sealed partial class CloudGarmentClient
{
    /// <summary>The operation key of client-made boards, for their idempotency keys and jobs.</summary>
    public const string BoardOperationKey = "garment.board";

    /// <summary>One board or video to submit, or (with an operation id) to query again.</summary>
    public sealed record BoardRequest(string Style, string Key, string? Operation, string Kind, int Seconds, int VariantIndex,
        int VariantCount, string[] Sources, CatalogCompanion[]? Companions, string? Gender, BoardModelReference? ModelReference);

    /// <summary>The cloud's answer for one request, or the error that kept it from answering.</summary>
    public sealed record BoardResult(BoardRequest Request, JsonElement? Response, Exception? Error);

    /// <summary>A paid job: its state (PENDING, RUNNING, SUCCEEDED, FAILED), its id and, when done, the result's address.</summary>
    public sealed record Presentation(string State, string? Id, string? ResultImageUrl, string? ErrorMessage = null);

    private static object? Model(BoardModelReference? model) => model is null ? null : new
    {
        model_id = model.ModelId, photo_sha256 = model.PhotoSha256, mode = model.Mode, person_id = model.PersonId,
        card_variant_id = model.CardVariantId,
    };

    private static object[]? Companions(CatalogCompanion[]? companions) =>
        companions?.Select(c => (object)new { source_garment = c.SourceGarment, role = c.Role, sources = c.Sources }).ToArray();

    private Task<JsonElement> BoardCoreAsync(string garment, string style, string key, int variantIndex, int variantCount,
        string[] sources, CatalogCompanion[]? companions, string? gender, BoardModelReference? model, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/boards", new
        {
            style_id = style, request_key = key, variant_index = variantIndex, variant_count = variantCount, source_ids = sources,
            companions = Companions(companions), gender, model = Model(model),
        }, ct);

    public Task<JsonElement> BoardAsync(string garment, string style, string key, int variantIndex, int variantCount,
        string[] sources, string? gender, CancellationToken ct) =>
        BoardCoreAsync(garment, style, key, variantIndex, variantCount, sources, null, gender, null, ct);

    public Task<JsonElement> BoardAsync(string garment, string style, string key, int variantIndex, int variantCount,
        string[] sources, CatalogCompanion[]? companions, string? gender, CancellationToken ct) =>
        BoardCoreAsync(garment, style, key, variantIndex, variantCount, sources, companions, gender, null, ct);

    public Task<JsonElement> BoardWithModelAsync(string garment, string style, string key, int variantIndex, int variantCount,
        string[] sources, CatalogCompanion[]? companions, string? gender, BoardModelReference model, CancellationToken ct) =>
        BoardCoreAsync(garment, style, key, variantIndex, variantCount, sources, companions, gender, model, ct);

    /// <summary>A board made from a saved material package's items.</summary>
    public Task<JsonElement> GenerateFromMaterialsAsync(string garment, string style, string[] sources, string prompt, string key, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/material-generations", new { style_id = style, source_ids = sources, prompt, request_key = key }, ct);

    /// <summary>Analyses the product's styles from its source photos: <paramref name="count"/> styles for the target scope.</summary>
    public Task<JsonElement> AnalyzeAsync(string garment, string[] sources, int count, string key, string target, string gender, CancellationToken ct) =>
        AnalyzeAsync(garment, sources, count, key, target, gender, null, ct);

    public Task<JsonElement> AnalyzeAsync(string garment, string[] sources, int count, string key, string target, string gender,
        CatalogCompanion[]? companions, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/analyses", new
        {
            source_ids = sources, count, request_key = key, target_scope = target, gender, companions = Companions(companions),
        }, ct);

    /// <summary>A short video of a board.</summary>
    public Task<JsonElement> VideoAsync(string garment, string board, int seconds, string key, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/videos", new { board_id = board, seconds, request_key = key }, ct);

    /// <summary>Submits each request (or queries it again when it has an operation id), reporting each answer as it comes.</summary>
    public async Task<BoardResult[]> BoardsAsync(string garment, BoardRequest[] requests, Func<BoardResult, Task> onResult, CancellationToken ct)
    {
        var results = new List<BoardResult>();
        foreach (var request in requests)
        {
            ct.ThrowIfCancellationRequested();
            BoardResult result;
            try
            {
                var response = !string.IsNullOrEmpty(request.Operation)
                    ? await GetAsync(Garment(garment) + "/operations/" + E(request.Operation), ct)
                    : request.Kind == "VIDEO"
                        ? await VideoAsync(garment, request.Style, request.Seconds, request.Key, ct)
                        : await BoardCoreAsync(garment, request.Style, request.Key, request.VariantIndex, request.VariantCount,
                            request.Sources, request.Companions, request.Gender, request.ModelReference, ct);
                result = new BoardResult(request, response, null);
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                result = new BoardResult(request, null, error);
            }
            results.Add(result);
            await onResult(result);
        }
        return [.. results];
    }

    /// <summary>The operation that an earlier request with this key started; null when the cloud has none.</summary>
    public async Task<JsonElement?> FindOperationAsync(string garment, string key, CancellationToken ct)
    {
        try
        {
            return await GetAsync(Garment(garment) + "/operations?request_key=" + E(key), ct);
        }
        catch (HttpRequestException error) when (error.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    /// <summary>The product's generation operations ("items"), with their state, kind, request key and style.</summary>
    public Task<JsonElement> GetGroupActivityAsync(string garment, CancellationToken ct) => GetAsync(Garment(garment) + "/activity", ct);

    /// <summary>Removes failed operations from the product's activity; their charges and results are not touched.</summary>
    public Task<JsonElement> DismissFailedGarmentRequestsAsync(string garment, string[] operations, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/activity/dismiss", new { operation_ids = operations }, ct);

    /// <summary>The styles that can be chosen for the product in the given view.</summary>
    public Task<List<JsonElement>> ListStylesAsync(string view, string garment, CancellationToken ct) =>
        ListAsync(Garment(garment) + "/styles?view=" + E(view), ct);

    // Paid jobs.

    /// <summary>Starts the paid styling analysis of the product (<paramref name="count"/> styles, else the service's own number); a finished one is answered again unless forced.</summary>
    public async Task<Presentation> StartStylingAnalysisAsync(string garment, bool force, CancellationToken ct = default, int? count = null) =>
        ToPresentation(await JsonAsync(HttpMethod.Post, "garment-jobs", new { garment_id = garment, operation_key = AsyncGoodJobCatalog.StylingAnalysis.Code, force, count }, ct));

    /// <summary>The job's current state.</summary>
    public async Task<Presentation> PresentationAsync(string id, CancellationToken ct = default) =>
        ToPresentation(await GetAsync("garment-jobs/" + E(id), ct));

    private static Presentation ToPresentation(JsonElement job) => new(
        Field(job, "state"), Field(job, "id") is { Length: > 0 } id ? id : null,
        Field(job, "result_image_url") is { Length: > 0 } url ? url : null,
        Field(job, "error_message") is { Length: > 0 } message ? message : null);

    // Looks, director sessions and feedback.

    /// <summary>Records a look made on this machine from a style and the target's assets.</summary>
    public Task<JsonElement> CreateLookAsync(string garment, string style, string key, string[] targetAssetIds, int variantIndex,
        int variantCount, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/looks", new
        {
            style_id = style, request_key = key, target_asset_ids = targetAssetIds, variant_index = variantIndex, variant_count = variantCount,
        }, ct);

    /// <summary>Whether the cloud can plan full looks (director sessions) for the product.</summary>
    public async Task<bool> SupportsDirectorLookAsync(string garment, CancellationToken ct)
    {
        var capabilities = await GetAsync(Garment(garment) + "/capabilities", ct);
        return capabilities.ValueKind == JsonValueKind.Object && capabilities.TryGetProperty("director_look", out var value)
               && value.ValueKind == JsonValueKind.True;
    }

    /// <summary>Plans <paramref name="count"/> full looks for a style; the plan is then read with <see cref="GetDirectorSessionAsync"/>.</summary>
    public Task<JsonElement> CreateDirectorSessionAsync(string garment, string style, string key, int count, string[] sources,
        string gender, BoardModelReference? model, string[]? savedItemIds, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/director-sessions", new
        {
            style_id = style, request_key = key, count, source_ids = sources, gender, model = Model(model), saved_item_ids = savedItemIds ?? [],
        }, ct);

    private static string Session(string garment, string operation) => Garment(garment) + "/director-sessions/" + E(operation);

    /// <summary>The session with its state and its planned "looks".</summary>
    public Task<JsonElement> GetDirectorSessionAsync(string garment, string operation, CancellationToken ct) =>
        GetAsync(Session(garment, operation), ct);

    /// <summary>The looks generated from the session so far ("looks").</summary>
    public Task<JsonElement> GetDirectorLooksAsync(string garment, string operation, CancellationToken ct) =>
        GetAsync(Session(garment, operation) + "/looks", ct);

    /// <summary>Saves manual changes to a planned look; <paramref name="revision"/> is the plan revision they were made on.</summary>
    public Task<JsonElement> EditDirectorLookAsync(string garment, string operation, int index, int revision,
        IReadOnlyDictionary<string, object?> changes, CancellationToken ct) =>
        JsonAsync(HttpMethod.Patch, Session(garment, operation) + "/looks/" + index, new { revision, changes }, ct);

    /// <summary>Generates the image of one planned look.</summary>
    public Task<JsonElement> GenerateDirectorLookAsync(string garment, string session, int lookIndex, string key, CancellationToken ct,
        int? planRevision = null) =>
        JsonAsync(HttpMethod.Post, Session(garment, session) + "/looks/" + lookIndex + "/generate",
            new { request_key = key, plan_revision = planRevision }, ct);

    /// <summary>The latest automatic review of a look ("latest_event").</summary>
    public Task<JsonElement> GetDirectorFeedbackAsync(string garment, string look, CancellationToken ct) =>
        GetAsync(Garment(garment) + "/looks/" + E(look) + "/review", ct);

    /// <summary>The user's rating of a look: "found", and when found its "scores", "issues" and "comment".</summary>
    public Task<JsonElement> GetLookFeedbackAsync(string garment, string look, CancellationToken ct) =>
        GetAsync(Garment(garment) + "/looks/" + E(look) + "/feedback", ct);

    public Task<JsonElement> SaveLookFeedbackAsync(string garment, string look, IReadOnlyDictionary<string, int> scores, string[] issues,
        string comment, CancellationToken ct) =>
        JsonAsync(HttpMethod.Put, Garment(garment) + "/looks/" + E(look) + "/feedback", new { scores, issues, comment }, ct);
}
