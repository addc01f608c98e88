using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>Public files of the cloud's file store, addressed by the SHA-256 of their content (api/files/public/{id}).</summary>
public sealed class CloudFileClient(HttpClient http, string baseUrl, string? token)
{
    /// <summary>Downloads file <paramref name="id"/> to <paramref name="path"/> and returns the SHA-256 (hex) of what arrived, for the caller to match against the id.</summary>
    public async Task<string> DownloadPublicFileAsync(string id, string path, CancellationToken cancellationToken)
    {
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, baseUrl, "api/files/public/" + Uri.EscapeDataString(id),
            token, null, cancellationToken);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        await using (var target = File.Create(path))
            await response.Content.CopyToAsync(target, cancellationToken);
        await using var written = File.OpenRead(path);
        return Convert.ToHexString(await SHA256.HashDataAsync(written, cancellationToken)).ToLowerInvariant();
    }
}
