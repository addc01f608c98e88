/*
 * Tests the Qianchuan promotion client and the access checks against a StandIn server, through the
 * app-wide settings shared by the "DataFolder" collection. SeedAsync fills one shop's pool with
 * numbered products through a test endpoint. The first test seeds two shops and lists them. It
 * then reads the larger shop page by page with progress, reads all shops at once, and expects a
 * refusal for another user's id. The second test signs in without grants and sees both the
 * Qianchuan entitlement and the admin role denied. It then grants both through a test endpoint and
 * logs in again, after which both checks pass and the account access list holds the test's own
 * account.
 */
using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.Qianchuan;

[Collection("DataFolder")]
public sealed class QianchuanPromotionClientTests
{
    /// <summary>
    /// Ids are derived from the shop, the account and the index. For shop "s1", account "a1" and i
    /// = 7, this gives id "s1-7", productId "a10007" and styleNo "s1007".
    /// </summary>
    private static async Task SeedAsync(StandIn standIn, string userId, string shopId, string accountId, int count) =>
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/qianchuan/pool", new
        {
            userId,
            shop = new { id = shopId, name = "店铺" + shopId, accountId },
            products = Enumerable.Range(1, count).Select(i => new
            {
                id = $"{shopId}-{i}", productId = $"{accountId}{i:0000}", name = $"商品 {i}", styleNo = $"{shopId}{i:000}",
                title = $"标题 {i}", coverUrl = $"https://img.example/{shopId}/{i}.jpg",
            }),
        })).EnsureSuccessStatusCode();

    [Fact]
    public async Task ThePoolIsListedByShopAndReadPageByPageForTheSignedInMainAccountOnly()
    {
        await using var standIn = await StandIn.StartAsync();
        var owner = await Account.AccountTests.RegisterAsync(standIn, "owner@example.com");
        var userId = owner.Account.Id.ToString();
        // 230 products take three pages: two full pages and a last partial one, as the progress
        // assertion below shows.
        await SeedAsync(standIn, userId, "s1", "a1", 230);
        await SeedAsync(standIn, userId, "s2", "a2", 3);
        var before = Services.CloneCurrentSettings();
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = standIn.BaseUrl;
        CloudIdentity.ApplyMainAccount(settings, owner.Token, "owner@example.com");
        Services.SaveSettings(settings);
        try
        {
            var client = new QianchuanPromotionClient(Services.HttpClient);
            var shops = await client.GetShopsAsync(userId);
            Assert.Equal([("s1", "店铺s1", 230), ("s2", "店铺s2", 3)], shops.Select(s => (s.Id, s.DisplayName, s.SelectedProductCount)));

            var progress = new List<(int, int)>();
            var collection = await client.GetAllProductsAsync(userId, "s1", (loaded, total) => progress.Add((loaded, total)));
            // Progress is cumulative, reported once per page with the loaded count against the
            // total: 100, 200, then 230.
            Assert.Equal([(100, 230), (200, 230), (230, 230)], progress);
            Assert.Equal((230, false), (collection.Total, collection.Truncated));
            // The first and last ids show the product order is kept across page boundaries.
            Assert.Equal(["s1-1", "s1-230"], new[] { collection.Products[0].Id, collection.Products[^1].Id });
            Assert.Equal(("s1", "店铺s1"), (collection.Products[0].Shop!.Id, collection.Products[0].Shop!.Name));
            // With no shop given, products from both shops are returned: 230 + 3 = 233.
            Assert.Equal(233, (await client.GetAllProductsAsync(userId)).Products.Count);

            // "999" is not the signed-in account's id, so the client throws and the message
            // mentions the own-main-account rule.
            var refused = await Assert.ThrowsAsync<QianchuanApiException>(() => client.GetShopsAsync("999"));
            Assert.Contains("自己主账号", refused.Message);
        }
        finally
        {
            Services.SaveSettings(before);
        }
    }

    /// <summary>The Qianchuan page opens on the entitlement and the account access list on the admin role, both granted by the test's own call.</summary>
    [Fact]
    public async Task TheEntitlementAndTheAdminRoleOpenThePageAndTheAccountAccessList()
    {
        await using var standIn = await StandIn.StartAsync();
        await ViewModels.MainViewModelTests.SignInAsync(standIn, "boss@example.com");
        // Right after sign-in, with no grants yet, both the entitlement check and the admin check
        // are false.
        Assert.False(await QianchuanAccess.RefreshAsync(force: true));
        Assert.False(CloudAdmin.IsSignedInAsAdmin(Services.Settings));

        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/grants", new { email = "boss@example.com", role = "admin", qianchuan = true }))
            .EnsureSuccessStatusCode();
        // A fresh login's token replaces the one from SignInAsync in the saved settings before the
        // checks are repeated.
        var admin = await new CloudAccountClient(Services.HttpClient).LoginAsync(standIn.BaseUrl, "boss@example.com", "password1", CancellationToken.None);
        var settings = Services.CloneCurrentSettings();
        CloudIdentity.ApplyMainAccount(settings, admin.Token, "boss@example.com");
        Services.SaveSettings(settings);

        Assert.True(await QianchuanAccess.RefreshAsync(force: true));
        Assert.True(CloudAdmin.IsSignedInAsAdmin(Services.Settings));
        // Assert.Single requires exactly one account access entry, the test's own, in the "active"
        // state.
        var access = Assert.Single(await new CloudEntitlementsClient(Services.HttpClient, standIn.BaseUrl, admin.Token).QianchuanAccountsAsync());
        Assert.Equal(("boss@example.com", "active"), (access.OwnerEmail, access.Status));
    }
}
