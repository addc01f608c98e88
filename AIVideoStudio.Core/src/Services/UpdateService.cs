/*
 * Checks the cloud for a newer client and downloads its setup file. CheckAsync reads the release
 * list from the configured base URL and picks the highest version above CurrentVersion. Expected
 * network, configuration and JSON failures come back as an unsuccessful result rather than an
 * exception. DownloadAsync needs a published hash, downloads the file and accepts it only when the
 * size and SHA-256 match.
 */
using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Checks the cloud's release list (GET api/client/releases) for a version newer than this one and
/// downloads its setup file, verified against the published size and SHA-256.
/// </summary>
public sealed class UpdateService(HttpClient http, Func<string?> baseUrl)
{
    /// <summary>
    /// Compared as a System.Version, so it must stay a parseable dotted number.
    /// </summary>
    public const string CurrentVersion = "1.5.2";

    public async Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken)
    {
        try
        {
            var root = CloudEndpointConfiguration.RequireConfiguredBaseUrl(baseUrl());
            var releases = await CloudHttp.SendAsync<ClientRelease[]>(http, HttpMethod.Get, root, "api/client/releases",
                null, null, cancellationToken) ?? [];
            var current = System.Version.Parse(CurrentVersion);
            // Releases with unparseable versions are ignored, and the comparison is numeric. From
            // 1.5.2, the releases 1.4, 1.5.10 and 1.6.0 give 1.6.0, and 1.5.10 also counts as
            // newer.
            var newest = releases
                .Where(release => System.Version.TryParse(release.Version, out var version) && version > current)
                .MaxBy(release => System.Version.Parse(release.Version));
            return new UpdateCheckResult(true, newest, newest is null ? "已是最新版本。" : $"发现新版本 {newest.Version}。");
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException
                                          || error is TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // A TaskCanceledException counts as a failure only when the caller did not cancel, as
            // with a timeout. A cancellation by the caller still throws.
            return new UpdateCheckResult(false, null, error.Message);
        }
    }

    /// <summary>Downloads the release's setup into <paramref name="directory"/> and returns its path once it matches the published hash.</summary>
    public async Task<string> DownloadAsync(ClientRelease release, string directory, IProgress<double>? progress,
        CancellationToken cancellationToken)
    {
        // A release without a hash is refused before anything is downloaded.
        if (string.IsNullOrWhiteSpace(release.Sha256))
            throw new InvalidDataException("发布信息缺少安装包校验值，不能安全安装。");
        var url = new Uri(release.DownloadUrl);
        var name = Path.GetFileName(url.AbsolutePath);
        // When the URL path ends without a file name, a name is built from the version.
        if (string.IsNullOrWhiteSpace(name)) name = "AIVIDEO-Setup-" + release.Version + ".exe";
        var path = Path.Combine(directory, name);
        await Downloader.DownloadAsync(http, url, path, progress, cancellationToken);
        string hash;
        await using (var stream = File.OpenRead(path))
            hash = Convert.ToHexString(await SHA256.HashDataAsync(stream, cancellationToken));
        // Size is checked only when a positive size is published. The hex hash is compared
        // ignoring case, since ToHexString gives upper case.
        if ((release.SizeBytes > 0 && new FileInfo(path).Length != release.SizeBytes)
            || !string.Equals(hash, release.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            // The file that failed the check is deleted, so it cannot be run later.
            File.Delete(path);
            throw new InvalidDataException("安装包校验失败，已删除，请重试。");
        }
        return path;
    }
}
