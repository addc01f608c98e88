/*
 * Talks to the buyer-show-photo-batches route, reading the base URL and active token fresh from
 * settings on every call, so a change of identity applies to the next request. JSON calls go
 * through Send. Publish and download use CloudHttp.SendRawAsync instead, because they carry a
 * multipart upload or a zip stream. Toggles address a batch by pack id alone, while a download
 * also fixes the version taken from the listed record.
 */
using System.Net.Http.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Published buyer-show photo batches (buyer-show-photo-batches): list what this account may use,
/// publish a batch's zip as its next version, switch it public or off, and download a version.
/// </summary>
public sealed class CloudBuyerShowPhotoBatchClient(HttpClient http, Func<AppSettings> settings, Action<string>? log)
{
    /// <summary>
    /// Collection path; per-batch paths append the escaped pack id.
    /// </summary>
    private const string Root = "buyer-show-photo-batches";

    /// <summary>
    /// A null reply becomes an empty list.
    /// </summary>
    public async Task<IReadOnlyList<CloudBuyerShowPhotoBatch>> ListAsync(CancellationToken cancellationToken) =>
        await Send<List<CloudBuyerShowPhotoBatch>>(HttpMethod.Get, Root, null, cancellationToken) ?? [];

    /// <summary>Uploads the zip; a null <paramref name="version"/> lets the cloud number it. Returns the id and version it was stored as.</summary>
    public async Task<(string PackId, int Version)> PublishAsync(string packId, int? version, string name, string description,
        bool publicBatch, byte[] body, CancellationToken cancellationToken)
    {
        // The public flag is sent as the string true or false, and the zip always goes as a file
        // part named pack.zip.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(packId), "pack_id" },
            { new StringContent(name), "name" },
            { new StringContent(description), "description" },
            { new StringContent(publicBatch ? "true" : "false"), "public" },
            { new ByteArrayContent(body), "file", "pack.zip" },
        };
        // When version is null the field is left out entirely, so the cloud picks the number;
        // version 3 adds the field version=3.
        if (version is { } next) form.Add(new StringContent(next.ToString()), "version");
        var current = settings();
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Post, BaseUrl(current), Root, CloudIdentity.ActiveToken(current),
            form, cancellationToken);
        // When version was null, this reply is the only place the assigned number is learned.
        var published = await response.Content.ReadFromJsonAsync<Published>(CloudHttp.Json, cancellationToken)
            ?? throw new InvalidDataException("云端没有返回发布结果。");
        log?.Invoke($"买家秀批次已发布：{published.PackId} v{published.Version}");
        return (published.PackId, published.Version);
    }

    public Task SetPublicAsync(string packId, bool publicBatch, CancellationToken cancellationToken) =>
        Send<object>(HttpMethod.Patch, Root + "/" + Uri.EscapeDataString(packId), new { @public = publicBatch }, cancellationToken);

    public Task SetEnabledAsync(string packId, bool enabled, CancellationToken cancellationToken) =>
        Send<object>(HttpMethod.Patch, Root + "/" + Uri.EscapeDataString(packId), new { enabled }, cancellationToken);

    /// <summary>Saves the listed version's zip to <paramref name="path"/>.</summary>
    public async Task DownloadAsync(CloudBuyerShowPhotoBatch pack, string path, CancellationToken cancellationToken)
    {
        // Settings are read once here, so the base URL and token come from the same snapshot.
        var current = settings();
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, BaseUrl(current),
            $"{Root}/{Uri.EscapeDataString(pack.PackId)}/download?version={pack.Version}", CloudIdentity.ActiveToken(current), null,
            cancellationToken);
        await using var file = File.Create(path);
        await response.Content.CopyToAsync(file, cancellationToken);
    }

    /// <summary>
    /// Reads settings on each call, so the token used belongs to whichever identity is active at
    /// that moment.
    /// </summary>
    private Task<T?> Send<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        var current = settings();
        return CloudHttp.SendAsync<T>(http, method, BaseUrl(current), path, CloudIdentity.ActiveToken(current), body, cancellationToken);
    }

    private static string BaseUrl(AppSettings current) => CloudEndpointConfiguration.RequireConfiguredBaseUrl(current.CloudBaseUrl);

    private sealed record Published(string PackId, int Version);
}
