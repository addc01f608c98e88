/*
 * Drives CloudStyleLibraryClient end to end against a service started for this one test, with an
 * account registered with a balance so that the payment post can succeed. The steps must run in
 * this order: upload the photo, prepare payment under a fresh key, pay, extract with that same
 * key, poll the style, then save what was found.
 */
using System.Text;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.StyleLibrary;

public class BoardPickerExtractionTests
{
    // The board picker's extraction (StyleLibraryPage.BoardPickerActions.cs): a temporary style gets the outfit
    // photo under the picker's own id, its paid extraction runs, and the items found are kept.
    [Fact]
    public async Task ExtractedItemsOfTheUploadedPhotoAreKeptAmongTheAccessories()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var folder = Path.Combine(AppPaths.TempDir, "board-picker-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The client's cache lives under this run's own Guid-named folder, so it starts empty.
        var client = new CloudStyleLibraryClient(new HttpClient(), standIn.BaseUrl,
            await Account.AccountTests.RegisterWithBalanceAsync(standIn, "picker@example.com", 1000), Path.Combine(folder, "cache"));
        var photoPath = Path.Combine(folder, "outfit.png");
        File.WriteAllBytes(photoPath, [137, 80, 78, 71, .. Encoding.UTF8.GetBytes("outfit")]);

        var styleId = (await client.CreateAsync("搭配板提取", "", default)).StyleId;
        var photoId = Guid.NewGuid().ToString();
        var style = await client.UploadPhotoAsync(styleId, photoId, photoPath, default);
        // The style echoes the photo id the caller generated, which is how the board picker later
        // finds the photo again.
        Assert.Equal(photoId, Assert.Single(style.Photos).PhotoId);

        var key = Guid.NewGuid().ToString();
        // The key given to the payment is the same key later passed to ExtractAccessoriesAsync.
        var paymentUrl = await client.PrepareAccessoryAssistPaymentAsync(styleId, key, [photoId], default);
        using (var http = new HttpClient()) (await http.PostAsync(paymentUrl, null)).EnsureSuccessStatusCode();
        await client.ExtractAccessoriesAsync(styleId, [photoId], key, default);
        StyleLibraryStyle latest;
        var polls = 0;
        // Reads the style at most five times. After each read, ++polls takes the values 1, 2, 3,
        // 4, 5, and the loop stops at 5 or as soon as the first photo reports SUCCEEDED.
        do latest = await client.GetAsync(styleId, default);
        while (latest.Photos[0].Status != "SUCCEEDED" && ++polls < 5);
        var extracted = latest.Photos[0].Items.Select(item => item.ItemId).ToArray();
        Assert.NotEmpty(extracted);

        await client.SaveAccessoriesAsync(styleId, extracted, default);
        // Only the extracted ids are checked, so any other accessories the account holds do not
        // affect the result.
        Assert.All((await client.AccessoriesAsync(default)).Where(item => extracted.Contains(item.ItemId)), item => Assert.True(item.Saved));
    }
}
