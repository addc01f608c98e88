using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static partial class OotdVideoGenerator
{
    public const string ProviderId = "sd25";
    private const long MaxCloudImageBytes = 12 * 1024 * 1024;

    public static string ModelFor(string resolution)
        => resolution.Equals("1080P", StringComparison.OrdinalIgnoreCase)
            ? "sd2-5-1080p"
            : "sd2-5-720p";

    /// <summary>
    /// The price is in cents per second. For example, 5 seconds at 1080P costs 800 and at 720P
    /// costs 600. Any resolution other than 1080P is priced as 720P.
    /// </summary>
    public static int PricePerSecondCent(string resolution)
        => resolution.Equals("1080P", StringComparison.OrdinalIgnoreCase) ? 160 : 120;

    public static async Task<string> GenerateAsync(
        string prompt, string lookImagePath, IReadOnlyList<string> skuPaths, int seconds, string resolution, string outputPath,
        Action<string>? log, CancellationToken cancellationToken, string? identityPath = null, string? avoidLineId = null,
        string? preferredLineId = null, string? firstFramePath = null, string? firstFrameKind = null, string? musicPath = null,
        double musicStartSeconds = 0, double musicVolume = 1, bool forceConform = false, string? referenceVideoPath = null)
    {
        // The signed-in identity's ledger, whose authorization hands out the relay line and its key.
        var billing = Services.Billing ?? throw new InvalidOperationException("请先登录 AVIDEO 账户，再生成成片。");
        // The charge is reserved before any image work or upload. From here on every failure
        // reaches the catch below, which voids this usage, except a task handed back still running:
        // its usage stays held under the job id, which ResumeAsync authorizes again and settles.
        string jobId = "ootd:"+Guid.NewGuid().ToString("N");
        BillingAuthorization auth = await billing.BeginAsync(
            "ootd_video", "Studio OOTD "+seconds+"s", "seedance", ModelFor(resolution), seconds,
            jobId, ProviderId, resolution, cancellationToken).ConfigureAwait(false);
        long usageId = auth.UsageId;
        string relay = (auth.RelayBaseUrl ?? "").TrimEnd('/');
        string apiKey = auth.ProviderApiKey ?? "";
        log?.Invoke("视频：云端计费已受理 → usage=" + usageId + "（账户账本；成片后 Settle，否则 Void）。" + ProviderRoute.Describe(auth));

        try
        {
            if (string.IsNullOrWhiteSpace(relay)) throw new InvalidOperationException("云端没有返回 Seedance 视频线路。");
            // Quality-first reference pipeline: Look/identity remain high-fidelity, every SKU/admin uses the single
            // accuracy contact sheet, and only each source's persisted OOTD first frame remains a separate start image.
            string? sharedContactSheetPath = StableRelayUrlCache.TryReadOriginalPath("ootd-catalog-contact", skuPaths);
            // The contact sheet is cached under the SKU path list, so the same set of SKUs reuses
            // one sheet and one relay URL.
            if (sharedContactSheetPath is null)
            {
                string? contactSheetDir = await CatalogContactSheet.CreateTemporaryDirectoryAsync(skuPaths, log, cancellationToken).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(contactSheetDir)) throw new InvalidOperationException("视频：当前没有可用于参考的已确认官方正图。");
                try
                {
                    sharedContactSheetPath = StableRelayUrlCache.StoreOriginalPath("ootd-catalog-contact", skuPaths,
                        prepared => File.Copy(Path.Combine(contactSheetDir, "catalog-contact.png"), prepared, overwrite: false));
                }
                finally { if (!StableRelayUrlCache.IsCachePath(sharedContactSheetPath) && Directory.Exists(contactSheetDir)) Directory.Delete(contactSheetDir, true); }
            }

            // The order is contact sheet, then first frame, then identity, then the first SKU. The
            // reference slot counts passed to the request factory depend on this order.
            var urls = new List<string>();
            urls.Add(sharedContactSheetPath);
            if (!string.IsNullOrWhiteSpace(firstFramePath)) urls.Add(StableRelayUrlCache.StoreOriginalPath("ootd-firstframe:" + ProviderId, firstFramePath, prepared => File.Copy(firstFramePath, prepared, overwrite: false), log));
            if (!string.IsNullOrWhiteSpace(identityPath)) urls.Add(StableRelayUrlCache.StoreOriginalPath("ootd-catalog-look:" + ProviderId, identityPath, prepared => File.Copy(identityPath, prepared, overwrite: false), log));
            // Only the first SKU path is sent directly. The remaining SKUs reach the request only
            // through the contact sheet.
            urls.AddRange(skuPaths.Take(1));
            // The list is capped at nine references, and the tail is cut first. With four items
            // this never triggers.
            if (urls.Count > 9) urls = urls.Take(9).ToList();
            // The relay fetches web addresses only, so each reference is uploaded before the attempt.
            for (int i = 0; i < urls.Count; i++) urls[i] = await UploadAsync(billing, urls[i], log, cancellationToken).ConfigureAwait(false);

            string pointerNote = "定位锚点（字数与 shot 切分依据）：按 API 已送达的本 shot.audioTrack 朗读，禁止跳行、改动术语、央求语或商品名。禁止出现抖音遮罩文字、黄色小字、链页角标或跟拍相机 UI。十款遥控乘客必须一线一驾、互不相认；每驾完成完整的第一/第二工位；人物全程端正潇洒体态、亲和笑意和绅士干练耐看精致的私教气质。\n\n";
            // Official assets first (already includes replacement). The pointer note and prompt live at the very end so
            // user and AI-director requirements keep dictating each pass's changes while nothing is overwritten.
            string requestPrompt = OotdPromptComposer.SelectedRunwayAppend() + "\n\n" + pointerNote + prompt.Trim();

            (Dictionary<string, object> body, string? appliedOverride) CreateAttempt(string? overridePrompt) => OotdVideoRequestFactory.Create(
                    new OotdVideoRequestInput(preferredLineId, overridePrompt, seconds, null, new OotdVideoReferenceMedia(
                        OotdVideoReferenceMedia.WebUrlKind, requestPrompt, urls, CatalogSlots: 2, FirstFrameSlots: string.IsNullOrWhiteSpace(firstFramePath) ? 0 : 2)));
            Dictionary<string, object> body;
            string? appliedPromptOverride;
            (body, appliedPromptOverride) = CreateAttempt(null);

            Exception? lastError = null;
            HttpResponseMessage? response = null;
            string? upstreamTaskId = null;
            log?.Invoke("视频：已提交官方首尾帧、统一配色 SKU 和商品抠图。");
            for (int submitAttempt = 1; submitAttempt <= OotdVisionRetryPolicy.MaxSubmitAttempts; submitAttempt++)
            {
                try
                {
                    response = await SD2ForwardingClient.Interaction.Send(() =>
                            OotdVideoGenerator.BuildSubmitRequest(relay, body, apiKey), "视频/OOTD/commit", cancellationToken)
                        .ConfigureAwait(false);
                    string text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        upstreamTaskId = TaskIdFromJson(text);
                        if (upstreamTaskId is not null)
                        {
                            try
                            {
                                // The upstream task is tied to the usage before the loop ends. If
                                // the cloud does not accept it, the catch below voids the charge
                                // instead of keeping a provider job the ledger cannot trace.
                                await billing.AttachTaskAsync(usageId, "sd25", resolution, upstreamTaskId, cancellationToken).ConfigureAwait(false);
                            }
                            catch (ProviderRouteException) { throw; }
                            catch (Exception ex)
                            {
                                throw new ProviderRouteException("Cloud rejected the exact provider task; provider call aborted", ex);
                            }
                        }
                        break;
                    }
                    // Only the proven overlay refusal and the proven triangle trigger are recoverable. A complete retry
                    // reuses the same provider-safe original URLs, looks, and official runtime and never trusts local geometry.
                    if (!ProviderRefusal.LooksLikeTriangleOrGeometryRefusal(text)
                        && !ProviderRefusal.LooksLikeOotdOverlayRefusal(text)
                        && !ProviderRefusal.LooksLikeOotdRunwayLineMisselection(text)
                        && !LooksLikePromptLimit(text) || submitAttempt == OotdVisionRetryPolicy.MaxSubmitAttempts) break;
                    // This is kept only as a fallback message. If a later attempt succeeds, the
                    // success check below ignores it.
                    lastError = new InvalidOperationException("Seedance 提示词被拒" + OotdVideoGenerator.Truncate(text, 280));
                    log?.Invoke("视频：供应商明确拒绝当前提示词 → 使用全新上游请求、同一原始图片/线路再自动尝试安全整体改写（第 "
                                + (submitAttempt + 1) + " 次提交）。");
                    (body, appliedPromptOverride) = CreateAttempt(SeedancePromptSafety.SafeFirstAttempt(prompt, seconds));
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { throw; }
                catch (Exception ex) { lastError = ex; break; }
            }

            // Only the response from the final attempt counts. A refused earlier attempt followed
            // by a success goes ahead.
            if (response is null || !response.IsSuccessStatusCode)
            {
                var err = lastError ?? new InvalidOperationException("上游错误 "
                    + (response is null ? "-" : ((int)response.StatusCode) + " " + response.ReasonPhrase));
                throw new OotdRenderFailure(
                    OotdProviderFailureMapper.Release(sd2: false, seedance: err, renderer: null, cancelled: false),
                    "OOTD 成片请求失败（" + err.GetType().Name + "）：" + err.Message, err);
            }
            if (appliedPromptOverride is not null) log?.Invoke("视频：原始拒绝已记录；当前 Seedance 任务以安全整体改写重新排队。");
            string requestBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // The id taken during the submit loop is preferred. Re-parsing the body is the
            // fallback when it was not found there.
            string? taskId = upstreamTaskId ?? TaskIdFromJson(requestBody);
            if (taskId == null) throw new InvalidOperationException("Seedance 上游未返回 task id：" + Truncate(requestBody, 200));
            log?.Invoke("视频：上游已排队，task=" + taskId + "（独立通道，不受 SD2 队列影响）…");

            return await PollResultAsync(relay, apiKey, taskId, billing, usageId, seconds, outputPath, jobId, log, cancellationToken, musicPath, musicStartSeconds, musicVolume, forceConform).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OotdVideoGenerationException { CanResume: true })
        {
            // The charge is voided before the error is logged or rethrown. VoidQuietlyAsync never
            // throws, so the original exception is the one the caller sees.
            await VoidQuietlyAsync(billing, usageId, CancellationToken.None).ConfigureAwait(false);
            log?.Invoke("视频失败，已撤销预扣（cloud=" + usageId + "）：" + ex.Message);
            // An OotdRenderFailure is rethrown as is, so its mapped release reason is not replaced
            // by the generic mapping.
            if (ex is OotdRenderFailure) throw;
            throw new OotdRenderFailure(
                OotdProviderFailureMapper.Release(sd2: false, seedance: ex, renderer: null, cancelled: cancellationToken.IsCancellationRequested),
                ex.Message, ex);
        }

    }

    /// Resume polling a previously queued task WITHOUT resubmitting (no double rendering, no double billing). Used to
    /// recover when the user left the app before the upstream finished.
    public static async Task<string> ResumeAsync(
        string taskId, long usageId, string jobId, int seconds, string resolution, string outputPath,
        Action<string>? log, CancellationToken cancellationToken, string? musicPath = null, double musicStartSeconds = 0,
        double musicVolume = 1, bool forceConform = false)
    {
        var billing = Services.Billing ?? throw new InvalidOperationException("请先登录 AVIDEO 账户，再续查成片。");
        // The job id the generation held its usage under returns that usage (with the queued task's line), so the clip is fetched and charged once.
        var auth = await billing.AuthorizeAsync(new BillingAuthorizeRequest(ProviderId, ModelFor(resolution), 1, jobId,
            BillingMode.Usage, resolution, RelayTaskId: taskId, Seconds: seconds, TaskKind: "ootd_video"), cancellationToken).ConfigureAwait(false);
        string relay = (auth.RelayBaseUrl ?? "").TrimEnd('/');
        string apiKey = auth.ProviderApiKey ?? "";
        log?.Invoke("视频：恢复轮询上游任务 " + taskId + "（不重复提交、不重复扣费，可能需十余分钟）…");
        return await PollResultAsync(relay, apiKey, taskId, billing, auth.UsageId, seconds, outputPath, jobId, log, cancellationToken, musicPath, musicStartSeconds, musicVolume, forceConform).ConfigureAwait(false);
    }

    private static async Task<string> UploadAsync(CloudBillingClient billing, string path, Action<string>? log, CancellationToken ct)
    {
        // Downscale huge source photos first (mobile originals can be >12 MB and trip the Seedance 422 ceiling),
        // then check the size.
        string? cleanupDir = null;
        try
        {
            cleanupDir = Path.Combine(Path.GetTempPath(), "ootd-upload-" + Guid.NewGuid().ToString("N"));
            // The source is first downscaled to a long side of 2440 pixels. The size check applies
            // to the prepared file, not the original.
            string uploadPath = ImageCompressor.PrepareOotdInput(path, Path.Combine(cleanupDir, "reference"), log, 2440);
            if (new FileInfo(uploadPath).Length > MaxCloudImageBytes)
            {
                Directory.CreateDirectory(cleanupDir);
                var r = ImageCompressor.CompressIfNeeded(uploadPath, Path.Combine(cleanupDir, "reference-fit"), log, maxFileBytes: MaxCloudImageBytes, maxLongSideOverride: 2440);
                log?.Invoke("视频：参考图 " + Path.GetFileName(path) + " 超过云端 12 MB 上限，上传前已压缩到 "
                    + (r.ResultBytes / 1024.0 / 1024.0).ToString("F1") + " MB。");
                uploadPath = r.Path;
            }
            byte[] bytes = await File.ReadAllBytesAsync(uploadPath, ct).ConfigureAwait(false);
            return await UploadBytesAsync(billing, bytes, MimeFor(uploadPath), Path.GetFileName(path), log, ct).ConfigureAwait(false);
        }
        finally
        {
            // Cleanup errors are ignored, so a locked temp file cannot mask the upload result.
            if (cleanupDir is not null) try { Directory.Delete(cleanupDir, true); } catch { }
        }
    }

    private static async Task<string> UploadBytesAsync(CloudBillingClient billing, byte[] bytes, string mime, string displayName, Action<string>? log, CancellationToken ct)
    {
        AssetUploadConfig config = await billing.GetUploadConfigAsync(ct).ConfigureAwait(false);
        if (config.IsOss)
        {
            string v24Url = await billing.UploadOssV24ReferenceAsync(config, bytes, displayName, mime, ct)
                .ConfigureAwait(false)
                ?? throw new InvalidOperationException("Relay v24 没有镜像这张参考图。");
            log?.Invoke("视频：Relay v24 已缓存当前角色/轮廓基准 → " + v24Url);
            return v24Url;
        }
#if false // Upload.IsVolcengine exists nowhere: the cloud's ticket (GetUploadConfigAsync) is an OSS mirror or a PUT
        // The file name and config name are matched in lower case, so "Look" and "LOOK" match the
        // same way.
        string t = (displayName + " " + config.FileName).ToLowerInvariant();
        if (Upload.IsVolcengine(config)
            && !t.Contains("skeleton") && !t.Contains("silhouette") && !t.Contains("topology")
            && !t.Contains("look") && !t.Contains("look") && !t.Contains("复用"))
            throw new InvalidOperationException("视频：配置返回火山 Ark 上传票据；普通商品/人物参考图禁止用 /proxy_image 账号共享通道，请重试或联系管理员。v34 结构图与当前线路参考看板无需该票据。");
#endif

        // Integer division truncates to whole kilobytes before dividing by 1024.0. For example,
        // 5,500,000 bytes gives 5371 KB and prints 5.2 MB.
        log?.Invoke("视频：经 OSS 上传参考图 " + Path.GetFileName(displayName) + "（" + (bytes.Length / 1024 / 1024.0).ToString("F1") + " MB）…");
        using var put = new HttpRequestMessage(HttpMethod.Put, config.UploadEndpoint);
        // Headers with an empty name are skipped. TryAddWithoutValidation keeps signed header
        // values exactly as issued.
        foreach (KeyValuePair<string, string> h in config.Headers) if (!string.IsNullOrWhiteSpace(h.Key)) put.Headers.TryAddWithoutValidation(h.Key, h.Value);
        put.Content = new ByteArrayContent(bytes); put.Content.Headers.ContentType = new MediaTypeHeaderValue(mime);
        using HttpResponseMessage ossResp = await Services.HttpClientProvider.Shared.SendAsync(put, ct).ConfigureAwait(false);
        if (!ossResp.IsSuccessStatusCode) throw new InvalidOperationException("OSS 上传失败：" + (int)ossResp.StatusCode + " " + ossResp.ReasonPhrase);
        // The URL returned is the configured download URL, not anything read from the PUT
        // response.
        return config.DownloadUrl;
    }

    private static HttpRequestMessage BuildSubmitRequest(string relay, Dictionary<string, object> body, string apiKey)
    {
        var req = new HttpRequestMessage(HttpMethod.Post, relay + "/v1/videos");
        req.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        return req;
    }

    /// <summary>
    /// The id is read from the root first and then from a nested "data" object. Malformed JSON
    /// returns null instead of throwing.
    /// </summary>
    private static string? TaskIdFromJson(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            using JsonDocument doc = JsonDocument.Parse(text);
            JsonElement root = doc.RootElement;
            string? id = FirstString(root, "id", "task_id", "taskId");
            if (id is null && root.TryGetProperty("data", out JsonElement data) && data.ValueKind == JsonValueKind.Object)
                id = FirstString(data, "id", "task_id", "taskId");
            return id;
        }
        catch (JsonException) { return null; }
    }

#if false // second copy: UploadBytesAsync's mirrored upload reads its url in CloudBillingClient.UploadOssV24ReferenceAsync
    private static string? UploadedUrl(string text)
    {
        try
        {
            using JsonDocument doc = JsonDocument.Parse(text);
            JsonElement root = doc.RootElement;
            string? url = FirstString(root, "url");
            if (url is null && root.TryGetProperty("data", out JsonElement data) && data.ValueKind == JsonValueKind.Object) url = FirstString(data, "url");
            return url;
        }
        catch (JsonException) { return null; }
    }
#endif

    /// <summary>
    /// Timeout, too-early, rate-limit and every 5xx status count as transient.
    /// </summary>
    private static bool IsRetryableStatus(int status) => status is 408 or 425 or 429 or >= 500;

    private static bool LooksLikePromptLimit(string text)
        => text.Contains("media_prompt_too_long", StringComparison.OrdinalIgnoreCase)
           || text.Contains("prompt too long", StringComparison.OrdinalIgnoreCase)
           || text.Contains("prompt must not exceed", StringComparison.OrdinalIgnoreCase)
           || text.Contains("超过审核长度", StringComparison.Ordinal)
           || text.Contains("提示词超过", StringComparison.Ordinal);

    private static TimeSpan? RetryAfter(HttpResponseMessage response)
    {
        System.Net.Http.Headers.RetryConditionHeaderValue? value = response.Headers.RetryAfter;
        if (value?.Delta is { } delta) return delta;
        if (value?.Date is { } date)
        {
            TimeSpan wait = date - DateTimeOffset.UtcNow;
            // A Retry-After date already in the past gives a zero wait, never a negative one.
            return wait > TimeSpan.Zero ? wait : TimeSpan.Zero;
        }
        return null;
    }

    /// <summary>
    /// The wait grows 5 seconds per failure and is capped at 30. For example, 0 or 1 failures give
    /// 5 s, 3 failures give 15 s, and 6 or more give 30 s.
    /// </summary>
    private static TimeSpan PollWait(int failures) => TimeSpan.FromSeconds(Math.Min(30, 5 * Math.Max(1, failures)));

    private static async Task<(bool known, string? taskId)> LookupRelayTaskAsync(CloudBillingClient billing, long usageId, Action<string>? log, CancellationToken ct)
    {
        // There are up to three lookups, two seconds apart. A known usage with no task id returns
        // (true, null) at once. Three unknown answers give (false, null).
        for (int attempt = 1; attempt <= 3; attempt++)
        {
            (bool known, IReadOnlyList<CloudRelayTask> tasks) = await billing.TryListRelayTasksByUsageAsync(usageId, ct).ConfigureAwait(false);
            string? taskId = tasks.FirstOrDefault(task => !string.IsNullOrWhiteSpace(task.TaskId))?.TaskId;
            if (!string.IsNullOrWhiteSpace(taskId))
            {
                log?.Invoke("视频：云端已记录上游任务 " + taskId + "（usage=" + usageId + "）。");
                return (true, taskId);
            }
            if (known) return (true, null);
            if (attempt == 3) break;
            await Task.Delay(TimeSpan.FromSeconds(2), ct).ConfigureAwait(false);
        }
        return (false, null);
    }

    private static async Task<byte[]?> TryDownloadAsync(string url, string apiKey, Action<string>? log, CancellationToken ct)
    {
        try { return await DownloadWithRetryAsync(url, apiKey, log, ct).ConfigureAwait(false); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            log?.Invoke("视频：直接取成片失败 — " + ex.Message);
            return null;
        }
    }

    private static async Task<byte[]> DownloadWithRetryAsync(string url, string apiKey, Action<string>? log, CancellationToken ct)
    {
        TimeSpan backoff = TimeSpan.FromSeconds(3);
        // There are five attempts with backoff of 3, 6, 12 and 24 seconds. The fifth failure, or
        // any failure after cancellation, propagates to the caller.
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                using var download = new HttpRequestMessage(HttpMethod.Get, url);
                // The relay key is attached only to relay video URLs. It is not sent to other
                // download hosts.
                if (url.Contains("/v1/videos/", StringComparison.OrdinalIgnoreCase))
                    download.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
                using HttpResponseMessage file = await Services.HttpClientProvider.Shared.SendAsync(download, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
                if (!file.IsSuccessStatusCode) throw new InvalidOperationException("HTTP " + (int)file.StatusCode);
                return await file.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested && attempt < 5)
            {
                log?.Invoke("视频：成片下载在 VPN 重连中，第 " + attempt + " 次重试 — " + ex.Message);
                await Task.Delay(backoff, ct).ConfigureAwait(false);
                backoff = TimeSpan.FromSeconds(Math.Min(backoff.TotalSeconds * 2, 30));
            }
        }
    }

    /// <summary>
    /// Lookup order is root keys, then the data object, then the first element of a data array.
    /// Only values starting with "http" are accepted, so a relative path or task id in "url" is
    /// skipped.
    /// </summary>
    private static string? ExtractVideo(JsonElement root)
    {
        foreach (string key in new[] { "url", "video_url", "output_url" })
        {
            string? v = FirstString(root, key);
            if (v != null && v.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return v;
        }
        if (root.TryGetProperty("data", out JsonElement data))
        {
            if (data.ValueKind == JsonValueKind.Object)
                foreach (string key in new[] { "url", "video_url", "output_url" })
                {
                    string? v = FirstString(data, key);
                    if (v != null && v.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return v;
                }
            if (data.ValueKind == JsonValueKind.Array && data.GetArrayLength() > 0 && data[0].ValueKind == JsonValueKind.Object)
                foreach (string key in new[] { "url", "video_url", "output_url" })
                {
                    string? v = FirstString(data[0], key);
                    if (v != null && v.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return v;
                }
        }
        return null;
    }

    private static async Task<string> FinishAsync(
        string outputPath, string prompt, int seconds, string? musicPath, double musicStartSeconds,
        double musicVolume, bool forceConform, Action<string>? log, CancellationToken ct)
    {
        // Cuts are aligned before music is muxed, so the new track is laid over the aligned clip.
        // Conform failures are only logged, so a clip is always returned.
        await ConformQuietlyAsync(outputPath, prompt, log, ct, forceConform).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(musicPath) || !File.Exists(musicPath)) return outputPath;
        try
        {
            string dir = Path.GetDirectoryName(outputPath) ?? "";
            string musicOutput = Path.Combine(dir, Path.GetFileNameWithoutExtension(outputPath) + "-music.mp4");
            await OotdMusicMuxer.ReplaceAudioAsync(outputPath, musicPath, musicOutput, musicStartSeconds, seconds, musicVolume, 0, log, ct).ConfigureAwait(false);
            log?.Invoke("视频：卡点音乐完成 → " + musicOutput);
            return musicOutput;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex) { log?.Invoke("视频：音乐替换失败，保留模型音轨 — " + ex.Message); return outputPath; }
    }

    private static async Task ConformQuietlyAsync(string outputPath, string prompt, Action<string>? log, CancellationToken ct, bool force = false)
    {
        try
        {
            OotdCutConform.Result result = await OotdCutConform.ConformAsync(outputPath, prompt, log, ct, force).ConfigureAwait(false);
            if (!result.Applied && !string.IsNullOrWhiteSpace(result.Message))
                log?.Invoke("视频：切点对齐未执行 — " + result.Message);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            log?.Invoke("视频：切点对齐失败，保留原片 — " + ex.Message);
        }
    }

    private static async Task SettleQuietlyAsync(CloudBillingClient billing, long usageId, int seconds, Action<string>? log, CancellationToken ct)
    {
        // Settlement errors are swallowed because the clip already exists. A failed settle must
        // not turn a finished video into a failure.
        try { await billing.SettleAsync(usageId, seconds, ct).ConfigureAwait(false); }
        catch (Exception ex) { log?.Invoke("视频已拿到，结算失败（云端会对账）：" + ex.Message); }
    }

    private static async Task VoidQuietlyAsync(CloudBillingClient billing, long usageId, CancellationToken ct)
    {
        // Void errors are swallowed so the exception that caused the void is the one reported.
        try { await billing.VoidAsync(usageId, ct).ConfigureAwait(false); }
        catch { }
    }

    private static string? FirstString(JsonElement element, params string[] keys)
    {
        foreach (string key in keys)
            if (element.TryGetProperty(key, out var p) && p.ValueKind == JsonValueKind.String) return p.GetString();
        return null;
    }

    /// <summary>
    /// Truncation counts UTF-16 code units, so a cut can fall between a surrogate pair.
    /// </summary>
    private static string Truncate(string text, int length)
        => text.Length <= length ? text : text[..length];

    private static string MimeFor(string path) =>
        Path.GetExtension(path).ToLowerInvariant() switch
        { ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".webp" => "image/webp", _ => "image/png" };
}
