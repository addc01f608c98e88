/*
 * Covers single-video batches. One test is pure planning: scanned outfit folders are paired with
 * reference videos and turned into job records from a serialized template. VideoBatchIdentity then
 * decides which appearance image each item gets and whether the person choice has changed. The
 * other test runs one batch item through the main view model's composer against the local
 * CloudStandIn service. It checks that a balance equal to the quote pays for the item.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.ViewModels;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Video;

/// <summary>
/// This test signs in and uses the app's shared Services, so it joins the DataFolder collection,
/// which xUnit does not run in parallel with itself.
/// </summary>
[Collection("DataFolder")]
public sealed class VideoBatchTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-video-batch-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// A batch folder's outfits are each paired with every reference video and made into jobs from
    /// the batch template; the settled person is kept per unit, and a changed choice stops the batch.
    /// </summary>
    [Fact]
    public void FolderIsPlannedIntoOneVideoJobPerOutfitAndVideo()
    {
        // Two outfit units: one folder with two images and one with a single image.
        foreach (var file in new[] { "米白针织套装/1.jpg", "米白针织套装/2.jpg", "黑色阔腿裤/1.png" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_folder, file))!);
            File.WriteAllBytes(Path.Combine(_folder, file), [1]);
        }
        var units = PhotoBatchDirectory.Scan(_folder);
        // Every unit is paired with every video in order: 2 units × 2 videos gives 4 items. An
        // empty video list gives one item per unit with a null video path.
        var plan = SingleVideoBatchPlanner.Create(units, ["a.mp4", "b.mp4"]);
        Assert.Equal(["米白针织套装 a", "米白针织套装 b", "黑色阔腿裤 a", "黑色阔腿裤 b"],
            plan.Select(item => item.Unit.Name + " " + Path.GetFileNameWithoutExtension(item.VideoPath)));
        Assert.All(SingleVideoBatchPlanner.Create(units, []), item => Assert.Null(item.VideoPath));

        var template = JsonSerializer.Serialize(new JobRecord { Id = "template", TaskKind = JobTaskKind.VideoGeneration, Model = "video-gen-std", Status = JobStatus.Completed });
        var choice = "模特 A";
        // The choice lambda is read later, so changing the local variable simulates the user
        // picking another model.
        var identity = new VideoBatchIdentity(new Dictionary<int, string> { [1] = "model-a.jpg" }, keepVideoPerson: false, () => choice);
        var records = plan.Select((item, index) => SingleVideoBatchPlanner.CreateRecord(template, item, index, plan.Count, identity.AppearanceFor(item))).ToList();
        Assert.Equal(4, records.Select(record => record.Id).Distinct().Count());
        Assert.All(records, record => Assert.Equal((JobTaskKind.VideoGeneration, "video-gen-std", JobStatus.Pending), (record.TaskKind, record.Model, record.Status)));
        // The title is the unit name, the video name and the position of n. The first image is the
        // main image and the unit's other image goes into ExtraImagePaths. Item 0 gets no
        // appearance image, while item 3 gets model-a.jpg.
        Assert.Equal(("米白针织套装 · a (1/4)", "1.jpg", 1, null), (records[0].Title, Path.GetFileName(records[0].ImagePath), records[0].ExtraImagePaths.Count, records[0].AppearanceImagePath));
        Assert.Equal(("b.mp4", "model-a.jpg", 3), (records[3].VideoPath, records[3].AppearanceImagePath, records[3].BatchIndex));

        // No throw while the choice still reads as it did at construction; once it changes the
        // batch is stopped with OperationCanceledException.
        identity.ThrowIfChanged();
        choice = "模特 B";
        Assert.Throws<OperationCanceledException>(identity.ThrowIfChanged);
        var keep = new VideoBatchIdentity(new Dictionary<int, string> { [0] = "model-a.jpg" }, keepVideoPerson: true, () => choice);
        // When the video's person is kept, an item with a video gets no appearance image. An item
        // without a video still gets model-a.jpg.
        Assert.True(keep.KeepsVideoPerson(plan[0]));
        Assert.Null(keep.AppearanceFor(plan[0]));
        Assert.Equal("model-a.jpg", keep.AppearanceFor(SingleVideoBatchPlanner.Create(units, [])[0]));
    }

    /// <summary>
    /// A batch video is quoted at the length it is made and charged at, its prepared copy's (4.0 s made 4.2 s,
    /// charged as 5 s), so a balance of the confirmed quote pays for it.
    /// </summary>
    [Fact]
    public async Task ABalanceOfTheQuotePaysForTheBatchVideo()
    {
        await using var standIn = await StandIn.StartAsync();
        await MainViewModelTests.SignInAsync(standIn, "batch@example.com");
        var composer = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false).Composer;
        Pictures.Png(Directory.CreateDirectory(Path.Combine(_folder, "米白针织套装")).FullName, "1.png", SKColors.Beige);
        composer.SetVideoBatch(PhotoBatchDirectory.Scan(_folder));
        composer.SetVideoBatchReference(null, await TestMedia.VideoAsync(_folder, 4));
        composer.SelectVideoBatch(true);
        var plan = composer.CaptureVideoBatchPlan();

        // The balance is set to exactly the quoted total, so a charge above the quote would leave
        // the record failed.
        var quote = await composer.QuoteVideoBatchAsync(plan, CancellationToken.None);
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "batch@example.com", balanceCent = quote.TotalCent }))
            .EnsureSuccessStatusCode();
        var record = SingleVideoBatchPlanner.CreateRecord(JsonSerializer.Serialize(composer.CaptureVideoBatchTemplate(1)), plan[0], 0, 1, null);
        // The record's status changes after this call returns, so the loop below polls it every 50
        // ms for up to 60 seconds.
        await composer.PrepareVideoBatchRecordAsync(record, composer.VideoBatchItems[0], plan[0].VideoPath, CancellationToken.None, () => { });
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (record.Status < JobStatus.Completed && DateTime.UtcNow < deadline) await Task.Delay(50);

        // Completed with no error message means the quoted amount was enough.
        Assert.Equal((JobStatus.Completed, null), (record.Status, record.ErrorMessage));
    }
}
