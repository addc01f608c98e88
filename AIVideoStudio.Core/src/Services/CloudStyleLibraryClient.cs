using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud's style-library service: the user's styles with their photos, covers, backgrounds and
/// grooming, accessories, outfit boards, the public style square, analysis and extraction, and
/// batches. Images are downloaded once into <c>cacheDirectory</c>, named by their content hash.
/// A refused request throws <see cref="StyleLibraryRequestException"/>.
/// </summary>
public partial class CloudStyleLibraryClient(HttpClient http, string baseUrl, string? token, string cacheDirectory)
{
    private const string Api = "api/style-library/";

    public HttpClient Http => http;

    private static string Id(string value) => Uri.EscapeDataString(value);

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        try
        {
            return (await CloudHttp.SendAsync<T>(http, method, baseUrl, Api + path, token, body, cancellationToken))!;
        }
        catch (HttpRequestException error) when (error.StatusCode is { } status)
        {
            throw new StyleLibraryRequestException(status, error.Message, error);
        }
    }

    private Task SendAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken) =>
        SendAsync<JsonElement>(method, path, body, cancellationToken);

    private async Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string path, HttpContent? content,
        CancellationToken cancellationToken)
    {
        try
        {
            return await CloudHttp.SendRawAsync(http, method, baseUrl, Api + path, token, content, cancellationToken);
        }
        catch (HttpRequestException error) when (error.StatusCode is { } status)
        {
            throw new StyleLibraryRequestException(status, error.Message, error);
        }
    }

    /// <summary>Sends <paramref name="fields"/> as JSON beside the <paramref name="files"/>, as one form.</summary>
    private async Task<T> UploadAsync<T>(HttpMethod method, string path, object? fields,
        IEnumerable<(string Name, string Path)> files, CancellationToken cancellationToken)
    {
        using var form = new MultipartFormDataContent();
        if (fields is not null) form.Add(JsonContent.Create(fields, fields.GetType(), options: CloudHttp.Json), "fields");
        foreach (var (name, file) in files)
        {
            var content = new ByteArrayContent(await File.ReadAllBytesAsync(file, cancellationToken));
            content.Headers.ContentType = new MediaTypeHeaderValue(MimeOf(file));
            form.Add(content, name, Path.GetFileName(file));
        }
        using var response = await SendRawAsync(method, path, form, cancellationToken);
        if (response.StatusCode == System.Net.HttpStatusCode.NoContent) return default!;
        return (await response.Content.ReadFromJsonAsync<T>(CloudHttp.Json, cancellationToken))!;
    }

    /// <summary>
    /// The local copy of the image at <paramref name="path"/>, kept in the cache as
    /// <paramref name="cacheName"/>; an image already there is not fetched again.
    /// </summary>
    private async Task<string> DownloadAsync(string path, string cacheName, CancellationToken cancellationToken)
    {
        var target = Path.Combine(cacheDirectory, cacheName);
        if (File.Exists(target)) return target;
        using var response = await SendRawAsync(HttpMethod.Get, path, null, cancellationToken);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        var temporary = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
        await using (var file = File.Create(temporary))
            await response.Content.CopyToAsync(file, cancellationToken);
        File.Move(temporary, target, overwrite: true);
        return target;
    }

    /// <summary>The cache name of an image: its hash (or, without one, the hash of its path) and the size asked for.</summary>
    private static string CacheName(string folder, string? sha256, string path, bool thumbnail, string? mime) =>
        Path.Combine(folder, (string.IsNullOrWhiteSpace(sha256)
            ? Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(path)))[..32]
            : sha256.ToLowerInvariant()) + (thumbnail ? "-thumb" : "") + Extension(mime));

    private static string Extension(string? mime) => mime?.ToLowerInvariant() switch
    {
        "image/jpeg" or "image/jpg" => ".jpg",
        "image/webp" => ".webp",
        _ => ".png",
    };

    private static string MimeOf(string file) => Path.GetExtension(file).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".webp" => "image/webp",
        _ => "image/png",
    };

    private static string Query(bool thumbnail) => thumbnail ? "?thumbnail=true" : "";

    // Styles

    public Task<List<StyleLibraryStyle>> ListAsync(CancellationToken cancellationToken) =>
        SendAsync<List<StyleLibraryStyle>>(HttpMethod.Get, "styles", null, cancellationToken);

    /// <summary>The styles without their analyses, for the first paint of a list.</summary>
    public Task<List<StyleLibraryStyle>> ListTilesAsync(CancellationToken cancellationToken) =>
        SendAsync<List<StyleLibraryStyle>>(HttpMethod.Get, "styles?view=tiles", null, cancellationToken);

    public Task<List<StyleLibraryStyle>> TrashAsync(CancellationToken cancellationToken) =>
        SendAsync<List<StyleLibraryStyle>>(HttpMethod.Get, "trash", null, cancellationToken);

    public Task<StyleLibraryStyle> GetAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Get, "styles/" + Id(styleId), null, cancellationToken);

    public Task<StyleLibraryStyle> GetStyleAsync(string styleId, CancellationToken cancellationToken) =>
        GetAsync(styleId, cancellationToken);

    public Task<StyleLibraryStyle> CreateAsync(string name, string summary, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Post, "styles", new { name, summary }, cancellationToken);

    public Task<StyleLibraryStyle> UpdateAsync(string styleId, string name, string summary, CancellationToken cancellationToken) =>
        PatchAsync(styleId, name, summary, cancellationToken);

    /// <summary>Renames the style and/or replaces its own description; a null field stays as it is.</summary>
    public Task<StyleLibraryStyle> PatchAsync(string styleId, string? name, string? summary, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Patch, "styles/" + Id(styleId), new { name, summary }, cancellationToken);

    /// <summary>Applies <paramref name="changes"/>, refused (409) when the style has changed since their revision.</summary>
    public Task<StyleLibraryStyle> PatchAsync(string styleId, StyleLibraryPhotoChanges changes, CancellationToken ct = default) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Patch, "styles/" + Id(styleId), changes, ct);

    /// <summary>Replaces every setting of the style with <paramref name="update"/>.</summary>
    public Task<StyleLibraryStyle> UpdateStyleLibraryAsync(string styleId, StyleLibraryUpdate update,
        CancellationToken cancellationToken = default) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Put, "styles/" + Id(styleId), update, cancellationToken);

    /// <summary>Moves the style to the trash.</summary>
    public Task DeleteAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Delete, "styles/" + Id(styleId), null, cancellationToken);

    /// <summary>Takes the style back out of the trash.</summary>
    public Task<StyleLibraryStyle> RestoreAsync(string styleId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Post, $"trash/{Id(styleId)}/restore", null, cancellationToken);

    // Photos

    public Task<string> PhotoAsync(string styleId, StyleLibraryPhoto photo, bool thumbnail = false,
        CancellationToken cancellationToken = default) =>
        DownloadAsync($"styles/{Id(styleId)}/photos/{Id(photo.PhotoId)}/image{Query(thumbnail)}",
            CacheName("photos", photo.Sha256, styleId + "/" + photo.PhotoId, thumbnail, photo.Mime), cancellationToken);

    public Task<string> PhotoAsync(string styleId, StyleLibraryPhoto photo, CancellationToken ct) =>
        PhotoAsync(styleId, photo, false, ct);

    public Task<string> ThumbnailAsync(string styleId, StyleLibraryPhoto photo, CancellationToken cancellationToken) =>
        PhotoAsync(styleId, photo, true, cancellationToken);

    public Task<StyleLibraryStyle> RemovePhotoAsync(string styleId, string photoId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Delete, $"styles/{Id(styleId)}/photos/{Id(photoId)}", null, cancellationToken);

    /// <summary>Makes the photo the style's full-body ("full") or half-body ("half") hero; an empty id clears the slot.</summary>
    public Task<StyleLibraryStyle> SetHeroAsync(string styleId, string photoId, string slot, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}/hero", new { photoId, slot }, cancellationToken);

    /// <summary>Sets the framings the photo may stand for, given as "full", "half" or "full,half".</summary>
    public Task<StyleLibraryStyle> UpdatePhotoAsync(string styleId, string photoId, string scopes, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Put, $"styles/{Id(styleId)}/photos/{Id(photoId)}/scopes",
            new { scopes = scopes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) }, cancellationToken);

    // Photo uploads: initialise (the service may already hold the file), send, finalise.

    /// <summary>An upload under way; <see cref="Photo"/> is the photo the service has made of it so far.</summary>
    public sealed record UploadSession(string SessionId, string StyleId, string Sha256, StyleLibraryPhoto? Photo);

    /// <summary>A null <see cref="Session"/> means the service already holds the file as <see cref="Photo"/>.</summary>
    public sealed record UploadInitialization(UploadSession? Session, StyleLibraryPhoto? Photo);

    public sealed record UploadResult(StyleLibraryStyle Style, StyleLibraryPhoto? Photo);

    public Task<UploadInitialization> CreateUploadInitializationAsync(string styleId, string sha256, long sizeBytes,
        string originSha256, CancellationToken cancellationToken) =>
        SendAsync<UploadInitialization>(HttpMethod.Post, $"styles/{Id(styleId)}/uploads",
            new { sha256, sizeBytes, originSha256 }, cancellationToken);

    /// <summary>Sends the original file and its decoded, sanitised copy.</summary>
    public Task UploadPreparedSessionAsync(UploadSession session, string sourcePath, string originPath, long sizeBytes,
        string sha256, CancellationToken cancellationToken) =>
        UploadAsync<JsonElement>(HttpMethod.Put, "uploads/" + Id(session.SessionId), new { sizeBytes, sha256 },
            [("source", sourcePath), ("origin", originPath)], cancellationToken);

    /// <summary>
    /// Adds the uploaded photo to its style, making the style when it is new; null when the style
    /// already holds the photo.
    /// </summary>
    public Task<UploadResult?> FinalizeStyleUploadAsync(UploadSession session, CancellationToken cancellationToken) =>
        SendAsync<UploadResult?>(HttpMethod.Post, $"uploads/{Id(session.SessionId)}/finalize", null, cancellationToken);

    /// <summary>
    /// Saves the edit of a style: the uploaded files at <paramref name="paths"/> become its photos,
    /// <paramref name="removedPhotoIds"/> leave it and it takes <paramref name="name"/>.
    /// </summary>
    public Task<StyleLibraryStyle> SaveStyleUploadsAsync(string styleId, IReadOnlyList<string> paths, string name,
        IEnumerable<string> removedPhotoIds, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Post, $"styles/{Id(styleId)}/photos",
            new { name, sha256s = paths.Select(FileFingerprint.Sha256).ToArray(), removedPhotoIds = removedPhotoIds.ToArray() },
            cancellationToken);
}
