using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

// Uploads, downloads and material packages.
public sealed partial class CloudGarmentClient
{
    private async Task<JsonElement> UploadCoreAsync(string garment, string path, string key, string assetType, string? parentId,
        string? lookId, string[]? linkedIds, CancellationToken ct)
    {
        GarmentUploadLimits.ValidateFile(path, assetType);
        using var content = new MultipartFormDataContent();
        var file = new ByteArrayContent(await File.ReadAllBytesAsync(path, ct));
        file.Headers.ContentType = new MediaTypeHeaderValue(MimeType(path));
        content.Add(file, "file", Path.GetFileName(path));
        content.Add(JsonContent.Create(new
        {
            idempotency_key = key, asset_type = assetType, parent_id = parentId, look_id = lookId, linked_ids = linkedIds ?? [],
        }, options: CloudHttp.Json), "request");
        return await SendAsync(HttpMethod.Post, Garment(garment) + "/assets", content, ct);
    }

    private static string MimeType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".webp" => "image/webp",
        ".gif" => "image/gif",
        ".mp4" => "video/mp4",
        _ => "image/png",
    };

    /// <summary>Adds a photo to the product; the key makes a repeated upload answer with the record already made.</summary>
    public Task<JsonElement> UploadAssetAsync(string garment, string path, string key, string assetType, string? parentId, CancellationToken ct) =>
        UploadCoreAsync(garment, path, key, assetType, parentId, null, null, ct);

    /// <summary>Adds a photo that belongs to a look and is linked to other records (its board, its atlas).</summary>
    public Task<JsonElement> UploadLinkedAssetAsync(string garment, string path, string key, string assetType, string lookId,
        string[] linkedIds, CancellationToken ct) =>
        UploadCoreAsync(garment, path, key, assetType, null, lookId, linkedIds, ct);

    /// <summary>Archives a board made on this machine under its look.</summary>
    public Task<JsonElement> UploadClientBoardAsync(string garment, string path, string key, string lookId, string[] targetAssetIds,
        CancellationToken ct) =>
        UploadCoreAsync(garment, path, key, "LOOK_BOARD", lookId, lookId, targetAssetIds, ct);

    /// <summary>
    /// Stores a local file's bytes for the product without making a record yet: the answer names the
    /// record id reserved for it and the stored object; <see cref="AppendJournalAsync"/> then records it.
    /// </summary>
    public async Task<(string[] ids, string attemptId, (string objectName, string sha256, long sizeBytes, string mimeType) upload)>
        UploadImportedAssetAsync(string garment, string path, string mimeType, CancellationToken ct = default)
    {
        var attemptId = Guid.NewGuid().ToString("N");
        var bytes = await File.ReadAllBytesAsync(path, ct);
        var content = new ByteArrayContent(bytes);
        content.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrEmpty(mimeType) ? MimeType(path) : mimeType);
        var answer = await SendAsync(HttpMethod.Post, Garment(garment) + "/uploads?attempt_id=" + E(attemptId), content, ct);
        string[] ids = answer.TryGetProperty("ids", out var reserved) ? [.. reserved.EnumerateArray().Select(id => id.GetString() ?? "")] : [];
        return (ids, attemptId, (Field(answer, "object_name"), Field(answer, "sha256"),
            answer.TryGetProperty("size_bytes", out var size) ? size.GetInt64() : bytes.LongLength, Field(answer, "mime_type")));
    }

    /// <summary>Appends an entry to the cloud's journal of <paramref name="kind"/> (such as asset_import), which applies it once per id.</summary>
    public Task<JsonElement> AppendJournalAsync(string kind, string id, Dictionary<string, JsonElement> fields, CancellationToken ct = default) =>
        JsonAsync(HttpMethod.Post, "garment-journal/" + E(kind), new { id, fields }, ct);

    /// <summary>The full file of a record.</summary>
    public Task<byte[]> DownloadAsync(string garment, string record, CancellationToken ct = default) =>
        BytesAsync(Garment(garment) + "/records/" + E(record) + "/content", ct);

    /// <summary>A small image of a record, or of the product's cover when no record is named.</summary>
    public Task<byte[]> DownloadThumbnailAsync(string garment, string? record = null, CancellationToken ct = default) =>
        BytesAsync(Garment(garment) + (record is null ? "/thumbnail" : "/records/" + E(record) + "/thumbnail"), ct);

    /// <summary>A job's result image (an absolute address is fetched as it is).</summary>
    public Task<byte[]> DownloadResultAsync(string url, CancellationToken ct = default) =>
        Uri.TryCreate(url, UriKind.Absolute, out var absolute) && absolute.Scheme is "http" or "https"
            ? _http.GetByteArrayAsync(absolute, ct)
            : BytesAsync(url, ct);

    /// <summary>
    /// Downloads a file (by address or API path) into the garment downloads folder and returns its
    /// local path; a file downloaded before is not fetched again.
    /// </summary>
    public async Task<string> DownloadAssetAsync(string url, string extension, CancellationToken ct = default)
    {
        var path = Path.Combine(AppPaths.GarmentDownloads,
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(AppId + "\n" + url)))[..32] + extension);
        if (File.Exists(path)) return path;
        var bytes = await DownloadResultAsync(url, ct);
        Directory.CreateDirectory(AppPaths.GarmentDownloads);
        await Task.Run(() => SettingsStore.WriteAtomic(path, stream => stream.Write(bytes)), ct);
        return path;
    }

    /// <summary>An address that serves a stored asset without further sign-in (the token goes with it).</summary>
    public Uri AccessUri(string assetName) =>
        CloudHttp.Url(_baseUrl, ApiRoot + "garment-files/" + E(assetName) + "?access_token=" + E(_token));

    // Material packages: the pieces of an outfit board, recognised, extracted to a white-background atlas and saved.

    public Task<JsonElement> MaterialPackagesAsync(string garment, CancellationToken ct) =>
        GetAsync(Garment(garment) + "/material-packages", ct);

    /// <summary>Recognises the pieces of a board; the package starts with its items as drafts.</summary>
    public Task<JsonElement> PrepareMaterialsAsync(string garment, string board, CancellationToken ct = default) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/material-packages", new { board_id = board }, ct);

    /// <summary>Extracts the chosen items into one atlas.</summary>
    public Task<JsonElement> ExtractMaterialsAsync(string garment, string package, string[] itemIds, string key, CancellationToken ct) =>
        JsonAsync(HttpMethod.Post, Garment(garment) + "/material-packages/" + E(package) + "/extract",
            new { item_ids = itemIds, request_key = key }, ct);
}
