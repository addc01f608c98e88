/*
 * Uploads one reference clip with its prompt, request id, audio flag, bindings and an optional
 * reference image as a multipart POST. When waiting, it polls the segment every 5 s until the
 * status leaves queued or running, then downloads the video if the status is succeeded. It builds
 * the returned submission from whatever answer came last. Settings and the account token are read
 * fresh on each call, while all calls share one static HttpClient.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Submits long-video segments to the cloud (api/video-workflows/long-video/segments) as the
/// signed-in account of the saved settings, and, when asked to wait, follows each to its video.
/// </summary>
public sealed class LongVideoGenerationService : ILongVideoAiVideoService
{
    private const string SegmentsPath = "api/video-workflows/long-video/segments";
    /// <summary>
    /// Shared by every call. The 10-minute timeout applies to each single request, whether an
    /// upload, a poll or a download, and not to the whole wait.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(10) };

    /// <summary>
    /// <paramref name="PrepareReferenceVideo"/> first cuts the clip to one call's 15 s and brings it
    /// into the accepted form. Without <paramref name="WaitForCompletion"/> this only submits.
    /// </summary>
    public async Task<LongVideoGenerationSubmission> GenerateAsync(string ReferenceVideoPath, string Prompt, string RequestId, string OutputDirectory,
        bool GenerateWithReferenceAudio = false, string? ReferenceImagePath = null, string? ReferenceBindings = null,
        bool PrepareReferenceVideo = false, bool WaitForCompletion = true, CancellationToken CancellationToken = default,
        string? CloudAccount = null)
    {
        var settings = SettingsStore.Load();
        var baseUrl = CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl);
        // A token passed in CloudAccount takes precedence over the active identity from settings.
        var token = CloudAccount ?? CloudIdentity.ActiveToken(settings);
        var clip = ReferenceVideoPath;
        double seconds;
        // The prepared clip replaces the original for upload, and its duration is the one
        // reported. Without preparation, a probe that yields no duration reports 0 seconds.
        if (PrepareReferenceVideo)
        {
            var prepared = await ReferenceVideoPreparation.PrepareAsync(ReferenceVideoPath, Path.Combine(OutputDirectory, "prepared"),
                VideoWorkflowInputs.MaxOutputSeconds, VideoTimestampRepairMode.Auto, null);
            (clip, seconds) = (prepared.Path, prepared.DurationSeconds);
        }
        else seconds = MediaFileProbe.GetDurationSeconds(ReferenceVideoPath) ?? 0;

        using var form = new MultipartFormDataContent
        {
            { new StringContent(Prompt), "prompt" },
            { new StringContent(RequestId), "requestId" },
            { new StringContent(GenerateWithReferenceAudio ? "true" : "false"), "referenceAudio" },
            { new StringContent(ReferenceBindings ?? ""), "bindings" },
        };
        // AddFile reads the whole clip into memory before sending.
        AddFile(form, "video", clip);
        // The image is attached only when a path is given and the file exists; otherwise it is
        // left out without error.
        if (!string.IsNullOrWhiteSpace(ReferenceImagePath) && File.Exists(ReferenceImagePath)) AddFile(form, "referenceImage", ReferenceImagePath);
        JsonElement answer;
        using (var response = await CloudHttp.SendRawAsync(Http, HttpMethod.Post, baseUrl, SegmentsPath, token, form, CancellationToken))
            answer = await response.Content.ReadFromJsonAsync<JsonElement>(CloudHttp.Json, CancellationToken);
        // Each poll replaces answer, so the loop ends on the first status other than queued or
        // running. That includes "" when the answer has no status string.
        while (WaitForCompletion && Text(answer, "status") is "queued" or "running")
        {
            answer = await CloudHttp.SendAsync<JsonElement>(Http, HttpMethod.Get, baseUrl, SegmentsPath + "/" + Uri.EscapeDataString(Text(answer, "id")),
                token, null, CancellationToken);
            // The delay runs only while the job is still pending, so a finished answer exits the
            // loop at once. The cancellation token also cuts the wait short.
            if (Text(answer, "status") is "queued" or "running") await Task.Delay(TimeSpan.FromSeconds(5), CancellationToken);
        }
        string? output = null;
        // Any other final status, or not waiting at all, leaves output null.
        if (WaitForCompletion && Text(answer, "status") == "succeeded")
        {
            // For example, RequestId "r1" and a segment id "abc" give r1-abc.mp4 inside
            // OutputDirectory. File.Create overwrites an existing file with that name.
            output = Path.Combine(OutputDirectory, $"{RequestId}-{Text(answer, "id")}.mp4");
            Directory.CreateDirectory(OutputDirectory);
            // The answer's outputUrl is passed as the request path, and the same token is sent
            // with it.
            using var download = await CloudHttp.SendRawAsync(Http, HttpMethod.Get, baseUrl, Text(answer, "outputUrl"), token, null, CancellationToken);
            await using var file = File.Create(output);
            await download.Content.CopyToAsync(file, CancellationToken);
        }
        // Every field comes from the last answer, and Text turns any missing field into "".
        return new LongVideoGenerationSubmission(Text(answer, "rootId"), Text(answer, "id"), Text(answer, "chainId"), Text(answer, "mode"),
            Text(answer, "model"), Text(answer, "status"), Text(answer, "message"), seconds, output);
    }

    /// <summary>
    /// Sends the file as application/octet-stream under its own file name.
    /// </summary>
    private static void AddFile(MultipartFormDataContent form, string name, string path)
    {
        var content = new ByteArrayContent(File.ReadAllBytes(path));
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(content, name, Path.GetFileName(path));
    }

    /// <summary>
    /// Returns "" rather than null for a non-object value, a missing property or a non-string
    /// property.
    /// </summary>
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var text) && text.ValueKind == JsonValueKind.String ? text.GetString()! : "";
}
