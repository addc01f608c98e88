namespace AIVideoStudio.Core.Services;

/// <summary>The cloud's action library packs (action-library-packs): pose images for women's and men's wear, as zips.</summary>
public sealed class CloudActionLibraryClient(HttpClient http, Func<AppSettings> settings, Action<string>? log)
{
    /// <summary>The packs the cloud offers: women's wear, then men's.</summary>
    public static readonly IReadOnlyList<(string Id, string Label)> Packs = [("female", "女装动作库"), ("male", "男装动作库")];

    /// <summary>Saves the pack's zip to <paramref name="path"/>.</summary>
    public async Task DownloadAsync(string packId, string path, CancellationToken cancellationToken)
    {
        var current = settings();
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get,
            CloudEndpointConfiguration.RequireConfiguredBaseUrl(current.CloudBaseUrl),
            "action-library-packs/" + Uri.EscapeDataString(packId), CloudIdentity.ActiveToken(current), null, cancellationToken);
        await using (var file = File.Create(path))
            await response.Content.CopyToAsync(file, cancellationToken);
        log?.Invoke("动作库已下载：" + packId);
    }
}
