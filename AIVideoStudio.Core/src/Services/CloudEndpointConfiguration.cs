namespace AIVideoStudio.Core.Services;

public static class CloudEndpointConfiguration
{
    /// <summary>
    /// The cloud base URL in effect: AIVIDEO_CLOUD_BASE_URL when set, else the setting, ending in "/".
    /// Throws when neither names an absolute http(s) address.
    /// </summary>
    public static string RequireConfiguredBaseUrl(string? configured)
    {
        var value = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") is { Length: > 0 } overridden ? overridden : configured;
        if (string.IsNullOrWhiteSpace(value)
            || !Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri)
            || uri.Scheme is not ("http" or "https"))
            throw new InvalidOperationException("云端服务地址未配置，请在设置里填写后再试。");
        return uri.AbsoluteUri.EndsWith('/') ? uri.AbsoluteUri : uri.AbsoluteUri + "/";
    }
}
