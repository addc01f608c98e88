/*
 * Checks that CloudIdentity and CloudAdmin take the signed-in identity and its roles from the
 * token in use, first for a main account and then after switching to a subaccount. Tokens are
 * built locally with fixed outer parts, so only their claims matter here.
 */
using System.Text;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Infrastructure;

public class CloudIdentityTests
{
    /// <summary>
    /// Builds a three-part token whose middle part is the claims JSON in base64url: padding is
    /// trimmed and + and / are replaced.
    /// </summary>
    private static string Token(string kind, string subject, params string[] roles) =>
        "h." + Convert.ToBase64String(Encoding.UTF8.GetBytes(
            System.Text.Json.JsonSerializer.Serialize(new { sub = subject, kind, roles }))).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".s";

    [Fact]
    public void RolesComeFromTheTokenOfTheIdentityInUse()
    {
        var settings = new AppSettings();
        CloudIdentity.ApplyMainAccount(settings, Token("account", "7", "owner"), "boss@example.com");
        Assert.True(CloudIdentity.IsUsingMainAccount(settings));
        Assert.True(CloudIdentity.IsSignedIn(settings));
        Assert.True(CloudAdmin.IsSignedInAsAdmin(settings));
        Assert.True(CloudAdmin.CanUsePrintCenter(settings));
        Assert.Equal("7", CloudTokenClaims.Read(settings.CloudAccountToken)!.Subject);

        // After the switch to a subaccount token with no roles, the admin check fails while the
        // parent account email stays readable.
        CloudIdentity.ApplySubaccount(settings, settings.CloudAccountToken!, "boss@example.com", 3, "店员",
            Token("subaccount", "3"), "staff@example.com");
        Assert.False(CloudIdentity.IsUsingMainAccount(settings));
        Assert.False(CloudAdmin.IsSignedInAsAdmin(settings));
        Assert.Equal("staff@example.com", CloudIdentity.SignedInEmail(settings));
        Assert.Equal("boss@example.com", CloudIdentity.ParentAccountEmail(settings));
        // Text with no dot-separated claims part reads as null rather than throwing.
        Assert.Null(CloudTokenClaims.Read("not-a-token"));
    }
}
