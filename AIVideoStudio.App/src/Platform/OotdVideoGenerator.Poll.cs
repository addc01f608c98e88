using System.Net.Http.Headers;
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static partial class OotdVideoGenerator
{
    /// <summary>How long a queued task is polled before it is handed back as resumable.</summary>
    private static readonly TimeSpan PollTimeout = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Polls the relay task until it finishes, then downloads the clip to <paramref name="outputPath"/>, settles
    /// the usage and conforms/muxes it. A failed task throws; one still running at the timeout throws a resumable
    /// <see cref="OotdVideoGenerationException"/> carrying the task, usage and job.
    /// </summary>
    private static async Task<string> PollResultAsync(string relay, string apiKey, string taskId, CloudBillingClient billing,
        long usageId, int seconds, string outputPath, string? jobId, Action<string>? log, CancellationToken ct,
        string? musicPath, double musicStartSeconds, double musicVolume, bool forceConform)
    {
        var deadline = DateTimeOffset.UtcNow + PollTimeout;
        var failures = 0;
        while (true)
        {
            if (DateTimeOffset.UtcNow > deadline)
                throw new OotdVideoGenerationException("视频：上游仍在生成，稍后可续查 task=" + taskId, false, ProviderId, taskId, usageId, jobId, canResume: true);
            await Task.Delay(PollWait(failures), ct).ConfigureAwait(false);
            using var request = new HttpRequestMessage(HttpMethod.Get, relay + "/v1/videos/" + Uri.EscapeDataString(taskId));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
            using HttpResponseMessage response = await Services.HttpClientProvider.Shared.SendAsync(request, ct).ConfigureAwait(false);
            string text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                if (!IsRetryableStatus((int)response.StatusCode))
                    throw new InvalidOperationException("Seedance 查询失败：" + (int)response.StatusCode + " " + Truncate(text, 200));
                failures++;
                if (RetryAfter(response) is { } wait) await Task.Delay(wait, ct).ConfigureAwait(false);
                continue;
            }
            failures = 0;
            using JsonDocument doc = JsonDocument.Parse(text);
            JsonElement root = doc.RootElement;
            string status = (FirstString(root, "status", "state")
                ?? (root.TryGetProperty("data", out JsonElement data) && data.ValueKind == JsonValueKind.Object ? FirstString(data, "status", "state") : null)
                ?? "").ToLowerInvariant();
            if (status is "failed" or "failure" or "error" or "cancelled" or "canceled")
                throw new InvalidOperationException("Seedance 任务失败：" + Truncate(text, 280));
            if (status is not ("completed" or "succeeded" or "success")) continue;

            // Without a URL in the answer the clip is read from the relay's own content route.
            string url = ExtractVideo(root) ?? relay + "/v1/videos/" + Uri.EscapeDataString(taskId) + "/content";
            byte[] bytes = await TryDownloadAsync(url, apiKey, log, ct).ConfigureAwait(false)
                ?? throw new OotdVideoGenerationException("视频：成片已生成但下载失败，可续查 task=" + taskId, false, ProviderId, taskId, usageId, jobId, canResume: true);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);
            await File.WriteAllBytesAsync(outputPath, bytes, ct).ConfigureAwait(false);
            log?.Invoke("视频：成片已取回 → " + outputPath);
            await SettleQuietlyAsync(billing, usageId, seconds, log, ct).ConfigureAwait(false);
            return await FinishAsync(outputPath, "", seconds, musicPath, musicStartSeconds, musicVolume, forceConform, log, ct).ConfigureAwait(false);
        }
    }
}
