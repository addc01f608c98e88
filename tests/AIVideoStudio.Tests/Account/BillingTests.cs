using System.Net;
using System.Net.Http.Json;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.Account;

public class BillingTests
{
    private static readonly HttpClient Http = new();

    private static async Task<AppSettings> SignedInAsync(StandIn standIn, string email)
    {
        var signIn = await AccountTests.RegisterAsync(standIn, email);
        var settings = new AppSettings { CloudBaseUrl = standIn.BaseUrl };
        CloudIdentity.ApplyMainAccount(settings, signIn.Token, email);
        return settings;
    }

    private static async Task<int> BalanceAsync(StandIn standIn, AppSettings settings) =>
        (await new CloudAccountClient(Http).MeAsync(standIn.BaseUrl, settings.CloudAccountToken!)).Account.BalanceCent;

    [Fact]
    public async Task APaidGenerationIsHeldThenSettledOrVoidedAgainstTheBalance()
    {
        await using var standIn = await StandIn.StartAsync();
        var settings = await SignedInAsync(standIn, "owner@example.com");
        var billing = new CloudBillingClient(Http, () => settings, null);
        var price = await billing.GetUnitPriceAsync("aiimage-shot", "image-2.5-sunburst", CancellationToken.None, "4K");
        BillingAuthorizeRequest Request(string job) => new("aiimage-shot", "image-2.5-sunburst", 2, job, BillingMode.Usage, "4K");

        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => billing.AuthorizeAsync(Request("job-1"), CancellationToken.None));
        Assert.Equal(HttpStatusCode.PaymentRequired, refused.StatusCode);

        (await Http.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "owner@example.com", balanceCent = 100 }))
            .EnsureSuccessStatusCode();
        var held = await billing.AuthorizeAsync(Request("job-1"), CancellationToken.None);
        Assert.Equal(price.CostFor(2), held.AmountCent);
        Assert.Equal(held.UsageId, (await billing.AuthorizeAsync(Request("job-1"), CancellationToken.None)).UsageId);
        await billing.AttachTaskAsync(held.UsageId, "aiimage-shot", "4K", "task-9", CancellationToken.None);
        Assert.Equal("task-9", Assert.Single(await billing.ListImageTasksAsync("job-1", CancellationToken.None)).TaskId);
        await billing.SettleAsync(held.UsageId, 1, CancellationToken.None);
        Assert.Equal(100 - price.CostFor(1), await BalanceAsync(standIn, settings));

        var voided = await billing.AuthorizeAsync(Request("job-2"), CancellationToken.None);
        await billing.VoidAsync(voided.UsageId, CancellationToken.None);
        Assert.Equal(100 - price.CostFor(1), await BalanceAsync(standIn, settings));
        await Assert.ThrowsAsync<HttpRequestException>(() => billing.SettleAsync(voided.UsageId, 1, CancellationToken.None));
        Assert.Equal((false, 0), await KnownAsync(billing, 999));
    }

    private static async Task<(bool, int)> KnownAsync(CloudBillingClient billing, long usageId)
    {
        var (known, tasks) = await billing.TryListRelayTasksByUsageAsync(usageId, CancellationToken.None);
        return (known, tasks.Count);
    }

    [Fact]
    public async Task ATopUpStaysUnpaidUntilItIsPaid()
    {
        await using var standIn = await StandIn.StartAsync();
        var settings = await SignedInAsync(standIn, "owner@example.com");
        var pay = new PaymentService(Http, () => settings);

        var creation = await pay.CreateAsync(1000, CancellationToken.None);
        Assert.False((await pay.StatusAsync(creation.Order.OrderId, CancellationToken.None)).Order.IsPaid);
        Assert.False((await pay.SyncAsync(creation.Order.OrderId, CancellationToken.None))!.Order.IsPaid);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await pay.QrPngAsync(creation.Order.OrderId, CancellationToken.None))[..4]);
        Assert.Equal(0, await BalanceAsync(standIn, settings));

        (await Http.PostAsync(standIn.BaseUrl + $"api/test/pay/orders/{creation.Order.OrderId}/paid", null)).EnsureSuccessStatusCode();
        var paid = await pay.StatusAsync(creation.Order.OrderId, CancellationToken.None);
        Assert.True(paid.Order.IsPaid);
        Assert.Equal("¥10.00", paid.BalanceDisplay);
        Assert.Equal(1000, await BalanceAsync(standIn, settings));
    }

    [Fact]
    public void OwnerKeysMatchTheSameIdentityOnly()
    {
        Assert.True(CloudOwnerKey.Same("HTTP://Cloud.example/|account:7", "http://cloud.example|account:7"));
        Assert.False(CloudOwnerKey.Same("http://cloud.example|account:7", "http://cloud.example|subaccount:7"));
        Assert.False(CloudOwnerKey.Same("", ""));
        Assert.True(CloudOwnerKey.MatchesOrLegacy(null, "http://cloud.example|account:7"));
        Assert.False(CloudOwnerKey.MatchesOrLegacy("http://cloud.example|account:8", "http://cloud.example|account:7"));
    }
}
