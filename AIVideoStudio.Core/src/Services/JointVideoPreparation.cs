/*
 * Reads the reference video's length and frame size, places a usage hold keyed by the inputs,
 * posts the video, prompt and image-role pairs as one multipart form, and checks the returned plan
 * before saving it. A failure other than cancellation voids the hold and rethrows. Success writes
 * the plan file and then settles the hold for the billed seconds. Settings are loaded on each
 * call, so the base URL and token are the ones saved at that moment.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Sends a long video's reference video with its numbered images to the cloud's whole-video
/// analysis (api/video-workflows/long-video/analyses) as the signed-in account of the saved
/// settings. The analysis is paid by its video seconds: held before, settled after, released when
/// it fails. The plan is kept as the analysis folder's reviewed-analysis.json.
/// </summary>
public sealed class JointVideoPreparation(HttpClient http, CloudBillingClient billing, IVideoFrameSource frames, Action<string>? log)
{
    public sealed record Plan(string RawJson);

    public sealed record Result(Plan Plan, int ChargedCent);

    /// <summary>
    /// Analyses on the route <paramref name="option"/>; <paramref name="roles"/> says, per image in
    /// <paramref name="images"/>, what the analysis is to read it as.
    /// </summary>
    public async Task<Result> PrepareAsync(string referenceVideoPath, AnalysisOption option, IReadOnlyList<string> images,
        IReadOnlyList<string> roles, string prompt, string directory, CancellationToken cancellationToken)
    {
        var seconds = frames.GetDurationSeconds(referenceVideoPath);
        if (seconds <= 0) throw new InvalidOperationException("读不到参考视频的时长，无法分析。");
        var (width, height) = frames.GetFrameSize(referenceVideoPath);
        // Billing counts whole seconds rounded up, so 12.3 s becomes 13.
        var billedSeconds = (int)Math.Ceiling(seconds);
        var video = await System.IO.File.ReadAllBytesAsync(referenceVideoPath, cancellationToken);
        // The key hashes the video bytes' hash together with the prompt and each image path paired
        // with its role, then keeps the first 24 hex characters, so identical inputs give the same
        // key.
        var key = "long-video-analysis-" + Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(Convert.ToHexString(SHA256.HashData(video)) + "|" + prompt + "|" + string.Join("|", images.Zip(roles)))))[..24];
        var authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest(option.ProviderId, option.ModelId, 1, key, BillingMode.Usage,
            Seconds: billedSeconds, TaskKind: "long_video_analysis"), cancellationToken);
        string plan;
        try
        {
            using var form = new MultipartFormDataContent
            {
                { new StringContent(prompt), "prompt" },
                { new StringContent(option.OptionId), "optionId" },
                { new StringContent(authorization.UsageId.ToString(CultureInfo.InvariantCulture)), "usageId" },
                { new StringContent($"{width}x{height}"), "size" },
                { FileContent(video), "video", Path.GetFileName(referenceVideoPath) },
            };
            // Images and roles go out as repeated fields in matching order. Roles needs at least
            // as many entries as images; otherwise the indexing throws inside the try and the hold
            // is voided.
            for (var index = 0; index < images.Count; index++)
            {
                form.Add(FileContent(await System.IO.File.ReadAllBytesAsync(images[index], cancellationToken)), "images", Path.GetFileName(images[index]));
                form.Add(new StringContent(roles[index]), "roles");
            }
            var settings = SettingsStore.Load();
            using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Post, CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl),
                "api/video-workflows/long-video/analyses", CloudIdentity.ActiveToken(settings), form, cancellationToken);
            var answer = await response.Content.ReadFromJsonAsync<JsonElement>(CloudHttp.Json, cancellationToken);
            plan = answer.GetProperty("plan").GetString() ?? "";
            // The parse result is not kept, so this only checks the plan: a plan that does not
            // parse throws here and releases the hold.
            LongVideoIntentPlan.Parse(plan);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // Voiding passes no cancellation token so it is not cut short. A cancelled request
            // skips this block and leaves the hold as it is.
            await billing.VoidAsync(authorization.UsageId, CancellationToken.None);
            log?.Invoke("长视频分析未完成，已释放预扣：" + error.Message);
            throw;
        }
        Directory.CreateDirectory(directory);
        await System.IO.File.WriteAllTextAsync(Path.Combine(directory, LongVideoAnalysisStore.PlanFileName), plan, cancellationToken);
        // The hold is settled only after the plan file has been written.
        await billing.SettleAsync(authorization.UsageId, billedSeconds, CancellationToken.None);
        log?.Invoke($"长视频分析：{Path.GetFileName(referenceVideoPath)} {seconds:0.#} 秒，{images.Count} 张参考图");
        // ChargedCent is the amount the authorization held.
        return new Result(new Plan(plan), authorization.AmountCent);
    }

    private static ByteArrayContent FileContent(byte[] bytes)
    {
        var content = new ByteArrayContent(bytes);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        return content;
    }
}
