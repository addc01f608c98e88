using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud's billing ledger (api/billing): prices, and the authorize → settle / void cycle that
/// every paid generation goes through, with the provider tasks recorded against each usage and the
/// upload tickets for reference files.
/// </summary>
public sealed class CloudBillingClient
{
    private static readonly HttpClient SharedHttp = new();
    private readonly HttpClient _http;
    private readonly Func<(string BaseUrl, string? Token)> _session;
    private readonly Action<string>? _log;

    /// <summary>Signed in as the settings say: the cloud base URL and the token of the identity in use.</summary>
    public CloudBillingClient(HttpClient http, Func<AppSettings> settings, Action<string>? log)
    {
        _http = http;
        _log = log;
        _session = () =>
        {
            var current = settings();
            return (CloudEndpointConfiguration.RequireConfiguredBaseUrl(current.CloudBaseUrl), CloudIdentity.ActiveToken(current));
        };
    }

    /// <summary>Against a given billing address with a given token.</summary>
    public CloudBillingClient(string baseUrl, string token)
    {
        _http = SharedHttp;
        _session = () => (baseUrl, token);
    }

    public async Task<UnitPrice> GetUnitPriceAsync(string providerId, string modelId, CancellationToken cancellationToken,
        string resolution) =>
        await Send<UnitPrice>(HttpMethod.Get, "api/billing/unit-price?providerId=" + Uri.EscapeDataString(providerId)
            + "&modelId=" + Uri.EscapeDataString(modelId) + "&resolution=" + Uri.EscapeDataString(resolution ?? ""), null,
            cancellationToken) ?? throw new InvalidDataException("云端没有返回单价。");

    /// <summary>Holds the price before the provider is called; refused (402) when the balance or quota does not cover it.</summary>
    public async Task<BillingAuthorization> AuthorizeAsync(BillingAuthorizeRequest request, CancellationToken cancellationToken)
    {
        var authorization = await Send<BillingAuthorization>(HttpMethod.Post, "api/billing/authorize", request, cancellationToken)
            ?? throw new InvalidDataException("云端没有返回计费授权。");
        _log?.Invoke($"计费授权：usage={authorization.UsageId}，{request.ProviderId}/{request.ModelId}，{authorization.AmountCent} 分");
        return authorization;
    }

    /// <summary>Holds the price of a <paramref name="seconds"/>-long video of the given kind.</summary>
    public Task<BillingAuthorization> BeginAsync(string taskKind, string title, string vendor, string modelId, int seconds,
        string idempotencyKey, string providerId, string resolution, CancellationToken cancellationToken)
    {
        _log?.Invoke($"计费开始：{title}（{vendor}）");
        return AuthorizeAsync(new BillingAuthorizeRequest(providerId, modelId, 1, idempotencyKey, BillingMode.Usage, resolution,
            Seconds: seconds, TaskKind: taskKind), cancellationToken);
    }

    /// <summary>Records the provider's task against the usage, so that it can be traced and resumed.</summary>
    public Task AttachTaskAsync(long usageId, string providerId, string resolution, string taskId, CancellationToken cancellationToken) =>
        Send<object>(HttpMethod.Post, $"api/billing/usages/{usageId}/tasks", new { providerId, resolution, taskId }, cancellationToken);

    /// <summary>Charges <paramref name="units"/> delivered calls (or seconds) of the held usage.</summary>
    public Task SettleAsync(long usageId, int units, CancellationToken cancellationToken) =>
        Send<object>(HttpMethod.Post, $"api/billing/usages/{usageId}/settle", new { units }, cancellationToken);

    /// <summary>Releases the held usage without charge.</summary>
    public Task VoidAsync(long usageId, CancellationToken cancellationToken) =>
        Send<object>(HttpMethod.Post, $"api/billing/usages/{usageId}/void", null, cancellationToken);

    public async Task<List<CloudRelayTask>> ListRelayTasksByUsageAsync(long usageId, CancellationToken cancellationToken) =>
        await Send<List<CloudRelayTask>>(HttpMethod.Get, $"api/billing/usages/{usageId}/tasks", null, cancellationToken) ?? [];

    /// <summary>The usage's tasks; known is false when the cloud has no such usage or could not be asked.</summary>
    public async Task<(bool Known, IReadOnlyList<CloudRelayTask> Tasks)> TryListRelayTasksByUsageAsync(long usageId,
        CancellationToken cancellationToken)
    {
        try
        {
            return (true, await ListRelayTasksByUsageAsync(usageId, cancellationToken));
        }
        catch (HttpRequestException error)
        {
            if (error.StatusCode != HttpStatusCode.NotFound) _log?.Invoke($"查询 usage={usageId} 的上游任务失败：{error.Message}");
            return (false, []);
        }
    }

    public async Task<List<CloudRelayTask>> ListImageTasksAsync(string jobId, CancellationToken cancellationToken) =>
        await Send<List<CloudRelayTask>>(HttpMethod.Get, "api/billing/image-tasks?jobId=" + Uri.EscapeDataString(jobId), null,
            cancellationToken) ?? [];

    /// <summary>The analysis routes (vision models) the account may use, with the paid relay behind them.</summary>
    public async Task<AnalysisOptionSet> GetAnalysisOptionsAsync(CancellationToken cancellationToken) =>
        await Send<AnalysisOptionSet>(HttpMethod.Get, "api/billing/analysis-options", null, cancellationToken)
        ?? throw new InvalidDataException("云端没有返回分析线路。");

    /// <summary>A fresh ticket for uploading one reference file.</summary>
    public async Task<AssetUploadConfig> GetUploadConfigAsync(CancellationToken cancellationToken) =>
        await Send<AssetUploadConfig>(HttpMethod.Get, "api/billing/upload-config", null, cancellationToken)
        ?? throw new InvalidDataException("云端没有返回上传配置。");

    /// <summary>Posts the file to an OSS ticket's relay endpoint, which mirrors it and answers with its URL.</summary>
    public async Task<string?> UploadOssV24ReferenceAsync(AssetUploadConfig config, byte[] bytes, string displayName, string mime,
        CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, config.UploadEndpoint) { Content = new ByteArrayContent(bytes) };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue(mime);
        request.Headers.TryAddWithoutValidation("X-File-Name", Uri.EscapeDataString(config.FileName ?? displayName));
        foreach (var (name, value) in config.Headers) request.Headers.TryAddWithoutValidation(name, value);
        using var response = await _http.SendAsync(request, cancellationToken);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<Mirrored>(CloudHttp.Json, cancellationToken))?.Url;
    }

    private sealed record Mirrored(string? Url);

    private Task<T?> Send<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        var (baseUrl, token) = _session();
        return CloudHttp.SendAsync<T>(_http, method, baseUrl, path, token, body, cancellationToken);
    }
}
