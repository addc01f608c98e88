/*
 * Wraps the cloud's account endpoints over one injected HttpClient. Every call takes the base URL,
 * and every call except sign-in and registration also takes the caller's session token, so the
 * client keeps no session state of its own. Most calls go through the private Send, which throws
 * InvalidDataException when the cloud returns nothing. The password change, deletion and
 * deleted-list calls go to CloudHttp directly, so an empty reply is accepted; the deleted list
 * falls back to an empty list. Every subaccount edit is a PATCH built by Patch that carries only
 * the fields being changed.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>
/// The cloud's account service (api/account): sign-in and registration, the signed-in account, its
/// password, and the main account's management of its subaccounts.
/// </summary>
public sealed class CloudAccountClient(HttpClient http, Action<string>? log = null)
{
    /// <summary>A sign-in: the session token, the main account, and the subaccount when the email is a subaccount's.</summary>
    public sealed record SignIn(string Token, CloudAccountInfo Account, string Kind, CloudSubaccountInfo? Subaccount);

    /// <summary>
    /// Shape of the api/account/me reply; Subaccounts may arrive null, which MeAsync turns into an
    /// empty list.
    /// </summary>
    private sealed record Me(CloudAccountInfo Account, List<CloudSubaccountInfo>? Subaccounts);

    /// <summary>
    /// Posts the credentials with a null token, since there is no session yet; the log line records
    /// the email and the returned Kind, not the password.
    /// </summary>
    public async Task<SignIn> LoginAsync(string baseUrl, string email, string password, CancellationToken cancellationToken)
    {
        var result = await Send<SignIn>(HttpMethod.Post, baseUrl, "api/account/login", null, new { email, password }, cancellationToken);
        log?.Invoke($"云端登录：{email}（{result.Kind}）");
        return result;
    }

    /// <summary>
    /// Works like LoginAsync but also sends the invite code and the client IP supplied by the
    /// caller; only the email is logged.
    /// </summary>
    public async Task<SignIn> RegisterAsync(string baseUrl, string email, string password, string inviteCode, string clientIp,
        CancellationToken cancellationToken)
    {
        var result = await Send<SignIn>(HttpMethod.Post, baseUrl, "api/account/register", null,
            new { email, password, inviteCode, clientIp }, cancellationToken);
        log?.Invoke($"云端注册：{email}");
        return result;
    }

    /// <summary>The signed-in account and its active subaccounts.</summary>
    public async Task<(CloudAccountInfo Account, List<CloudSubaccountInfo> Subaccounts)> MeAsync(string baseUrl, string token,
        CancellationToken cancellationToken = default)
    {
        var me = await Send<Me>(HttpMethod.Get, baseUrl, "api/account/me", token, null, cancellationToken);
        return (me.Account, me.Subaccounts ?? []);
    }

    /// <summary>
    /// Calls CloudHttp directly instead of Send, so a reply without a body is not turned into an
    /// InvalidDataException.
    /// </summary>
    public Task ChangeMyPasswordAsync(string baseUrl, string token, string currentPassword, string newPassword,
        CancellationToken cancellationToken = default) =>
        CloudHttp.SendAsync<object>(http, HttpMethod.Post, baseUrl, "api/account/password", token,
            new { currentPassword, newPassword }, cancellationToken);

    public Task<CloudSubaccountInfo> CreateSubaccountAsync(string baseUrl, string token, string name, string email, string password,
        int quotaCent, CancellationToken cancellationToken = default) =>
        Send<CloudSubaccountInfo>(HttpMethod.Post, baseUrl, "api/account/subaccounts", token,
            new { name, email, password, quotaCent }, cancellationToken);

    public Task<CloudSubaccountInfo> RenameSubaccountAsync(string baseUrl, string token, int id, string name,
        CancellationToken cancellationToken = default) => Patch(baseUrl, token, id, new { name }, cancellationToken);

    /// <summary>Sets the spending cap in cents; 0 lifts it.</summary>
    public Task<CloudSubaccountInfo> SetSubaccountQuotaAsync(string baseUrl, string token, int id, int quotaCent,
        CancellationToken cancellationToken = default) => Patch(baseUrl, token, id, new { quotaCent }, cancellationToken);

    public Task<CloudSubaccountInfo> SetSubaccountEnabledAsync(string baseUrl, string token, int id, bool enabled,
        CancellationToken cancellationToken = default) => Patch(baseUrl, token, id, new { enabled }, cancellationToken);

    /// <summary>Lets the subaccount manage all of the main account's garments, or only those it created.</summary>
    public Task<CloudSubaccountInfo> SetSubaccountGarmentManageAllAsync(string baseUrl, string token, int id, bool garmentManageAll,
        CancellationToken cancellationToken = default) => Patch(baseUrl, token, id, new { garmentManageAll }, cancellationToken);

    /// <summary>Sets the sign-in email and, when <paramref name="password"/> is not empty, the password.</summary>
    public Task<CloudSubaccountInfo> UpdateSubaccountCredentialsAsync(string baseUrl, string token, int id, string email, string? password,
        CancellationToken cancellationToken = default) =>
        Patch(baseUrl, token, id, new { email, password = string.IsNullOrEmpty(password) ? null : password }, cancellationToken);

    /// <summary>Deletes a subaccount: it can no longer sign in; its billing records stay and it can be restored.</summary>
    public Task DeleteSubaccountAsync(string baseUrl, string token, int id, CancellationToken cancellationToken = default) =>
        CloudHttp.SendAsync<object>(http, HttpMethod.Delete, baseUrl, $"api/account/subaccounts/{id}", token, null, cancellationToken);

    /// <summary>
    /// Counterpart of DeleteSubaccountAsync: a POST with no body to the restore path, returning the
    /// restored record; ids of deleted subaccounts come from ListDeletedSubaccountsAsync.
    /// </summary>
    public Task<CloudSubaccountInfo> RestoreSubaccountAsync(string baseUrl, string token, int id,
        CancellationToken cancellationToken = default) =>
        Send<CloudSubaccountInfo>(HttpMethod.Post, baseUrl, $"api/account/subaccounts/{id}/restore", token, null, cancellationToken);

    /// <summary>
    /// A null reply yields an empty list instead of an error, unlike the calls that go through
    /// Send.
    /// </summary>
    public async Task<List<CloudSubaccountInfo>> ListDeletedSubaccountsAsync(string baseUrl, string token,
        CancellationToken cancellationToken = default) =>
        await CloudHttp.SendAsync<List<CloudSubaccountInfo>>(http, HttpMethod.Get, baseUrl, "api/account/subaccounts/deleted", token,
            null, cancellationToken) ?? [];

    /// <summary>
    /// All single-field subaccount edits share this PATCH on the subaccount's path; only the
    /// properties of the anonymous object are sent, so new { enabled } changes nothing but that
    /// flag.
    /// </summary>
    private Task<CloudSubaccountInfo> Patch(string baseUrl, string token, int id, object change, CancellationToken cancellationToken) =>
        Send<CloudSubaccountInfo>(HttpMethod.Patch, baseUrl, $"api/account/subaccounts/{id}", token, change, cancellationToken);

    /// <summary>
    /// Throws InvalidDataException with an account-info message whenever the decoded reply is null,
    /// so callers of Send never receive null.
    /// </summary>
    private async Task<T> Send<T>(HttpMethod method, string baseUrl, string path, string? token, object? body,
        CancellationToken cancellationToken) =>
        await CloudHttp.SendAsync<T>(http, method, baseUrl, path, token, body, cancellationToken)
        ?? throw new InvalidDataException("云端没有返回账号信息。");
}
