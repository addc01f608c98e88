/*
 * Checks that authoring an English cover brief is billed only when it succeeds, and only once. The
 * account is funded with 100 cents, and a billing client reads a local AppSettings, leaving the
 * global settings untouched. A failure is injected into the StandIn vision endpoint for one
 * request, so the first attempt throws and the balance stays at 100. The second attempt succeeds
 * and lowers the balance. The third attempt, with the same cache key, returns the same JSON at no
 * extra cost.
 */
using System.Net.Http.Json;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Account;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Shoot;

public sealed class ShootAuthorTests : IDisposable
{
    private static readonly HttpClient Http = new();
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-author-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task AnInterruptedBriefIsVoidedAndTheBriefIsPaidForOnce()
    {
        await using var standIn = await StandIn.StartAsync();
        var signIn = await AccountTests.RegisterAsync(standIn, "author@example.com");
        // These settings are never saved, so the billing client's lambda and the balance check
        // read only this object.
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, "author@example.com");
        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "author@example.com", balanceCent = 100 }))
            .EnsureSuccessStatusCode();
        var billing = new CloudBillingClient(Http, () => settings, null);
        async Task<int> BalanceAsync() =>
            (await new CloudAccountClient(Http).MeAsync(standIn.BaseUrl, settings.CloudAccountToken!)).Account.BalanceCent;
        var reference = Pictures.Png(_folder, "style.png", SKColors.Beige);
        // The key is computed once and reused for all three calls, so the third call finds the
        // brief written under the "author" folder.
        var key = ShootEnglishAuthor.CacheKey(CreativeDirectionKind.Style, "City Walk", "{}", "COVER", "", [], [reference], 1, false);
        Task<ShootEnglishContent> AuthorAsync() => ShootEnglishAuthor.AuthorCoverAsync(Http, billing,
            Path.Combine(_folder, "author"), key, "City Walk", "{}", reference, _ => { }, CancellationToken.None);

        await Http.PostAsJsonAsync(standIn.BaseUrl + "api/vision/v1/stand-in/failures", new { status = 400, message = "refused", times = 1 });
        await Assert.ThrowsAnyAsync<Exception>(AuthorAsync);
        // The failed attempt leaves the balance at exactly 100, so nothing is charged for it.
        Assert.Equal(100, await BalanceAsync());

        var brief = await AuthorAsync();
        var paid = await BalanceAsync();
        // Only a drop in the balance is asserted, not an exact price.
        Assert.True(paid < 100);
        Assert.Equal("City Walk", brief.DirectionName);
        // The same inputs read the written brief back instead of paying for another.
        Assert.Equal(brief.Json, (await AuthorAsync()).Json);
        Assert.Equal(paid, await BalanceAsync());
    }
}
