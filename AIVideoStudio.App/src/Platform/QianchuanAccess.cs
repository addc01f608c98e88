/*
 * Caches whether the signed-in cloud account is allowed, keyed on the base URL plus token, so a
 * changed account or endpoint forces a fresh server check. Being signed out, having no token, or a
 * failed check all reset the cache to not allowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Platform;

public static class QianchuanAccess
{
    private static bool _allowed;
    private static string _scope = "";

    public static bool Allowed => _allowed;

    public static async Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default)
    {
        var settings = Services.Settings;
        if (!AIVideoStudio.Core.Services.CloudIdentity.IsSignedIn(settings)) { _allowed = false; _scope = ""; return false; }

        // When the environment variable is set, it overrides the saved base URL.
        var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
                      ?? settings.CloudBaseUrl;
        // 统一云账号优先。
        var token = string.IsNullOrWhiteSpace(settings.CloudAccountToken)
            ? settings.CloudSubaccountToken
            : settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token)) { _allowed = false; _scope = ""; return false; }
        var scope = $"{baseUrl}|{token}";
        // Only a cached allowed result is reused; a cached denial is rechecked on every call.
        if (!force && _allowed && scope == _scope) return _allowed;

        try
        {
            _allowed = await new AIVideoStudio.Core.Services.CloudEntitlementsClient(
                    Services.HttpClient, baseUrl, token, Services.Logger.Write)
                .QianchuanAsync(ct)
                .ConfigureAwait(false);
            _scope = scope;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any non-cancellation failure clears both fields, while cancellation propagates and
            // leaves the previous cache untouched.
            Services.Logger.Write("千川权限读取失败：" + ex.Message);
            _allowed = false; _scope = "";
        }
        return _allowed;
    }
}
