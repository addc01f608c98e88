namespace AIVideoStudio.Core.Services;

/// <summary>
/// The jobs the signed-in identity ran in the cloud (api/management): the list, one job's detail
/// with its files, downloads of those files, and asking the cloud to fetch a job's results again.
/// </summary>
public sealed class CloudManagementClient(HttpClient http)
{
    public sealed record JobPage(int Total, List<CloudManagedJob> Items);

    /// <summary>One page of 50 jobs, filtered by text, kind ("image"/"video"), status and start time (Unix seconds).</summary>
    public async Task<JobPage> GetMyJobsAsync(string root, string token, int? subaccountId, int page, CancellationToken cancellationToken,
        string search = "", string kind = "", string status = "", long? after = null, bool newestFirst = true)
    {
        var query = $"api/management/jobs?page={page}&search={Uri.EscapeDataString(search)}&kind={Uri.EscapeDataString(kind)}"
                    + $"&status={Uri.EscapeDataString(status)}&newestFirst={newestFirst}{Scope(subaccountId, "&")}"
                    + (after is { } since ? $"&after={since}" : "");
        return await CloudHttp.SendAsync<JobPage>(http, HttpMethod.Get, root, query, token, null, cancellationToken) ?? new JobPage(0, []);
    }

    public async Task<CloudManagedJob> GetMyJobDetailAsync(string root, string token, int? subaccountId, string jobId,
        CancellationToken cancellationToken) =>
        await CloudHttp.SendAsync<CloudManagedJob>(http, HttpMethod.Get, root,
            $"api/management/jobs/{Uri.EscapeDataString(jobId)}{Scope(subaccountId, "?")}", token, null, cancellationToken)
        ?? throw new InvalidDataException("云端没有返回任务详情。");

    /// <summary>Asks the cloud to look up the job's upstream results again and keep them.</summary>
    public Task RequestArchiveAsync(string root, string token, int? subaccountId, string jobId, CancellationToken cancellationToken) =>
        CloudHttp.SendAsync<object>(http, HttpMethod.Post, root,
            $"api/management/jobs/{Uri.EscapeDataString(jobId)}/archive{Scope(subaccountId, "?")}", token, null, cancellationToken);

    /// <summary>
    /// Downloads the asset into <paramref name="directory"/> under its file name and returns the
    /// path; the path, and a video's or audio's length, are kept on the asset.
    /// </summary>
    public async Task<string> DownloadAssetAsync(string root, string token, CloudJobAsset asset, string directory,
        CancellationToken cancellationToken)
    {
        var name = Path.GetFileName(asset.FileName);
        var path = Path.Combine(directory, string.IsNullOrWhiteSpace(name) ? asset.Id : name);
        await DownloadAsync(root, token, AssetUrl(asset.DownloadUrl ?? asset.Url), path, cancellationToken);
        asset.LocalPath = path;
        if (asset.Kind is "video" or "audio") asset.DurationSeconds = MediaFileProbe.GetDurationSeconds(path);
        return path;
    }

    /// <summary>Downloads a preview of at most <paramref name="maxPixels"/> pixels to a temporary file that the caller deletes.</summary>
    public async Task<string> FetchAssetAsync(string root, string token, string? url, int maxPixels, CancellationToken cancellationToken)
    {
        var address = AssetUrl(url);
        var path = Path.Combine(AppPaths.TempDir, "management", Guid.NewGuid().ToString("N") + Path.GetExtension(address.Split('?')[0]));
        await DownloadAsync(root, token, address + (address.Contains('?') ? "&" : "?") + "maxPixels=" + maxPixels, path,
            cancellationToken);
        return path;
    }

    private async Task DownloadAsync(string root, string token, string url, string path, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, root, url, token, null, cancellationToken);
        var partial = path + ".part";
        await using (var target = File.Create(partial))
            await response.Content.CopyToAsync(target, cancellationToken);
        File.Move(partial, path, overwrite: true);
    }

    private static string AssetUrl(string? url) =>
        string.IsNullOrWhiteSpace(url) ? throw new InvalidOperationException("这个文件还没有下载地址。") : url;

    private static string Scope(int? subaccountId, string separator) =>
        subaccountId is { } id ? $"{separator}subaccountId={id}" : "";
}
