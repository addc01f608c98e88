using System.Net.Http.Json;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Has the cloud write a long video's narration (api/video-workflows/long-video/narration-scripts):
/// one line per segment, as long as the segment plays, in the rhythm of the reference analysis.
/// One call is paid on the analysis route, held before and settled after.
/// </summary>
public static class LongVideoNarrationScript
{
    /// <summary>
    /// The provider and model identify the billing entry the narration is charged under.
    /// </summary>
    private const string ProviderId = "qwen";
    private const string ModelId = "qwen-plus";

    /// <summary>
    /// Text is the lines joined by newlines, and LinesJson is the raw lines array. TotalChars
    /// counts non-whitespace characters, and ChargedCent is the amount from the authorization.
    /// </summary>
    public sealed record Result(string Text, string LinesJson, int TotalChars, int ChargedCent);

    public static async Task<Result> GenerateAsync(HttpClient http, CloudBillingClient billing, string analysisJson,
        IReadOnlyList<LongVideoNarrationSegment> segments, double targetSeconds, string idempotencyKey, Action<string>? log,
        CancellationToken cancellationToken)
    {
        // The check runs before authorizing, so an empty segment list holds no funds.
        if (segments.Count == 0) throw new InvalidOperationException("没有可写口播的分段。");
        // Holds one unit of usage. The idempotency key lets a repeated call be recognised by the
        // billing side.
        var authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest(ProviderId, ModelId, 1, idempotencyKey, BillingMode.Usage,
            TaskKind: "long_video_narration"), cancellationToken);
        JsonElement answer;
        try
        {
            // The request carries the usage id so the cloud call can be tied to this hold.
            var settings = SettingsStore.Load();
            answer = await CloudHttp.SendAsync<JsonElement>(http, HttpMethod.Post, CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl),
                "api/video-workflows/long-video/narration-scripts", CloudIdentity.ActiveToken(settings), new
                {
                    analysis = analysisJson,
                    targetSeconds,
                    usageId = authorization.UsageId,
                    segments = segments.Select(segment => new { segment.Index, segment.Look, segment.Start, segment.End, seconds = segment.FinalSeconds, segment.Prompt }),
                }, cancellationToken);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // Uses CancellationToken.None so the release is not skipped because of the caller's
            // token. Cancellation itself is excluded by the filter and propagates without reaching
            // this catch.
            await billing.VoidAsync(authorization.UsageId, CancellationToken.None);
            log?.Invoke("长视频口播文案未完成，已释放预扣：" + error.Message);
            throw;
        }
        // Settled as soon as the call returns, before its lines are read.
        await billing.SettleAsync(authorization.UsageId, 1, CancellationToken.None);
        var lines = answer.GetProperty("lines");
        // Each element of lines must have a string text property; the texts are joined one per
        // line.
        var text = string.Join("\n", lines.EnumerateArray().Select(line => line.GetProperty("text").GetString()));
        // For example, "ab c\nd" counts as 4 characters.
        return new Result(text, lines.GetRawText(), text.Count(character => !char.IsWhiteSpace(character)), authorization.AmountCent);
    }
}
