using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// The print center's cloud service (api/print/…: blanks, styles, designs, brands, files and
/// production packages) and its AI print routes, called as the signed-in account. A refused
/// request throws <see cref="CloudPrintRequestException"/> with the HTTP status.
/// </summary>
public sealed class CloudPrintCenterClient(HttpClient http, string endpoint, string? token)
{
    private const string Root = "api/print/";

    /// <summary>A JSON route of the print center; an empty answer gives an undefined element.</summary>
    public Task<JsonElement> SendAsync(string route, HttpMethod method, object? body, CancellationToken cancellationToken) =>
        Refused(() => CloudHttp.SendAsync<JsonElement>(http, method, endpoint, Root + route, token, body, cancellationToken));

    /// <summary>The successful response of a GET, which the caller disposes.</summary>
    public Task<HttpResponseMessage> GetAsync(string route, CancellationToken cancellationToken) =>
        Refused(() => CloudHttp.SendRawAsync(http, HttpMethod.Get, endpoint, Root + route, token, null, cancellationToken));

    /// <summary>Uploads a file; the answer describes it, its "id" first of all.</summary>
    public Task<JsonElement> UploadAsync(string path, CancellationToken cancellationToken) => Refused(async () =>
    {
        using var content = new MultipartFormDataContent();
        var file = new ByteArrayContent(await File.ReadAllBytesAsync(path, cancellationToken));
        content.Add(file, "file", Path.GetFileName(path));
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Post, endpoint, Root + "files", token, content, cancellationToken);
        return await response.Content.ReadFromJsonAsync<JsonElement>(CloudHttp.Json, cancellationToken);
    });

    public Task<byte[]> FileAsync(string id, CancellationToken cancellationToken) =>
        BytesAsync($"files/{Uri.EscapeDataString(id)}/content", cancellationToken);

    /// <summary>A thumbnail <paramref name="width"/> pixels wide; 404 when the service has none for the file.</summary>
    public Task<byte[]> ThumbnailAsync(string id, int width, CancellationToken cancellationToken) =>
        BytesAsync($"files/{Uri.EscapeDataString(id)}/thumbnail?width={width}", cancellationToken);

    /// <summary>The ZIP a printer works from: the print as a 300 DPI PNG and parameters.json.</summary>
    public Task<byte[]> ProductionPackageAsync(string styleId, CancellationToken cancellationToken) =>
        BytesAsync($"styles/{Uri.EscapeDataString(styleId)}/production-package", cancellationToken);

    private async Task<byte[]> BytesAsync(string route, CancellationToken cancellationToken)
    {
        using var response = await GetAsync(route, cancellationToken);
        return await response.Content.ReadAsByteArrayAsync(cancellationToken);
    }

    private static async Task<T> Refused<T>(Func<Task<T>> call)
    {
        try { return await call(); }
        catch (HttpRequestException error) when (error.StatusCode is { } status)
        {
            throw new CloudPrintRequestException((int)status, error.Message, error);
        }
    }
}
