using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// JSON over HTTP against the cloud base URL, shared by the cloud clients: the bearer token goes
/// with every request, a non-success answer becomes an <see cref="HttpRequestException"/> with its
/// status code and the server's message, and a 401 raises <see cref="CloudSessionNotice"/>.
/// </summary>
public static class CloudHttp
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary><paramref name="path"/> (relative, such as "api/client/releases") under <paramref name="baseUrl"/>.</summary>
    public static Uri Url(string baseUrl, string path) =>
        new(new Uri(baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/"), path.TrimStart('/'));

    /// <summary>
    /// Sends <paramref name="body"/> (null: no body) as JSON and reads the answer as
    /// <typeparamref name="T"/>; an empty answer gives default.
    /// </summary>
    public static async Task<T?> SendAsync<T>(HttpClient http, HttpMethod method, string baseUrl, string path,
        string? token, object? body, CancellationToken cancellationToken)
    {
        using var response = await SendRawAsync(http, method, baseUrl, path, token,
            body is null ? null : JsonContent.Create(body, body.GetType(), options: Json), cancellationToken);
        if (response.Content.Headers.ContentLength == 0 || response.StatusCode == HttpStatusCode.NoContent) return default;
        return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken);
    }

    /// <summary>
    /// Sends <paramref name="content"/> as it is and returns the successful response, which the
    /// caller disposes; for uploads and downloads.
    /// </summary>
    public static async Task<HttpResponseMessage> SendRawAsync(HttpClient http, HttpMethod method, string baseUrl, string path,
        string? token, HttpContent? content, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, Url(baseUrl, path)) { Content = content };
        if (!string.IsNullOrWhiteSpace(token)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var clock = Stopwatch.StartNew();
        HttpResponseMessage response;
        try
        {
            response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        }
        catch (HttpRequestException)
        {
            LogManager.RecordRequest(clock.Elapsed, failed: true);
            throw;
        }
        LogManager.RecordRequest(clock.Elapsed, failed: (int)response.StatusCode >= 500);
        if (response.IsSuccessStatusCode) return response;
        using (response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized) CloudSessionNotice.Raise();
            var text = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new HttpRequestException(ErrorMessage(text, response), null, response.StatusCode);
        }
    }

    /// <summary>Saves what <paramref name="path"/> answers to <paramref name="file"/>, through a ".part" file.</summary>
    public static async Task DownloadToFileAsync(HttpClient http, string baseUrl, string path, string? token, string file,
        CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        var partial = file + ".part";
        using (var response = await SendRawAsync(http, HttpMethod.Get, baseUrl, path, token, null, cancellationToken))
        await using (var target = File.Create(partial))
            await response.Content.CopyToAsync(target, cancellationToken);
        File.Move(partial, file, overwrite: true);
    }

    /// <summary>The "message" or "error" of a JSON error body, else the body, else the status.</summary>
    private static string ErrorMessage(string text, HttpResponseMessage response)
    {
        try
        {
            using var document = JsonDocument.Parse(text);
            foreach (var name in new[] { "message", "error" })
                if (document.RootElement.ValueKind == JsonValueKind.Object
                    && document.RootElement.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
                    return value.GetString()!;
        }
        catch (JsonException)
        {
        }
        return string.IsNullOrWhiteSpace(text) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : text.Trim();
    }
}
