namespace AIVideoStudio.Core.Services;

/// <summary>The cloud's vision model for product facts (api/detail/analyze), called as the signed-in account.</summary>
public sealed class VisionDetailProductionModelCaller(HttpClient http, Action<string> log) : IDetailProductionModelCaller
{
    private sealed record Reply(string Content);

    public async Task<string> AnalyzeAsync(AppSettings settings, DetailProductionAnalysisRequest request, CancellationToken token)
    {
        log($"详情分析：提交 {request.Images.Count} 张图、{request.Documents.Count} 份文档（usage={request.UsageId}）。");
        var reply = await CloudHttp.SendAsync<Reply>(http, HttpMethod.Post,
            CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl), "api/detail/analyze",
            CloudIdentity.ActiveToken(settings), request, token);
        return reply?.Content is { Length: > 0 } content ? content : throw new InvalidDataException("分析模型没有返回内容。");
    }
}
