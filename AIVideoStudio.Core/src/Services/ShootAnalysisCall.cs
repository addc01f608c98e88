using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// One paid answer of the cloud's analysis model, as the shoot's author and checks ask for it: the
/// call is authorized first, voided when it fails or its answer cannot be read, and settled
/// only for an answer that was used.
/// </summary>
public static class ShootAnalysisCall
{
    public static async Task<T> AskAsync<T>(HttpClient http, CloudBillingClient billing, AnalysisOption option,
        string idempotencyKey, string instructions, object payload, IReadOnlyList<string> imagePaths,
        Func<JsonObject, T> read, Action<string> log, CancellationToken cancellationToken)
    {
        if (!option.HasApiKey || string.IsNullOrWhiteSpace(option.BaseUrl))
            throw new InvalidOperationException("云端分析模型未就绪，请联系管理员。");
        var media = imagePaths.Select((path, index) => AnalysisMedia.Image(path, $"image {index + 1}")).ToList();
        var authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest(
            option.ProviderId, option.ModelId, 1, idempotencyKey, BillingMode.Credit), cancellationToken);
        T result;
        try
        {
            var client = new VisionModelClient(http, log) { ReviewOutput = false, ConnectRetryCount = 0, MaxOutputTokens = 8000 };
            var extra = option.ExtraBody?.ToDictionary(pair => pair.Key, pair => pair.Value) ?? new Dictionary<string, object>();
            extra["temperature"] = 0.2;
            var raw = await client.WritePromptAsync(
                new VisionModelOptions(option.BaseUrl, option.ModelId, authorization.ProviderApiKey, extra) { JsonObject = true },
                instructions: instructions, payload: System.Text.Json.JsonSerializer.Serialize(payload, CloudHttp.Json),
                media: media, urlField: "image_url", cancellationToken: cancellationToken, semanticRepair: false);
            result = read(ObjectOf(raw));
        }
        catch
        {
            // Voided without the caller's token, which may be the reason the call stopped.
            try { await billing.VoidAsync(authorization.UsageId, CancellationToken.None); }
            catch (Exception cleanup) { log($"分析预授权待核对：usage={authorization.UsageId}，{cleanup.Message}"); }
            throw;
        }
        await billing.SettleAsync(authorization.UsageId, 1, CancellationToken.None);
        return result;
    }

    /// <summary>The JSON object of an answer, code fences and text around it left out.</summary>
    public static JsonObject ObjectOf(string? raw)
    {
        var text = raw ?? "";
        var start = text.IndexOf('{');
        var end = text.LastIndexOf('}');
        if (start < 0 || end <= start) throw new FormatException("分析模型没有返回 JSON。");
        try
        {
            return JsonNode.Parse(text[start..(end + 1)]) as JsonObject ?? throw new FormatException("分析模型没有返回 JSON 对象。");
        }
        catch (System.Text.Json.JsonException exception) { throw new FormatException("分析模型返回的 JSON 无法读取。", exception); }
    }

    public static string Text(JsonObject json, string key) =>
        json[key] is JsonValue value && value.TryGetValue<string>(out var text) ? text.Trim() : "";

    public static int Number(JsonObject json, string key) =>
        json[key] is JsonValue value && value.TryGetValue<int>(out var number) ? number : 0;

    public static IReadOnlyList<string> List(JsonObject? json, string key) =>
        json?[key] is JsonArray array
            ? array.OfType<JsonValue>().Select(item => item.TryGetValue<string>(out var text) ? text.Trim() : "")
                .Where(text => text.Length > 0).ToArray()
            : [];
}
