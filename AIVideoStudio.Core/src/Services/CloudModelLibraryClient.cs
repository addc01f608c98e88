/*
 * Wraps the cloud model library's web routes for listing, reading, saving and deleting models,
 * their grooming boards and generated looks, and caches their images on disk. JSON requests go
 * through Send. Multipart saves are built with Form and AddFile and sent through Upload. Every
 * image fetch goes through Download, which names the cache file from the model's scope, its id, a
 * route-specific name and the start of the content hash. List, get, save and delete take the scope
 * as a flag, while the per-model routes take it from the model's own Scope through ModelPath.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud model library (模特库): the account's models ("private") and the shared ones ("public"),
/// their grooming assets (妆发资产) and generated grooming looks (妆发图). Images are downloaded into
/// <c>cacheDirectory</c> under names that carry their content hash, so a cached file is reused until
/// the cloud holds a different image.
/// </summary>
public sealed partial class CloudModelLibraryClient
{
    private readonly HttpClient _http;
    private readonly string _baseUrl;
    private readonly string _token;
    /// <summary>
    /// Root of the image cache, which Download splits into public and private folders and then one
    /// folder per model id.
    /// </summary>
    private readonly string _cacheDirectory;

    /// <summary>
    /// Stores the values as given without checking them; the same four values serve every request
    /// this instance makes.
    /// </summary>
    public CloudModelLibraryClient(HttpClient http, string baseUrl, string token, string cacheDirectory)
    {
        _http = http;
        _baseUrl = baseUrl;
        _token = token;
        _cacheDirectory = cacheDirectory;
    }

    /// <summary>Uses the saved settings' cloud address and account token.</summary>
    public CloudModelLibraryClient(HttpClient http) : this(http, SettingsStore.Load())
    {
    }

    /// <summary>
    /// A missing cloud address or token in the settings becomes an empty string, and images are
    /// cached under the app root's model-cache folder.
    /// </summary>
    private CloudModelLibraryClient(HttpClient http, AppSettings settings)
        : this(http, settings.CloudBaseUrl ?? "", settings.CloudAccountToken ?? "", Path.Combine(AppPaths.RootDirectory, "model-cache"))
    {
    }

    /// <summary>
    /// A null result from Send becomes an empty list, so callers never receive null.
    /// </summary>
    public async Task<List<LibraryModel>> ListAsync(CancellationToken cancellationToken = default, bool publicScope = false) =>
        await Send<List<LibraryModel>>(HttpMethod.Get, Root(publicScope), cancellationToken) ?? [];

    /// <summary>The shared models that a job may pick on its own when the user chose none.</summary>
    public Task<List<LibraryModel>> ListForAutomaticSelectionAsync(CancellationToken cancellationToken = default) =>
        ListAsync(cancellationToken, true);

    /// <summary>
    /// A null answer is turned into an exception saying the model does not exist.
    /// </summary>
    public async Task<LibraryModel> GetAsync(string modelId, CancellationToken cancellationToken = default, bool publicScope = false) =>
        await Send<LibraryModel>(HttpMethod.Get, $"{Root(publicScope)}/{Esc(modelId)}", cancellationToken)
        ?? throw new InvalidOperationException("模特不存在。");

    /// <summary>
    /// Creates (<paramref name="create"/>) or updates a model; a null <paramref name="photoPath"/> keeps the
    /// stored photo, so a name-only edit uploads nothing.
    /// </summary>
    public async Task<LibraryModel> SaveAsync(string modelId, string name, string gender, string? photoPath, bool create,
        CancellationToken cancellationToken = default, bool publicScope = false)
    {
        // Flags are sent as the lowercase text "true" or "false", the same form every multipart
        // request in this class uses.
        if (create && photoPath is null) throw new ArgumentException("新建模特需要一张模特照。", nameof(photoPath));
        using var form = Form(("name", name), ("gender", gender), ("create", create ? "true" : "false"));
        if (photoPath is not null) AddFile(form, "photo", photoPath);
        // Creating and updating both use PUT on the model's own path, and the create field tells
        // the cloud which one is meant.
        return await Upload<LibraryModel>(HttpMethod.Put, $"{Root(publicScope)}/{Esc(modelId)}", form, cancellationToken);
    }

    /// <summary>
    /// Send is given object as its result type, so any body the delete returns is ignored.
    /// </summary>
    public async Task DeleteAsync(string modelId, CancellationToken cancellationToken = default, bool publicScope = false) =>
        await Send<object>(HttpMethod.Delete, $"{Root(publicScope)}/{Esc(modelId)}", cancellationToken);

    /// <summary>
    /// Photo and thumbnail share the model's Sha256 but use different cache names ("photo" and
    /// "thumb"), so their files never overwrite each other.
    /// </summary>
    public Task<string> PhotoAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        Download(model, "photo", "photo", model.Sha256, model.Mime, cancellationToken);

    /// <summary>A small list-size preview of the model photo.</summary>
    public Task<string> ThumbnailAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        Download(model, "thumbnail", "thumb", model.Sha256, model.Mime, cancellationToken);

    /// <summary>The square single-head chip shown in lists.</summary>
    public Task<string> AvatarAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        Download(model, "avatar", "avatar", model.AvatarSha256, model.AvatarMime, cancellationToken);

    /// <summary>The full-resolution frontal head the avatar chip was cut from.</summary>
    public Task<string> AvatarPhotoAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        Download(model, "avatar-photo", "avatar-photo", model.AvatarSha256, model.AvatarMime, cancellationToken);

    /// <summary>The head-shoulder photo of a digital human; other models answer with their photo.</summary>
    public Task<string> HeadPhotoAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        Download(model, "head", "head", model.HeadSha256 ?? model.Sha256, model.HeadMime ?? model.Mime, cancellationToken);

    /// <summary>
    /// The grooming routes build their path with ModelPath, so the scope comes from model.Scope
    /// rather than from a flag.
    /// </summary>
    public async Task<IReadOnlyList<ModelGroomingRemote>> ListGroomingAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        await Send<List<ModelGroomingRemote>>(HttpMethod.Get, ModelPath(model) + "/grooming", cancellationToken) ?? [];

    /// <summary>Saves a grooming board; an <paramref name="assetId"/> replaces that asset instead of adding one.</summary>
    public async Task<ModelGroomingRemote> SaveGroomingAsync(LibraryModel model, string? styleId, string styleName, string description,
        string boardPath, bool isDefault, CancellationToken cancellationToken = default, string? assetId = null)
    {
        // A null styleId or assetId is sent as an empty string, so every field is always present
        // in the form.
        using var form = Form(("styleId", styleId ?? ""), ("styleName", styleName), ("description", description),
            ("isDefault", isDefault ? "true" : "false"), ("assetId", assetId ?? ""));
        AddFile(form, "board", boardPath);
        return await Upload<ModelGroomingRemote>(HttpMethod.Post, ModelPath(model) + "/grooming", form, cancellationToken);
    }

    public async Task SetDefaultGroomingAsync(LibraryModel model, string assetId, CancellationToken cancellationToken = default) =>
        await Send<object>(HttpMethod.Post, $"{ModelPath(model)}/grooming/{Esc(assetId)}/default", cancellationToken);

    public async Task DeleteGroomingAsync(LibraryModel model, string assetId, CancellationToken cancellationToken = default) =>
        await Send<object>(HttpMethod.Delete, $"{ModelPath(model)}/grooming/{Esc(assetId)}", cancellationToken);

    /// <summary>
    /// The asset id is escaped for the route but only made filename-safe inside Download for the
    /// cache name.
    /// </summary>
    public Task<string> GroomingBoardAsync(LibraryModel model, ModelGroomingRemote asset, CancellationToken cancellationToken = default) =>
        Download(model, $"grooming/{Esc(asset.AssetId)}/board", "board-" + asset.AssetId, asset.BoardSha256, asset.BoardMime, cancellationToken);

    public async Task<IReadOnlyList<ModelGroomingLookRemote>> ListLooksAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        await Send<List<ModelGroomingLookRemote>>(HttpMethod.Get, ModelPath(model) + "/looks", cancellationToken) ?? [];

    public async Task<ModelGroomingLookRemote> SaveLookAsync(LibraryModel model, string? assetId, string? styleId, string? styleName,
        string? description, string imagePath, CancellationToken cancellationToken = default)
    {
        using var form = Form(("assetId", assetId ?? ""), ("styleId", styleId ?? ""), ("styleName", styleName ?? ""),
            ("description", description ?? ""));
        AddFile(form, "image", imagePath);
        return await Upload<ModelGroomingLookRemote>(HttpMethod.Post, ModelPath(model) + "/looks", form, cancellationToken);
    }

    public async Task DeleteLookAsync(LibraryModel model, string previewId, CancellationToken cancellationToken = default) =>
        await Send<object>(HttpMethod.Delete, $"{ModelPath(model)}/looks/{Esc(previewId)}", cancellationToken);

    public Task<string> LookImageAsync(LibraryModel model, ModelGroomingLookRemote look, CancellationToken cancellationToken = default) =>
        Download(model, $"looks/{Esc(look.PreviewId)}/image", "look-" + look.PreviewId, look.ImageSha256, look.ImageMime, cancellationToken);

    /// <summary>
    /// maxEdge is formatted with the invariant culture so the query holds plain digits, and it is
    /// part of the cache name, so each size gets its own file; for example, maxEdge 256 gives
    /// "look-{id}-256-{hash}.jpg" when the mime type is not png or webp.
    /// </summary>
    public Task<string> LookThumbnailAsync(LibraryModel model, ModelGroomingLookRemote look, int maxEdge, CancellationToken cancellationToken = default) =>
        Download(model, $"looks/{Esc(look.PreviewId)}/thumbnail?maxEdge={maxEdge.ToString(CultureInfo.InvariantCulture)}",
            $"look-{look.PreviewId}-{maxEdge}", look.ImageSha256, look.ImageMime, cancellationToken);

    /// <summary>
    /// For example, Root(true) gives "api/model-library/public/models".
    /// </summary>
    private static string Root(bool publicScope) => "api/model-library/" + (publicScope ? "public" : "private") + "/models";

    /// <summary>
    /// Scope must equal "PUBLIC" exactly, in upper case; any other value, including null, selects
    /// the private routes.
    /// </summary>
    private static string ModelPath(LibraryModel model) => $"{Root(model.Scope == "PUBLIC")}/{Esc(model.ModelId)}";

    private static string Esc(string value) => Uri.EscapeDataString(value);

    /// <summary>
    /// Sends no request body, which is why it serves only GET, POST-without-body and DELETE calls.
    /// </summary>
    private Task<T?> Send<T>(HttpMethod method, string path, CancellationToken cancellationToken) =>
        CloudHttp.SendAsync<T>(_http, method, _baseUrl, path, _token, null, cancellationToken);

    private async Task<T> Upload<T>(HttpMethod method, string path, MultipartFormDataContent form, CancellationToken cancellationToken)
    {
        // The response is disposed once it has been read, while the form stays owned by the
        // caller's using.
        using var response = await CloudHttp.SendRawAsync(_http, method, _baseUrl, path, _token, form, cancellationToken);
        // A body that deserializes to null is reported as the cloud returning no save result.
        return await response.Content.ReadFromJsonAsync<T>(CloudHttp.Json, cancellationToken)
            ?? throw new InvalidOperationException("云端没有返回保存结果。");
    }

    private static MultipartFormDataContent Form(params (string Name, string Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        // Each value becomes a text part under its name, in the order given.
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        return form;
    }

    private static void AddFile(MultipartFormDataContent form, string name, string path)
    {
        // Reads the whole file into memory synchronously; the content type is guessed from the
        // extension, not from the bytes.
        var file = new ByteArrayContent(File.ReadAllBytes(path));
        file.Headers.ContentType = new MediaTypeHeaderValue(MimeFor(path));
        form.Add(file, name, Path.GetFileName(path));
    }

    /// <summary>
    /// Returns the cached copy when the file named after <paramref name="sha256"/> exists; without a hash
    /// the image is fetched every time. Files are written beside their target and moved in whole.
    /// </summary>
    private async Task<string> Download(LibraryModel model, string route, string name, string? sha256, string? mime,
        CancellationToken cancellationToken)
    {
        // Cache folders are split by scope and by the filename-safe model id, so public and
        // private models with the same id don't share files.
        var folder = Path.Combine(_cacheDirectory, model.Scope == "PUBLIC" ? "public" : "private", Safe(model.ModelId));
        // For example, a hash "abcdef0123456789…" becomes "abcdef012345", a shorter hash is kept
        // whole, and an empty or whitespace-only hash becomes "nohash".
        var hash = string.IsNullOrWhiteSpace(sha256) ? "nohash" : sha256[..Math.Min(12, sha256.Length)];
        // For example, name "photo", hash "abcdef012345" and mime "image/png" give
        // "photo-abcdef012345.png".
        var target = Path.Combine(folder, $"{Safe(name)}-{hash}{ExtensionFor(mime)}");
        // A "nohash" file is never served from the cache; it is fetched again and replaces the old
        // copy.
        if (hash != "nohash" && File.Exists(target)) return target;
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Get, _baseUrl, $"{ModelPath(model)}/{route}", _token, null, cancellationToken);
        Directory.CreateDirectory(folder);
        // A fresh GUID per call keeps two concurrent downloads of the same image from writing into
        // one temp file.
        var temp = target + ".tmp-" + Guid.NewGuid().ToString("N");
        // The using block closes the temp file before the move below, because an open file cannot
        // be moved.
        await using (var file = File.Create(temp))
            await response.Content.CopyToAsync(file, cancellationToken);
        // Overwriting lets a refetched "nohash" image, or a download that finished at the same
        // time, replace the existing target.
        File.Move(temp, target, true);
        return target;
    }

    /// <summary>
    /// Each character that is invalid in a file name, and also '/', becomes '_'; for example, "a/b"
    /// becomes "a_b".
    /// </summary>
    private static string Safe(string value) => string.Concat(value.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '/' ? '_' : c));

    /// <summary>
    /// The checks are case-insensitive substring matches with png tested first; any other type,
    /// including null, is saved as ".jpg".
    /// </summary>
    private static string ExtensionFor(string? mime) =>
        mime?.Contains("png", StringComparison.OrdinalIgnoreCase) == true ? ".png"
        : mime?.Contains("webp", StringComparison.OrdinalIgnoreCase) == true ? ".webp"
        : ".jpg";

    /// <summary>
    /// The extension is lowercased first, so ".PNG" counts as png; any other extension, including
    /// ".gif", is labelled image/jpeg.
    /// </summary>
    private static string MimeFor(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".webp" => "image/webp",
        _ => "image/jpeg",
    };
}
