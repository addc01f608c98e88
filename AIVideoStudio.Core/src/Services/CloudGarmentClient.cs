using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud garment library: products and their groups, records (source photos, styles, looks,
/// boards, model photos, videos), attributes, generation operations and jobs, director sessions,
/// material packages, uploads and downloads. Relative paths are under the garment API
/// (api/v3/); a path that starts with /api/ is taken from the base URL as it is.
/// </summary>
public sealed partial class CloudGarmentClient
{
    private const string ApiRoot = "api/v3/";
    private static readonly HttpClient SharedHttp = new();

    private readonly HttpClient _http;
    private readonly string _baseUrl;
    private readonly string _token;
    private readonly string? _cacheDirectory;
    private readonly Action<string>? _log;

    /// <summary>Uses the saved settings' cloud address and account token.</summary>
    public CloudGarmentClient() : this(SharedHttp)
    {
    }

    public CloudGarmentClient(HttpClient http) : this(http, SavedBaseUrl(out var token), token)
    {
    }

    public CloudGarmentClient(HttpClient http, string baseUrl, string token) : this(http, baseUrl, token, null, null)
    {
    }

    /// <param name="cacheDirectory">Where listed collections are kept for <see cref="ReadCachedListAsync"/>; null keeps none.</param>
    /// <param name="log">Receives one line per failed request.</param>
    public CloudGarmentClient(HttpClient http, string baseUrl, string token, string? cacheDirectory, Action<string>? log)
    {
        _http = http;
        _baseUrl = baseUrl;
        _token = token;
        _cacheDirectory = cacheDirectory;
        _log = log;
        AppId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(baseUrl + "\n" + token)))[..16];
    }

    /// <summary>The account this client works for at its address, as a short stable id.</summary>
    public string AppId { get; }

    private static string SavedBaseUrl(out string token)
    {
        var settings = SettingsStore.Load();
        token = settings.CloudAccountToken ?? "";
        return Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") is { Length: > 0 } url ? url : settings.CloudBaseUrl ?? "";
    }

    /// <summary>A collection of the library as it was last listed on this machine, and when.</summary>
    public sealed record ListSnapshot(List<JsonElement> Items, DateTimeOffset SavedAt)
    {
        public bool IsFresh(TimeSpan maxAge) => DateTimeOffset.UtcNow - SavedAt <= maxAge;
    }

    /// <summary>The library model a board is worn by: its id and the sha256 of the photo used.</summary>
    public sealed record BoardModelReference(string ModelId, string PhotoSha256)
    {
        /// <summary>"saved_preset", "persistent", "preserve_current" or "auto_wear"; null for a plain library model.</summary>
        public string? Mode { get; init; }
        public string? PersonId { get; init; }
        public string? CardVariantId { get; init; }
    }

    /// <summary>A paired product worn with the target: its garment, its role (UPPER/LOWER) and its prepared references.</summary>
    public sealed record CatalogCompanion(string SourceGarment, string Role, string[] Sources);

    private static string ApiPath(string path) =>
        path.StartsWith("/api/", StringComparison.Ordinal) ? path : ApiRoot + path.TrimStart('/');

    private static string E(string value) => Uri.EscapeDataString(value);

    private static string Garment(string garment) => "garments/" + E(garment);

    private async Task<HttpResponseMessage> RawAsync(HttpMethod method, string path, HttpContent? content, CancellationToken ct)
    {
        try
        {
            return await CloudHttp.SendRawAsync(_http, method, _baseUrl, ApiPath(path), _token, content, ct);
        }
        catch (HttpRequestException error)
        {
            _log?.Invoke($"商品库请求失败：{method} {path}：{error.Message}");
            throw;
        }
    }

    private static async Task<JsonElement> ReadJsonAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var text = await response.Content.ReadAsStringAsync(ct);
        if (string.IsNullOrWhiteSpace(text)) return default;
        using var document = JsonDocument.Parse(text);
        return document.RootElement.Clone();
    }

    /// <summary>Sends <paramref name="content"/> to <paramref name="path"/> and reads the answer; an empty answer gives a default element.</summary>
    public async Task<JsonElement> SendAsync(HttpMethod method, string path, HttpContent? content = null, CancellationToken ct = default)
    {
        using var response = await RawAsync(method, path, content, ct);
        return await ReadJsonAsync(response, ct);
    }

    private Task<JsonElement> JsonAsync(HttpMethod method, string path, object? body, CancellationToken ct) =>
        SendAsync(method, path, body is null ? null : JsonContent.Create(body, body.GetType(), options: CloudHttp.Json), ct);

    private async Task<byte[]> BytesAsync(string path, CancellationToken ct)
    {
        using var response = await RawAsync(HttpMethod.Get, path, null, ct);
        return await response.Content.ReadAsByteArrayAsync(ct);
    }

    public Task<JsonElement> PostAsync(string path, HttpContent content, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, path, content, ct);

    public Task<JsonElement> GetAsync(string path, CancellationToken ct = default) => JsonAsync(HttpMethod.Get, path, null, ct);

    public Task<JsonElement> CreateAsync(string path, object body, CancellationToken ct) => JsonAsync(HttpMethod.Post, path, body, ct);

    public Task<JsonElement> UpdateAsync(string path, string id, Dictionary<string, string> changes, CancellationToken ct) =>
        JsonAsync(HttpMethod.Patch, path.TrimEnd('/') + "/" + E(id), changes, ct);

    public Task<JsonElement> DeleteAsync(string path, CancellationToken ct) => JsonAsync(HttpMethod.Delete, path, null, ct);

    /// <summary>The rows of a collection (a JSON array or an object's "items"); the list is kept for <see cref="ReadCachedListAsync"/>.</summary>
    public async Task<List<JsonElement>> ListAsync(string path, CancellationToken ct)
    {
        var items = Items(await GetAsync(path, ct));
        await SaveCachedListAsync(path, items, ct);
        return items;
    }

    /// <summary>
    /// Reads a collection page by page (limit/offset, or the server's next_offset), reporting the
    /// rows read so far after each page, until a short page or <paramref name="maxPages"/>.
    /// </summary>
    public async Task<List<JsonElement>> ListPagesAsync(string path, int pageSize, Action<List<JsonElement>>? loaded = null,
        CancellationToken ct = default, int? maxPages = null)
    {
        var all = new List<JsonElement>();
        var offset = 0;
        for (var page = 0; maxPages is null || page < maxPages; page++)
        {
            var answer = await GetAsync($"{path}{(path.Contains('?') ? '&' : '?')}limit={pageSize}&offset={offset}", ct);
            var items = Items(answer);
            all.AddRange(items);
            loaded?.Invoke([.. all]);
            if (items.Count < pageSize) break;
            offset = answer.ValueKind == JsonValueKind.Object && answer.TryGetProperty("next_offset", out var next) && next.TryGetInt32(out var value)
                ? value : offset + items.Count;
        }
        await SaveCachedListAsync(path, all, ct);
        return all;
    }

    private static List<JsonElement> Items(JsonElement answer) => answer.ValueKind switch
    {
        JsonValueKind.Array => [.. answer.EnumerateArray()],
        JsonValueKind.Object when answer.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Array => [.. items.EnumerateArray()],
        _ => [],
    };

    /// <summary>The collection as last listed by this account at this address; null when never listed or no cache is kept.</summary>
    public async Task<ListSnapshot?> ReadCachedListAsync(string path, CancellationToken ct)
    {
        if (CacheFile(path) is not { } file || !File.Exists(file)) return null;
        var saved = File.GetLastWriteTimeUtc(file);
        await using var stream = File.OpenRead(file);
        return new ListSnapshot(Items(await JsonSerializer.DeserializeAsync<JsonElement>(stream, cancellationToken: ct)),
            new DateTimeOffset(saved, TimeSpan.Zero));
    }

    private async Task SaveCachedListAsync(string path, List<JsonElement> items, CancellationToken ct)
    {
        if (CacheFile(path) is not { } file) return;
        var text = JsonSerializer.Serialize(items);
        await Task.Run(() => SettingsStore.WriteAtomic(file, stream => stream.Write(Encoding.UTF8.GetBytes(text))), ct);
    }

    private string? CacheFile(string path) => _cacheDirectory is null ? null
        : Path.Combine(_cacheDirectory, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(AppId + "\n" + path)))[..32] + ".json");

    // Products and groups.

    public Task<JsonElement> CreateAsync(string name, string sessionKey, string targetScope, CancellationToken ct) =>
        CreateAsync(name, sessionKey, targetScope, "", ct);

    /// <summary>Creates a product; the session key makes a repeated request return the product already created.</summary>
    public Task<JsonElement> CreateAsync(string name, string sessionKey, string targetScope, string group, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, "garments", new { name, session_key = sessionKey, target_scope = targetScope, group_id = group }, ct);

    /// <summary>The product's full record.</summary>
    public Task<JsonElement> GetGarmentAsync(string garment) => GetAsync(Garment(garment));

    /// <summary>Changes a product's name, target scope and group; everything made for it stays.</summary>
    public Task<JsonElement> UpdateProductAsync(string garment, string name, string targetScope, string group, CancellationToken ct) =>
        JsonAsync(HttpMethod.Patch, Garment(garment), new { name, target_scope = targetScope, group_id = group }, ct);

    /// <summary>Archives (hides) or restores a product; it keeps its id and everything made for it.</summary>
    public Task<JsonElement> SetArchivedAsync(string garment, bool archived, CancellationToken ct = default) =>
        JsonAsync(HttpMethod.Patch, Garment(garment), new { archived }, ct);

    public Task<JsonElement> CreateGroupAsync(string name, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, "garment-groups", new { name }, ct);

    public Task<JsonElement> DeleteGroupAsync(string group, CancellationToken ct) => DeleteAsync("garment-groups/" + E(group), ct);

    // Records, cover and attributes.

    /// <summary>One record of the product; a default element when it does not exist.</summary>
    public async Task<JsonElement> GetRecordAsync(string garment, string record, CancellationToken ct)
    {
        try
        {
            return await GetAsync(Garment(garment) + "/records/" + E(record), ct);
        }
        catch (HttpRequestException error) when (error.StatusCode == HttpStatusCode.NotFound)
        {
            return default;
        }
    }

    /// <summary>Makes a source photo the product's cover.</summary>
    public Task<JsonElement> SetCoverAsync(string garment, string record, CancellationToken ct) =>
        JsonAsync(HttpMethod.Put, Garment(garment) + "/cover", new { record_id = record }, ct);

    /// <summary>Marks (or unmarks) a model photo as a preferred cover.</summary>
    public Task<JsonElement> SetModelCoverAsync(string garment, string record, CancellationToken ct, bool selected = true) =>
        JsonAsync(HttpMethod.Put, Garment(garment) + "/records/" + E(record) + "/model-cover", new { selected }, ct);

    /// <summary>Hides a record (moves a board to the trash); what was made from it stays.</summary>
    public Task<JsonElement> DeleteSourceAsync(string garment, string record, CancellationToken ct) =>
        DeleteAsync(Garment(garment) + "/records/" + E(record), ct);

    public Task<JsonElement> RestoreBoardAsync(string garment, string record, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/records/" + E(record) + "/restore", null, ct);

    /// <summary>Deletes a trashed board for good.</summary>
    public Task<JsonElement> PurgeBoardAsync(string garment, string record, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/records/" + E(record) + "/purge", null, ct);

    /// <summary>The product's saved attributes ("attributes") and its latest recognition report ("report").</summary>
    public Task<JsonElement> GetAttributesAsync(string garment, CancellationToken ct) => GetAsync(Garment(garment) + "/attributes", ct);

    /// <summary>Saves reviewed attributes: whole, or merged into the saved ones.</summary>
    public Task<JsonElement> SaveAsync(string garment, object attributes, bool merge, CancellationToken ct) =>
        JsonAsync(HttpMethod.Put, Garment(garment) + "/attributes", new { attributes, merge }, ct);

    /// <summary>Recognises the attributes from 1 to <paramref name="maxSources"/> source photos; the answer is a draft report to review.</summary>
    public Task<JsonElement> RecognizeAsync(string garment, int maxSources, string[] sourceIds, CancellationToken ct)
    {
        if (sourceIds.Length == 0 || sourceIds.Length > maxSources)
            throw new ArgumentException($"请选择1到{maxSources}张商品原始资料。", nameof(sourceIds));
        return JsonAsync(HttpMethod.Post, Garment(garment) + "/attributes/recognize", new { source_ids = sourceIds }, ct);
    }

    /// <summary>Saves the user's review of source photos (kind, view, colours).</summary>
    public Task<JsonElement> SaveSourceReviewsAsync(string garment, IEnumerable<GarmentSourceReview> reviews, CancellationToken ct) =>
        JsonAsync(HttpMethod.Put, Garment(garment) + "/source-reviews", new
        {
            items = reviews.Select(review => new { record_id = review.Id, kind = review.Kind, view = review.View, colors = review.Colors }).ToArray(),
        }, ct);

    // What the records say about finished generations.

    private static string Field(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined)
            ? field.ToString() : "";

    private static string PayloadField(JsonElement record, string name) =>
        record.ValueKind == JsonValueKind.Object && record.TryGetProperty("payload", out var payload) ? Field(payload, name) : "";

    private static bool IsBoard(JsonElement record) =>
        Field(record, "kind") == "ASSET" && (Field(record, "asset_type") is "LOOK_BOARD" || PayloadField(record, "asset_type") is "LOOK_BOARD");

    /// <summary>The look whose board the operation made, among the product's records (live or trashed); null when none is there yet.</summary>
    public static string? FindArchivedBoardLook(string garment, string operation, IEnumerable<JsonElement> records) =>
        records.Where(record => IsBoard(record) && (Field(record, "garment_id") is "" || Field(record, "garment_id") == garment)
                                && (Field(record, "operation_id") == operation || PayloadField(record, "operation_id") == operation))
            .Select(record => Field(record, "parent_id")).FirstOrDefault(look => look.Length > 0);

    /// <summary>Whether the board a generation answer names (by look or operation) is already among the records.</summary>
    public static bool HasArchivedBoard(string garment, JsonElement result, IEnumerable<JsonElement> records)
    {
        var look = Field(result, "look_id");
        var operation = Field(result, "operation_id");
        var boards = records as IList<JsonElement> ?? records.ToList();
        return (look.Length > 0 && boards.Any(record => IsBoard(record) && Field(record, "parent_id") == look))
               || (operation.Length > 0 && FindArchivedBoardLook(garment, operation, boards) is not null);
    }

    /// <summary>The ids of the style records that already have a look made from them.</summary>
    public static HashSet<string> GeneratedStyleIds(IEnumerable<JsonElement> records) =>
        records.Where(record => Field(record, "kind") == "LOOK" && Field(record, "deleted") is not ("true" or "True" or "1"))
            .Select(record => Field(record, "style_id")).Where(style => style.Length > 0).ToHashSet(StringComparer.Ordinal);

    /// <summary>The style records of the newest analysis (those sharing its batch), oldest first.</summary>
    public static JsonElement[] LatestStyleBatch(IEnumerable<JsonElement> records)
    {
        var styles = records.Where(record => Field(record, "kind") == "STYLE").ToArray();
        if (styles.Length == 0) return [];
        static long Created(JsonElement record) => long.TryParse(Field(record, "created_at_ms"), out var value) ? value : 0;
        var batch = PayloadField(styles.MaxBy(Created), "batch_id");
        return [.. styles.Where(style => PayloadField(style, "batch_id") == batch).OrderBy(Created)];
    }
}
