namespace AIVideoStudio.Core.Services;

/// <summary>Describes for the log which route a billed call goes through, without the provider key itself.</summary>
public static class ProviderRoute
{
    public static string Describe(BillingAuthorization authorization)
    {
        var relay = Uri.TryCreate(authorization.RelayBaseUrl, UriKind.Absolute, out var url) ? url.Authority : "云端默认线路";
        var key = string.IsNullOrWhiteSpace(authorization.ProviderApiKey) ? "未下发供应商密钥" : "已下发供应商密钥";
        return $"线路：{relay}，{key}。";
    }
}
