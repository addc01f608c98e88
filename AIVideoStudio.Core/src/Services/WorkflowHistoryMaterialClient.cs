namespace AIVideoStudio.Core.Services;

/// <summary>
/// Lists the input files of a cloud video workflow (api/video-workflows/{id}/materials) and
/// downloads them into <paramref name="cacheDirectory"/>, where a file already fetched is reused.
/// </summary>
public sealed class WorkflowHistoryMaterialClient(HttpClient http, string baseUrl, string? token, string cacheDirectory)
{
    public async Task<IReadOnlyList<WorkflowHistoryMaterial>> GetAsync(string workflowId, CancellationToken cancellationToken) =>
        await CloudHttp.SendAsync<List<WorkflowHistoryMaterial>>(http, HttpMethod.Get, baseUrl,
            $"api/video-workflows/{Uri.EscapeDataString(workflowId)}/materials", token, null, cancellationToken) ?? [];

    /// <summary>The material's local copy, downloaded when it isn't cached yet.</summary>
    public async Task<string> DownloadAsync(WorkflowHistoryMaterial material, CancellationToken cancellationToken)
    {
        var path = Path.Combine(cacheDirectory, JobStore.SanitizeFileName(material.Id) + Path.GetExtension(material.FileName));
        if (File.Exists(path)) return path;
        await CloudHttp.DownloadToFileAsync(http, baseUrl, material.Url, token, path, cancellationToken);
        return path;
    }
}
