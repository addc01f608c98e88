using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud's generation tasks (api/generation/tasks): a task is submitted with its prompt, the
/// job's options and its files (reference images, video, backgrounds), read until it has finished,
/// and its outputs are downloaded.
/// </summary>
public sealed class CloudGenerationClient(HttpClient http, string baseUrl, string? token)
{
    private const string Tasks = "api/generation/tasks";

    /// <summary>
    /// One image, video or LIVE clip ("image", "video", "live") to make; Finish asks for the photo's finish
    /// pass (a second output), Options carry what the job holds for it by name.
    /// </summary>
    public sealed record Request(string JobId, int Shot, string Kind, string Prompt, string AspectRatio, string Resolution, double Seconds,
        bool Finish, IReadOnlyDictionary<string, string?> Options);

    /// <summary>A task as the cloud reports it; Status is queued, running, succeeded, failed or cancelled.</summary>
    public sealed record RemoteTask(string Id, string Status, string? Error, List<string>? Outputs);

    /// <summary>Sends the request and its files, each under its part ("references", "video", …); returns the new task's id.</summary>
    public async Task<string> SubmitAsync(Request request, IEnumerable<(string Part, string Path)> files, CancellationToken cancellationToken)
    {
        using var form = new MultipartFormDataContent { { JsonContent.Create(request, options: CloudHttp.Json), "request" } };
        foreach (var (part, path) in files)
        {
            var file = new ByteArrayContent(await File.ReadAllBytesAsync(path, cancellationToken));
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, part, Path.GetFileName(path));
        }
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Post, baseUrl, Tasks, token, form, cancellationToken);
        var task = await response.Content.ReadFromJsonAsync<RemoteTask>(CloudHttp.Json, cancellationToken);
        return task?.Id is { Length: > 0 } id ? id : throw new InvalidOperationException("云端没有返回任务编号。");
    }

    public async Task<RemoteTask> GetAsync(string taskId, CancellationToken cancellationToken) =>
        await CloudHttp.SendAsync<RemoteTask>(http, HttpMethod.Get, baseUrl, $"{Tasks}/{Uri.EscapeDataString(taskId)}", token, null, cancellationToken)
        ?? throw new InvalidOperationException("云端没有返回任务状态。");

    public Task CancelAsync(string taskId, CancellationToken cancellationToken) =>
        CloudHttp.SendAsync<RemoteTask>(http, HttpMethod.Post, baseUrl, $"{Tasks}/{Uri.EscapeDataString(taskId)}/cancel", token, null, cancellationToken);

    /// <summary>Saves the output at <paramref name="outputPath"/> (a path the task reported) to <paramref name="file"/>.</summary>
    public Task DownloadAsync(string outputPath, string file, CancellationToken cancellationToken) =>
        CloudHttp.DownloadToFileAsync(http, baseUrl, outputPath, token, file, cancellationToken);
}
