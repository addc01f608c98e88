namespace AIVideoStudio.Core.Services;

/// <summary>
/// What the signed-in account may use beyond plain generation (api/entitlements): the Qianchuan
/// material feature, granted per account and, by the main account, per subaccount.
/// </summary>
public sealed class CloudEntitlementsClient(HttpClient http, string? baseUrl, string token, Action<string>? log = null)
{
    private sealed record Access(bool Allowed);

    public async Task<bool> QianchuanAsync(CancellationToken cancellationToken = default) =>
        (await CloudHttp.SendAsync<Access>(http, HttpMethod.Get, Root, "api/entitlements/qianchuan", token, null, cancellationToken))
        ?.Allowed == true;

    /// <summary>Every account's Qianchuan access; admins only.</summary>
    public async Task<List<CloudAccountAccess>> QianchuanAccountsAsync(CancellationToken cancellationToken = default) =>
        await CloudHttp.SendAsync<List<CloudAccountAccess>>(http, HttpMethod.Get, Root, "api/admin/entitlements/qianchuan", token,
            null, cancellationToken) ?? [];

    public async Task SetSubaccountQianchuanAsync(int subaccountId, bool enabled, CancellationToken cancellationToken = default)
    {
        await CloudHttp.SendAsync<object>(http, HttpMethod.Put, Root, $"api/entitlements/subaccounts/{subaccountId}/qianchuan", token,
            new { enabled }, cancellationToken);
        log?.Invoke($"子账号 {subaccountId} 千川权限：{(enabled ? "开" : "关")}");
    }

    private string Root => CloudEndpointConfiguration.RequireConfiguredBaseUrl(baseUrl);
}
