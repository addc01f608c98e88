/*
 * Read-only client for buyer-show-template-packs that resolves the base URL and active token from
 * settings on every request. The list and page calls share a GET-only Send. PageAsync throws on an
 * empty reply, while ListAsync falls back to an empty list. Download streams the listed version's
 * zip to disk and then logs it.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>
/// Buyer-show template packs (buyer-show-template-packs) this account may use: all of them, one
/// page of them, and a pack's zip.
/// </summary>
public sealed class CloudBuyerShowTemplatePackClient(HttpClient http, Func<AppSettings> settings, Action<string>? log)
{
    private const string Root = "buyer-show-template-packs";

    public async Task<IReadOnlyList<CloudBuyerShowTemplatePack>> ListAsync(CancellationToken cancellationToken) =>
        await Send<List<CloudBuyerShowTemplatePack>>(Root, cancellationToken) ?? [];

    /// <summary>
    /// limit and offset go into the query unchecked; limit 20 with offset 40 asks for the third
    /// page of twenty, and Total tells how many pages there are.
    /// </summary>
    public async Task<CloudBuyerShowTemplatePackPage> PageAsync(int limit, int offset, CancellationToken cancellationToken) =>
        await Send<CloudBuyerShowTemplatePackPage>($"{Root}?limit={limit}&offset={offset}", cancellationToken)
        ?? throw new InvalidDataException("云端没有返回模板分页。");

    /// <summary>Saves the listed version's zip to <paramref name="path"/>.</summary>
    public async Task DownloadAsync(CloudBuyerShowTemplatePack pack, string path, CancellationToken cancellationToken)
    {
        var current = settings();
        using var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, BaseUrl(current),
            $"{Root}/{Uri.EscapeDataString(pack.PackId)}/download?version={pack.Version}", CloudIdentity.ActiveToken(current), null,
            cancellationToken);
        // The block form closes the file before the log line runs, so the message follows a fully
        // written zip.
        await using (var file = File.Create(path))
            await response.Content.CopyToAsync(file, cancellationToken);
        log?.Invoke($"买家秀模板包已下载：{pack.PackId} v{pack.Version}");
    }

    /// <summary>
    /// Every call here is a GET with no body, so the method is fixed.
    /// </summary>
    private Task<T?> Send<T>(string path, CancellationToken cancellationToken)
    {
        var current = settings();
        return CloudHttp.SendAsync<T>(http, HttpMethod.Get, BaseUrl(current), path, CloudIdentity.ActiveToken(current), null, cancellationToken);
    }

    private static string BaseUrl(AppSettings current) => CloudEndpointConfiguration.RequireConfiguredBaseUrl(current.CloudBaseUrl);
}
