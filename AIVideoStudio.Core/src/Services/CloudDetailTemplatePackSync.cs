/*
 * Fetches the template packs the cloud assigns to the account and skips each pack that a local
 * private template already holds at the same version. Each remaining pack's archive is downloaded,
 * unzipped into its own temp folder and imported into PrivateDetailTemplateStore. The folder is
 * then deleted, whether or not the import threw. An exception ends the loop, but packs imported
 * before it stay imported.
 */
using System.IO.Compression;

namespace AIVideoStudio.Core.Services;

/// <summary>Brings the template packs the cloud assigns to the account (api/detail/template-packs) into its private templates.</summary>
public static class CloudDetailTemplatePackSync
{
    private sealed record Pack(string Id, string Name, string LayoutId, string Brand, string Version);

    /// <summary>Imports every assigned pack that is new or has a new version; returns how many were imported.</summary>
    public static async Task<int> SyncAsync(HttpClient http, AppSettings settings, string userAccountScope, string email,
        Action<string> log, CancellationToken token)
    {
        var baseUrl = CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl);
        var bearer = CloudIdentity.ActiveToken(settings);
        // A null answer counts as no packs, so nothing is imported and 0 is returned.
        var packs = await CloudHttp.SendAsync<List<Pack>>(http, HttpMethod.Get, baseUrl, "api/detail/template-packs", bearer, null, token) ?? [];
        var local = PrivateDetailTemplateStore.List(userAccountScope, email);
        var changed = 0;
        // A pack is skipped only when its id and its version both match one template, so a new
        // version of a known pack is imported again.
        foreach (var pack in packs.Where(pack => !local.Any(template => template.CloudPackId == pack.Id && template.CloudVersion == pack.Version)))
        {
            // A GUID-named folder keeps each pack's extracted files apart from earlier runs and
            // from other packs.
            var folder = Path.Combine(AppPaths.TempDir, "detail-template-pack-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var response = await CloudHttp.SendRawAsync(http, HttpMethod.Get, baseUrl,
                           $"api/detail/template-packs/{Uri.EscapeDataString(pack.Id)}/archive", bearer, null, token))
                await using (var archive = await response.Content.ReadAsStreamAsync(token))
                    await ZipFile.ExtractToDirectoryAsync(archive, folder, token);
                PrivateDetailTemplateStore.Import(userAccountScope, email, folder, pack.LayoutId, pack.Name, pack.Brand, pack.Id, pack.Version);
                changed++;
                log($"云端详情模板已更新：{pack.Name}（{pack.Version}）");
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
        return changed;
    }
}
