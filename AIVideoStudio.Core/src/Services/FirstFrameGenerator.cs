using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Makes one image (a video's first frame, a cover, a look card) on the image line the billing
/// authorization hands out: the price is held, the references are uploaded, the task is sent to
/// the line's relay (v1/images/generations) and recorded on the usage, then followed until it
/// delivers. A delivered image is settled; a failed task is released; running out of time keeps
/// the usage open so the task can be fetched later.
/// </summary>
public sealed class FirstFrameGenerator(HttpClient http, CloudBillingClient? billing, Action<string>? log)
{
    public sealed record ImageCallResult(byte[]? Bytes, string TaskId, string? Status);

    public string Resolution { get; init; } = "2K";
    public string ProviderId { get; init; } = "aiimage-shot";
    public string ModelId { get; init; } = "image-2.5-sunburst";
    /// <summary>The provider's line set to draw on; null for the default.</summary>
    public string? PhotoLineSet { get; init; }
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromSeconds(3);
    public TimeSpan Timeout { get; init; } = TimeSpan.FromMinutes(8);
    /// <summary>What the last image delivered by this generator was charged, in cents.</summary>
    public int ChargedCent { get; private set; }

    /// <summary>
    /// The image saved at <paramref name="outputPath"/>. <paramref name="jobKey"/> (with the
    /// references' fingerprints when given) makes a repeated call reuse the same held price.
    /// </summary>
    public async Task<string> GenerateAsync(string prompt, IEnumerable<string> references, string outputPath, string aspectRatio, string jobKey,
        CancellationToken cancellationToken, IEnumerable<string>? extraReferences = null, bool transparent = false,
        IReadOnlyList<string>? idempotencyImageFingerprints = null, Action<string, long>? onTaskAccepted = null)
    {
        var ledger = billing ?? throw new VideoStudioException("云端计费未启用，无法生成图片。", "BillingUnavailable");
        var key = idempotencyImageFingerprints is { Count: > 0 }
            ? jobKey + "-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", idempotencyImageFingerprints))))[..12]
            : jobKey;
        var authorization = await ledger.AuthorizeAsync(new BillingAuthorizeRequest(ProviderId, ModelId, 1, key, BillingMode.Usage, Resolution,
            TaskKind: "image"), cancellationToken);
        var relay = authorization.RelayBaseUrl?.TrimEnd('/') ?? "";
        string taskId;
        try
        {
            if (relay.Length == 0) throw new VideoStudioException("云端没有返回生图线路。", "ImageRouteMissing");
            var urls = new List<string>();
            foreach (var path in references.Concat(extraReferences ?? []).Where(File.Exists))
            {
                var config = await ledger.GetUploadConfigAsync(cancellationToken);
                var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
                var mime = Path.GetExtension(path).ToLowerInvariant() switch { ".png" => "image/png", ".webp" => "image/webp", _ => "image/jpeg" };
                // An OSS ticket is mirrored by the relay; any other is put to its endpoint and read back from its download URL.
                urls.Add(config.IsOss
                    ? await ledger.UploadOssV24ReferenceAsync(config, bytes, Path.GetFileName(path), mime, cancellationToken) ?? throw new VideoStudioException("参考图上传失败。", "ReferenceUploadFailed")
                    : await PutAsync(config, bytes, mime, cancellationToken));
            }
            using var request = Relay(HttpMethod.Post, relay + "/v1/images/generations", authorization.ProviderApiKey);
            request.Content = JsonContent.Create(new
            {
                model = ModelId, prompt, image_urls = urls, aspect_ratio = aspectRatio, resolution = Resolution, line = PhotoLineSet,
                background = transparent ? "transparent" : "opaque",
            });
            using var response = await http.SendAsync(request, cancellationToken);
            var answer = await response.Content.ReadFromJsonAsync<JsonElement>(cancellationToken);
            if (!response.IsSuccessStatusCode || Text(answer, "task_id") is not { Length: > 0 } submitted)
                throw new VideoStudioException("生图线路拒绝了请求：" + Text(answer, "message"), "ImageTaskFailed");
            taskId = submitted;
            await ledger.AttachTaskAsync(authorization.UsageId, ProviderId, Resolution, taskId, cancellationToken);
            onTaskAccepted?.Invoke(taskId, authorization.UsageId);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            await ledger.VoidAsync(authorization.UsageId, CancellationToken.None);
            throw;
        }
        log?.Invoke($"图片已提交：{taskId}（{ModelId} {Resolution} {aspectRatio}）");
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.Elapsed < Timeout)
        {
            ImageCallResult result;
            try
            {
                result = await QueryImageTaskAsync(relay, taskId, authorization.ProviderApiKey, cancellationToken);
            }
            catch (VideoStudioException error) when (error.ErrorCode == "ImageTaskFailed")
            {
                await ledger.VoidAsync(authorization.UsageId, CancellationToken.None);
                throw;
            }
            if (result.Bytes is not null)
            {
                var saved = await SaveImageAsync(outputPath, result.Bytes, cancellationToken);
                await ledger.SettleAsync(authorization.UsageId, 1, CancellationToken.None);
                ChargedCent = authorization.AmountCent;
                return saved;
            }
            await Task.Delay(PollInterval, cancellationToken);
        }
        throw new VideoStudioException("图片仍在生成，稍后可继续取回，不会重复扣费。", "ImageGenerationTimeout");
    }

    /// <summary>
    /// The same for a caller that keeps its own record of the task: <paramref name="relayTaskId"/> (its
    /// job's id) is the key, and <paramref name="onTaskAccepted"/> gets the line's task id and the usage
    /// as soon as the task is accepted, so a restart can fetch it instead of submitting again.
    /// </summary>
    public Task<string> GenerateAsync(string prompt, IEnumerable<string> references, string outputPath, string aspectRatio,
        string relayTaskId, Action<string, long>? onTaskAccepted, CancellationToken cancellationToken = default) =>
        GenerateAsync(prompt, references, outputPath, aspectRatio, relayTaskId, cancellationToken, onTaskAccepted: onTaskAccepted);

    /// <summary>The task's image once it is done; throws with "ImageTaskFailed" when the line reports it failed.</summary>
    public async Task<ImageCallResult> QueryImageTaskAsync(string relay, string taskId, string? apiKey, CancellationToken cancellationToken)
    {
        using var request = Relay(HttpMethod.Get, relay.TrimEnd('/') + "/v1/images/tasks/" + Uri.EscapeDataString(taskId), apiKey);
        using var response = await http.SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new VideoStudioException($"生图任务查询失败：HTTP {(int)response.StatusCode}", "ImageTaskQueryFailed");
        var answer = await response.Content.ReadFromJsonAsync<JsonElement>(cancellationToken);
        var status = Text(answer, "status");
        if (status == "failed") throw new VideoStudioException("生图失败：" + Text(answer, "message"), "ImageTaskFailed");
        if (status != "succeeded" || Text(answer, "url") is not { Length: > 0 } url) return new ImageCallResult(null, taskId, status);
        using var image = Relay(HttpMethod.Get, new Uri(new Uri(relay.TrimEnd('/') + "/"), url).AbsoluteUri, apiKey);
        using var download = await http.SendAsync(image, cancellationToken);
        download.EnsureSuccessStatusCode();
        return new ImageCallResult(await download.Content.ReadAsByteArrayAsync(cancellationToken), taskId, status);
    }

    /// <summary>Writes the image whole (never half-written) and returns its path.</summary>
    public static async Task<string> SaveImageAsync(string path, byte[] bytes, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await Task.Run(() => SettingsStore.WriteAtomic(path, stream => stream.Write(bytes)), cancellationToken);
        return path;
    }

    private async Task<string> PutAsync(AssetUploadConfig config, byte[] bytes, string mime, CancellationToken cancellationToken)
    {
        using var put = new HttpRequestMessage(HttpMethod.Put, config.UploadEndpoint) { Content = new ByteArrayContent(bytes) };
        put.Content.Headers.ContentType = new MediaTypeHeaderValue(mime);
        foreach (var (name, value) in config.Headers) put.Headers.TryAddWithoutValidation(name, value);
        using var response = await http.SendAsync(put, cancellationToken);
        if (!response.IsSuccessStatusCode) throw new VideoStudioException($"参考图上传失败：HTTP {(int)response.StatusCode}", "ReferenceUploadFailed");
        return config.DownloadUrl;
    }

    private static HttpRequestMessage Relay(HttpMethod method, string url, string? apiKey)
    {
        var request = new HttpRequestMessage(method, url);
        if (!string.IsNullOrWhiteSpace(apiKey)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        return request;
    }

    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var text) && text.ValueKind == JsonValueKind.String ? text.GetString()! : "";
}
