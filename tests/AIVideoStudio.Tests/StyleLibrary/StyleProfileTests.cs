/*
 * Saves a style profile holding one accessory policy to the cloud, reads the style back, and
 * parses its ProfileJson through StyleGenerationPolicy.FromProfile to check the policy round-trips
 * with its weight.
 */
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.StyleLibrary;

public class StyleProfileTests
{
    [Fact]
    public async Task AnAccessoryPolicySavedInTheProfileIsReadBackWithItsWeight()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var token = (await Account.AccountTests.RegisterAsync(standIn, "profile@example.com")).Token;
        var client = new CloudStyleLibraryClient(new HttpClient(), standIn.BaseUrl, token,
            Path.Combine(AppPaths.TempDir, "style-profile-tests", Guid.NewGuid().ToString("N")));
        var style = await client.CreateAsync("都市风衣", "", default);
        // The profile is sent as a JSON string using the snake_case keys that FromProfile reads
        // back.
        var profile = JsonSerializer.Serialize(new { accessory_policies = new[] { new { item_id = "coat", name = "深卡其长风衣", category = "外套风衣", importance_weight = 0.7 } } });

        await client.SaveProfileAsync(style.StyleId, profile, default);

        var policy = StyleGenerationPolicy.FromProfile(JsonDocument.Parse((await client.GetAsync(style.StyleId, default)).ProfileJson).RootElement);
        // AccessoryPolicy is compared by value, so id, name, category and the 0.7 weight must all
        // survive the round trip.
        Assert.Equal(new StyleGenerationPolicy.AccessoryPolicy("coat", "深卡其长风衣", "外套风衣", 0.7), Assert.Single(policy.AccessoryPolicies));
    }
}
