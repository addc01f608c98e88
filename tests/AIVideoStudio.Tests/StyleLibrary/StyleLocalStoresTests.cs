/*
 * Covers two local per-style stores. The first remembers background choices in a JSON file under
 * the app root. The second holds a makeup board that syncs with a style in the cloud. The makeup
 * test uploads a generated face image to create a style, then saves a board for it and syncs it
 * up. Removing the board locally and syncing again brings it back. Deleting it in the cloud first
 * means no sync brings it back.
 */
using System.Text.Json;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using SkiaSharp;

namespace AIVideoStudio.Tests.StyleLibrary;

public class StyleLocalStoresTests
{
    [Fact]
    public void ABackgroundChoiceIsRememberedPerStyleAndAnEmptyOneForgotten()
    {
        // A fresh id keeps this entry apart from others in the shared selection file.
        var styleId = Guid.NewGuid().ToString();

        // The input has a blank id and a repeated b2; the expected result keeps first occurrences
        // in order and drops the blank.
        StyleBackgroundMemory.Remember(styleId, ["b2", " ", "b1", "b2"]);

        Assert.Equal(["b2", "b1"], StyleBackgroundMemory.Recall(styleId));
        // Reading the file directly shows the choice is persisted, not just held in memory.
        var saved = JsonSerializer.Deserialize<Dictionary<string, string[]>>(
            File.ReadAllText(Path.Combine(AppPaths.RootDirectory, "style-background-selection.json")))!;
        Assert.Equal(["b2", "b1"], saved[styleId]);
        // An empty selection removes the style's entry instead of storing an empty list.
        StyleBackgroundMemory.Remember(styleId, []);
        Assert.Empty(StyleBackgroundMemory.Recall(styleId));
    }

    [Fact]
    public async Task AMakeupBoardIsSavedUploadedToTheStyleSyncedBackAfterRemovalAndGoneOnceDeleted()
    {
        await using var standIn = await CloudStandIn.StandIn.StartAsync();
        var token = (await Account.AccountTests.RegisterAsync(standIn, "owner@example.com")).Token;
        var client = new CloudStyleLibraryClient(new HttpClient(), standIn.BaseUrl, token, Path.Combine(AppPaths.TempDir, "makeup-tests"));
        var face = Face();
        // The image is inspected once, and its hash and size serve both the upload initialization
        // and the upload itself.
        var file = NativeFile.InspectFile(face, 20L * 1024 * 1024);
        var init = await client.CreateUploadInitializationAsync(Guid.NewGuid().ToString(), file.Hash, file.SizeBytes, file.Hash, default);
        await client.UploadPreparedSessionAsync(init.Session!, face, face, file.SizeBytes, file.Hash, default);
        // Finalizing the upload yields a style whose first photo is the uploaded face.
        var style = (await client.FinalizeStyleUploadAsync(init.Session!, default))!.Style;
        var photo = style.Photos[0];

        var saved = StyleMakeupStore.Save(style.StyleId, photo.PhotoId, face, "soft coral lips");
        Assert.Equal(saved, StyleMakeupStore.Get(style.StyleId));
        await StyleMakeupStore.SyncAsync(client, style, null, default);
        StyleMakeupStore.Remove(style.StyleId);
        Assert.Null(StyleMakeupStore.Get(style.StyleId));
        // Remove deletes the saved board file as well as the store entry.
        Assert.False(File.Exists(saved.Path));

        // The style is fetched again so the sync sees what the cloud now holds, and the board
        // comes back from it.
        var synced = await StyleMakeupStore.SyncAsync(client, await client.GetAsync(style.StyleId, default), null, default);
        Assert.Equal(("soft coral lips", photo.PhotoId), (synced!.Description, synced.PhotoId));
        // The hashes are compared ignoring case because the two sides may format the hex digest
        // differently.
        Assert.Equal(saved.Sha256, synced.Sha256, ignoreCase: true);
        Assert.Equal(synced, StyleMakeupStore.Get(style.StyleId));

        // The fixed-makeup dialog's delete takes it off the style in the cloud too, so no sync brings it back.
        await client.DeleteGroomingAsync(style.StyleId, default);
        // Deleting in the cloud alone would leave the local board, so both are cleared before the
        // final sync.
        StyleMakeupStore.Remove(style.StyleId);
        Assert.Null(await StyleMakeupStore.SyncAsync(client, await client.GetAsync(style.StyleId, default), null, default));
    }

    /// <summary>
    /// Writes a 64 by 80 solid-colour PNG to a unique path under the temp folder and returns that
    /// path.
    /// </summary>
    private static string Face()
    {
        using var bitmap = new SKBitmap(64, 80);
        bitmap.Erase(new SKColor(230, 180, 160));
        var path = Path.Combine(AppPaths.TempDir, "makeup-tests", Guid.NewGuid().ToString("N") + ".png");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
