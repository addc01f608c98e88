using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Asks the cloud's analysis model (one paid call) for scenes a reference video can move to: three
/// for a remake, or one plan for the background image the user picked. The answer is saved to the
/// log folder before it is settled, so a plan paid for is never lost when settling fails.
/// </summary>
public sealed class VideoSceneSuggestions(HttpClient http, CloudBillingClient billing, Action<string> log)
{
    private const string Instructions = """
        You watch a short reference video of a person showing clothes and plan a change of its scene that keeps the person,
        the outfit, every movement, the timing and the camera. Answer one JSON object:
        {"original_scene": short description of the video's scene and space (floor, walls, stairs, light),
         "choices": [{"title": short Chinese name of the new scene, "target_scene": the new scene in detail,
                      "adaptation": how the person's contact, scale, shadows and light fit the new scene}]}
        Give exactly the number of choices the request asks for. With a background image, the one choice places the
        person in that image. Follow the requested scenario when there is one.
        """;

    public sealed record Result(IReadOnlyList<VideoSceneEdit> Choices, bool SettlementPending);

    /// <param name="workflow">"background" (one plan for <paramref name="backgroundReferencePath"/>, or three) or "remake" (three).</param>
    /// <param name="priceCent">The price the user was shown; a higher charge is refused.</param>
    public async Task<Result> AnalyzeAsync(AnalysisOption option, string videoPath, double seconds, string workflow,
        string logDirectory, string? videoContentType, int priceCent, CancellationToken cancellationToken,
        string? backgroundReferencePath = null, string? requestedScenario = null)
    {
        if (!option.HasApiKey || string.IsNullOrWhiteSpace(option.BaseUrl))
            throw new InvalidOperationException("云端分析模型未就绪，请联系管理员。");
        var count = backgroundReferencePath is null ? 3 : 1;
        var media = new List<AnalysisMedia> { new("video", videoPath, "reference video") };
        if (backgroundReferencePath is not null) media.Add(AnalysisMedia.Image(backgroundReferencePath, "background image"));
        var authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest(option.ProviderId, option.ModelId, 1,
            "scene-" + Guid.NewGuid().ToString("N"), BillingMode.Credit), cancellationToken);
        string answer;
        List<VideoSceneEdit> choices;
        try
        {
            if (authorization.AmountCent > priceCent)
                throw new InvalidOperationException($"分析价格已变为 ¥{authorization.AmountCent / 100m:0.00}，请重新打开后再试。");
            var client = new VisionModelClient(http, log) { ReviewOutput = false };
            answer = await client.WritePromptAsync(
                new VisionModelOptions(option.BaseUrl, option.ModelId, authorization.ProviderApiKey, option.ExtraBody) { JsonObject = true },
                Instructions, System.Text.Json.JsonSerializer.Serialize(new
                {
                    workflow, seconds, choices = count, requested_scenario = requestedScenario ?? "",
                }, CloudHttp.Json),
                media, string.IsNullOrWhiteSpace(videoContentType) ? "video_url" : videoContentType, cancellationToken);
            choices = Read(ShootAnalysisCall.ObjectOf(answer), workflow, VideoSceneEdit.Hash(videoPath));
            if (choices.Count == 0) throw new FormatException("分析模型没有给出场景方案。");
        }
        catch
        {
            try { await billing.VoidAsync(authorization.UsageId, CancellationToken.None); }
            catch (Exception cleanup) { log($"场景分析预授权待核对：usage={authorization.UsageId}，{cleanup.Message}"); }
            throw;
        }
        Directory.CreateDirectory(logDirectory);
        await File.WriteAllTextAsync(Path.Combine(logDirectory, $"{DateTime.Now:yyyyMMdd-HHmmss}-{workflow}.json"), answer,
            CancellationToken.None);
        try
        {
            await billing.SettleAsync(authorization.UsageId, 1, CancellationToken.None);
            return new Result(choices, false);
        }
        catch (Exception exception)
        {
            log($"场景分析结算待核对：usage={authorization.UsageId}，{exception.Message}");
            return new Result(choices, true);
        }
    }

    private static List<VideoSceneEdit> Read(JsonObject json, string workflow, string videoHash)
    {
        var original = ShootAnalysisCall.Text(json, "original_scene");
        return (json["choices"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(choice => new VideoSceneEdit
            {
                Mode = workflow,
                RecommendationId = Guid.NewGuid().ToString("N")[..12],
                Title = ShootAnalysisCall.Text(choice, "title"),
                OriginalScene = original,
                TargetScene = ShootAnalysisCall.Text(choice, "target_scene"),
                Adaptation = ShootAnalysisCall.Text(choice, "adaptation"),
                VideoHash = videoHash,
            })
            .Where(choice => choice.TargetScene.Length > 0).ToList();
    }
}
