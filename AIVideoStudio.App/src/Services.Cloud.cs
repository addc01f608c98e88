using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    private sealed record CloudEndpoint(string? BaseUrl);

    /// <summary>
    /// Asks the cloud (GET api/client/endpoint) which base URL clients should use and saves it when
    /// it has moved. Runs in the background at start; a failure only goes to the log.
    /// </summary>
    public static async Task RefreshCloudEndpointAsync()
    {
        try
        {
            var current = CloudEndpointConfiguration.RequireConfiguredBaseUrl(Settings.CloudBaseUrl);
            var endpoint = await CloudHttp.SendAsync<CloudEndpoint>(HttpClient, HttpMethod.Get, current, "api/client/endpoint",
                null, null, CancellationToken.None);
            if (endpoint?.BaseUrl is not { } announced
                || !Uri.TryCreate(announced, UriKind.Absolute, out var uri) || uri.Scheme is not ("http" or "https")
                || string.Equals(announced.TrimEnd('/'), (Settings.CloudBaseUrl ?? "").TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                return;
            var settings = CloneCurrentSettings();
            settings.CloudBaseUrl = uri.AbsoluteUri;
            SaveSettings(settings);
            Logger.Write("云端地址已更新为 " + uri.AbsoluteUri);
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException
                                          or TaskCanceledException or IOException)
        {
            Logger.Write("刷新云端地址失败：" + error.Message);
        }
    }
}
