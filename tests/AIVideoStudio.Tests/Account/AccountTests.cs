using System.Net;
using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.Account;

public class AccountTests
{
    private static readonly HttpClient Http = new();

    /// <summary>Registers <paramref name="email"/> with the stand-in, as the login dialog's register form does.</summary>
    internal static Task<CloudAccountClient.SignIn> RegisterAsync(StandIn standIn, string email) =>
        new CloudAccountClient(Http).RegisterAsync(standIn.BaseUrl, email, "password1", "INVITE-1", "", CancellationToken.None);

    /// <summary>Registers <paramref name="email"/>, whose balance the test's own call then sets; returns its session token.</summary>
    internal static async Task<string> RegisterWithBalanceAsync(StandIn standIn, string email, int balanceCent)
    {
        // The account has to be registered before the test-only balance route is called with its
        // email. EnsureSuccessStatusCode turns a refused balance call into an exception, so a test
        // never goes on with an unset balance.
        var signIn = await RegisterAsync(standIn, email);
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email, balanceCent })).EnsureSuccessStatusCode();
        return signIn.Token;
    }

    [Fact]
    public async Task ARegisteredAccountSignsInAndAWrongPasswordIsRefused()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudAccountClient(Http);
        var registered = await RegisterAsync(standIn, "owner@example.com");

        // The id the login returns must match the one registration returned, which shows that the
        // login found the same account rather than creating a new one.
        var signIn = await client.LoginAsync(standIn.BaseUrl, "owner@example.com", "password1", CancellationToken.None);
        Assert.Equal(registered.Account.Id, signIn.Account.Id);
        var settings = new AppSettings();
        // ApplyMainAccount writes the token and email into the settings. The asserts that follow
        // read them back: the settings count as the main account, and the token's claims carry
        // kind "account" with the account id as subject.
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, signIn.Account.Email);
        Assert.True(CloudIdentity.IsUsingMainAccount(settings));
        Assert.Equal("owner@example.com", CloudIdentity.SignedInEmail(settings));
        Assert.Equal(("account", signIn.Account.Id.ToString()),
            (CloudTokenClaims.Read(settings.CloudAccountToken)!.Kind, CloudTokenClaims.Read(settings.CloudAccountToken)!.Subject));
        // A newly registered account starts with a balance of 0 cents.
        Assert.Equal(0, (await client.MeAsync(standIn.BaseUrl, settings.CloudAccountToken!)).Account.BalanceCent);

        // A wrong password is refused, and so is a second registration with an email that is
        // already in use.
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            client.LoginAsync(standIn.BaseUrl, "owner@example.com", "password2", CancellationToken.None));
        await Assert.ThrowsAsync<HttpRequestException>(() => RegisterAsync(standIn, "owner@example.com"));
    }

    [Fact]
    public async Task TheOwnerManagesSubaccountsAndASubaccountCannot()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudAccountClient(Http);
        var root = standIn.BaseUrl;
        var owner = (await RegisterAsync(standIn, "owner@example.com")).Token;

        // A new sub-account starts with its remaining amount equal to its quota: 500 and 500 here.
        // Raising the quota to 800 returns the updated quota.
        var staff = await client.CreateSubaccountAsync(root, owner, "店员", "staff@example.com", "password9", 500);
        Assert.Equal((500, 500), (staff.QuotaCent, staff.RemainingCent));
        Assert.Equal(800, (await client.SetSubaccountQuotaAsync(root, owner, staff.Id, 800)).QuotaCent);

        // A sub-account's login reports the Subaccount kind. Its Account field carries the owner's
        // email, and the sub-account's own name is in Subaccount.
        var signIn = await client.LoginAsync(root, "staff@example.com", "password9", CancellationToken.None);
        Assert.Equal(CloudPrincipalKind.Subaccount, signIn.Kind);
        Assert.Equal(("店员", "owner@example.com"), (signIn.Subaccount!.Name, signIn.Account.Email));
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() =>
            client.CreateSubaccountAsync(root, signIn.Token, "另一个", "other@example.com", "password9", 0));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);

        // Disabling the sub-account blocks its login. It is enabled again before the delete step,
        // so the login after the restore checks the restore alone.
        await client.SetSubaccountEnabledAsync(root, owner, staff.Id, false);
        await Assert.ThrowsAsync<HttpRequestException>(() => client.LoginAsync(root, "staff@example.com", "password9", CancellationToken.None));
        await client.SetSubaccountEnabledAsync(root, owner, staff.Id, true);

        // After deletion the sub-account drops out of the owner's list, appears exactly once in
        // the deleted list, and cannot log in.
        await client.DeleteSubaccountAsync(root, owner, staff.Id);
        Assert.Empty((await client.MeAsync(root, owner)).Subaccounts);
        Assert.Equal(staff.Id, Assert.Single(await client.ListDeletedSubaccountsAsync(root, owner)).Id);
        await Assert.ThrowsAsync<HttpRequestException>(() => client.LoginAsync(root, "staff@example.com", "password9", CancellationToken.None));

        // Restoring puts the same id back in the owner's list and lets it log in again as a
        // sub-account.
        await client.RestoreSubaccountAsync(root, owner, staff.Id);
        Assert.Equal(staff.Id, Assert.Single((await client.MeAsync(root, owner)).Subaccounts).Id);
        Assert.NotNull((await client.LoginAsync(root, "staff@example.com", "password9", CancellationToken.None)).Subaccount);
    }
}

[Collection("DataFolder")]
public class QianchuanAccessTests
{
    [Fact]
    public async Task ASubaccountGetsQianchuanOnlyOnceItsOwnerGrantsIt()
    {
        await using var standIn = await StandIn.StartAsync();
        var client = new CloudAccountClient(Services.HttpClient);
        var owner = (await AccountTests.RegisterAsync(standIn, "owner@example.com")).Token;
        var staff = await client.CreateSubaccountAsync(standIn.BaseUrl, owner, "店员", "staff@example.com", "password9", 0);
        var signIn = await client.LoginAsync(standIn.BaseUrl, "staff@example.com", "password9", CancellationToken.None);
        var before = Services.CloneCurrentSettings();
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = standIn.BaseUrl;
        // The sub-account's own login token is passed in both token positions.
        CloudIdentity.ApplySubaccount(settings, signIn.Token, "owner@example.com", staff.Id, staff.Name, signIn.Token, staff.Email);
        Services.SaveSettings(settings);
        try
        {
            // Before the grant, the refresh reports no access. After the owner's token grants
            // Qianchuan to this sub-account, the refresh returns true and Allowed stays set.
            Assert.False(await QianchuanAccess.RefreshAsync());
            await new CloudEntitlementsClient(Services.HttpClient, standIn.BaseUrl, owner).SetSubaccountQianchuanAsync(staff.Id, true);
            Assert.True(await QianchuanAccess.RefreshAsync());
            Assert.True(QianchuanAccess.Allowed);
        }
        finally
        {
            // The saved settings are shared app state, so they are put back even when an assert
            // above throws.
            Services.SaveSettings(before);
        }
    }
}
