using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud's Qianchuan promotion service (api/qianchuan), for the signed-in account of the saved
/// settings: the shared pool of promoted products a main account keeps.
/// </summary>
public sealed class QianchuanPromotionClient(HttpClient http)
{
    public const int PageSize = 100;
    public const int MaxProducts = 2000;

    /// <summary>Products read from the pool; Truncated when the pool holds more than <see cref="MaxProducts"/>.</summary>
    public sealed record ProductCollection(IReadOnlyList<QianchuanProduct> Products, int Total, bool Truncated);

    private sealed record ProductPage(List<QianchuanProduct> Items, int Total);

    /// <summary>The shops that have products in the main account's shared pool.</summary>
    public async Task<IReadOnlyList<QianchuanShop>> GetShopsAsync(string userId, CancellationToken ct = default) =>
        await SendAsync<List<QianchuanShop>>(HttpMethod.Get, "api/qianchuan/pool/shops?userId=" + Uri.EscapeDataString(userId), null, ct) ?? [];

    /// <summary>Reads the pool page by page (of one shop when <paramref name="shopId"/> is given), reporting loaded/total after each page.</summary>
    public async Task<ProductCollection> GetAllProductsAsync(string userId, string? shopId = null, Action<int, int>? progress = null,
        CancellationToken ct = default)
    {
        var products = new List<QianchuanProduct>();
        var total = 0;
        for (var page = 1; products.Count < MaxProducts; page++)
        {
            var path = $"api/qianchuan/pool/products?userId={Uri.EscapeDataString(userId)}&page={page}&pageSize={PageSize}"
                + (string.IsNullOrWhiteSpace(shopId) ? "" : "&shopId=" + Uri.EscapeDataString(shopId));
            var result = await SendAsync<ProductPage>(HttpMethod.Get, path, null, ct) ?? new ProductPage([], 0);
            total = result.Total;
            products.AddRange(result.Items.Take(MaxProducts - products.Count));
            progress?.Invoke(products.Count, total);
            if (result.Items.Count == 0 || products.Count >= total) break;
        }
        return new ProductCollection(products, Math.Max(total, products.Count), total > products.Count);
    }

    /// <summary>A refusal becomes a <see cref="QianchuanApiException"/> carrying the service's message and its Retry-After.</summary>
    private async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        var settings = SettingsStore.Load();
        using var request = new HttpRequestMessage(method, CloudHttp.Url(CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl), path))
        {
            Content = body is null ? null : JsonContent.Create(body, options: CloudHttp.Json),
        };
        if (CloudIdentity.ActiveToken(settings) is { Length: > 0 } token) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await http.SendAsync(request, ct);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) CloudSessionNotice.Raise();
            var text = await response.Content.ReadAsStringAsync(ct);
            var retry = response.Headers.RetryAfter?.Delta is { } delta ? (int?)Math.Ceiling(delta.TotalSeconds) : null;
            throw new QianchuanApiException(Message(text) ?? $"千川接口返回 {(int)response.StatusCode}。", retry);
        }
        return response.Content.Headers.ContentLength == 0 ? default : await response.Content.ReadFromJsonAsync<T>(CloudHttp.Json, ct);
    }

    private static string? Message(string text)
    {
        try
        {
            using var document = JsonDocument.Parse(text);
            return document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("message", out var message)
                ? message.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
