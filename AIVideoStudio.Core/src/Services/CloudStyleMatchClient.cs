using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The style-library client with the cloud's style-match service: grading the team's products
/// against a style (product match reports) and the recipe batches of outfit images, whose samples
/// are approved before the rest is generated. Reports and batches come as the service's JSON
/// (snake_case: batch_id, status, items…). A refused request throws <see cref="StyleLibraryRequestException"/>.
/// Images are cached where the other style-library clients keep theirs.
/// </summary>
public sealed class CloudStyleMatchClient : CloudStyleLibraryClient
{
    private const string Api = "api/style-match/";

    /// <summary>One page of match reports is this many rows; a full page means more may follow.</summary>
    public const int PageSize = 100;

    private readonly string _baseUrl;
    private readonly string? _token;

    public CloudStyleMatchClient(HttpClient http, string baseUrl, string? token)
        : base(http, baseUrl, token, Path.Combine(AppPaths.RootDirectory, "style-library-cache"))
    {
        _baseUrl = baseUrl;
        _token = token;
    }

    /// <summary>A matching run: its batch, its state ("queued", "running", "succeeded"…) and, for a dry run, the priced products.</summary>
    public sealed record Matching(string BatchId, string Status, IReadOnlyList<JsonElement>? Products);

    private static string Id(string value) => Uri.EscapeDataString(value);

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        try
        {
            return (await CloudHttp.SendAsync<T>(Http, method, _baseUrl, Api + path, _token, body, cancellationToken))!;
        }
        catch (HttpRequestException error) when (error.StatusCode is { } status)
        {
            throw new StyleLibraryRequestException(status, error.Message, error);
        }
    }

    /// <summary>
    /// Starts grading the products; while the product pool is unchanged the service answers with
    /// the earlier run of the style instead of starting another.
    /// </summary>
    public Task<Matching> StartMatchingAsync(StyleMatchStartRequest request, CancellationToken cancellationToken) =>
        SendAsync<Matching>(HttpMethod.Post, "matchings", request, cancellationToken);

    public Task<Matching> GetMatchingAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<Matching>(HttpMethod.Get, "matchings/" + Id(batchId), null, cancellationToken);

    /// <summary>The style's match reports, newest first, from <paramref name="offset"/>.</summary>
    public Task<IReadOnlyList<JsonElement>> ListPageAsync(string styleId, int offset, CancellationToken cancellationToken) =>
        SendAsync<IReadOnlyList<JsonElement>>(HttpMethod.Get, $"styles/{Id(styleId)}/reports?offset={offset}&limit={PageSize}",
            null, cancellationToken);

    /// <summary>One report with its graded items; 404 when the service holds no such batch.</summary>
    public Task<JsonElement> GetAsync(string styleId, string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Get, $"styles/{Id(styleId)}/reports/{Id(batchId)}", null, cancellationToken);

    /// <summary>
    /// The price in cents of analysing the <paramref name="selected"/> products of a dry run (its
    /// products, or the run itself): products with a result to read again ("cached") are free.
    /// </summary>
    public static int Quote(JsonElement preview, IReadOnlySet<string> selected) =>
        (preview.ValueKind == JsonValueKind.Object ? preview.GetProperty("products") : preview).EnumerateArray()
            .Where(product => selected.Contains(product.GetProperty("garment_id").ToString())
                && !(product.TryGetProperty("cached", out var cached) && cached.ValueKind == JsonValueKind.True))
            .Sum(product => product.GetProperty("price_cent").GetInt32());

    // Recipe batches

    public Task<JsonElement> RecipeBatchAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Get, "recipe-batches/" + Id(batchId), null, cancellationToken);

    /// <summary>Puts the stopped items of the batch back in line; the snapshot after that.</summary>
    public Task<JsonElement> ResumeRecipeBatchAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"recipe-batches/{Id(batchId)}/resume", null, cancellationToken);

    /// <summary>
    /// Releases the held rest of the batch once its samples were seen; refused (409) when the
    /// samples changed since <paramref name="sampleFingerprint"/>.
    /// </summary>
    public Task ApproveRecipeBatchAsync(string batchId, string sampleFingerprint, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"recipe-batches/{Id(batchId)}/approve", new { sampleFingerprint }, cancellationToken);

    /// <summary>Stops the items not yet submitted; images already made or under way stay.</summary>
    public Task StopRecipeBatchAsync(string batchId, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"recipe-batches/{Id(batchId)}/stop", null, cancellationToken);
}
