using System.Text.Json;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Video;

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
        foreach (var file in new[] { "米白针织套装/1.jpg", "米白针织套装/2.jpg", "黑色阔腿裤/1.png" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_folder, file))!);
            File.WriteAllBytes(Path.Combine(_folder, file), [1]);
        }
        var units = PhotoBatchDirectory.Scan(_folder);
        var plan = SingleVideoBatchPlanner.Create(units, ["a.mp4", "b.mp4"]);
        Assert.Equal(["米白针织套装 a", "米白针织套装 b", "黑色阔腿裤 a", "黑色阔腿裤 b"],
            plan.Select(item => item.Unit.Name + " " + Path.GetFileNameWithoutExtension(item.VideoPath)));
        Assert.All(SingleVideoBatchPlanner.Create(units, []), item => Assert.Null(item.VideoPath));

        var template = JsonSerializer.Serialize(new JobRecord { Id = "template", TaskKind = JobTaskKind.VideoGeneration, Model = "video-gen-std", Status = JobStatus.Completed });
        var choice = "模特 A";
        var identity = new VideoBatchIdentity(new Dictionary<int, string> { [1] = "model-a.jpg" }, keepVideoPerson: false, () => choice);
        var records = plan.Select((item, index) => SingleVideoBatchPlanner.CreateRecord(template, item, index, plan.Count, identity.AppearanceFor(item))).ToList();
        Assert.Equal(4, records.Select(record => record.Id).Distinct().Count());
        Assert.All(records, record => Assert.Equal((JobTaskKind.VideoGeneration, "video-gen-std", JobStatus.Pending), (record.TaskKind, record.Model, record.Status)));
        Assert.Equal(("米白针织套装 · a (1/4)", "1.jpg", 1, null), (records[0].Title, Path.GetFileName(records[0].ImagePath), records[0].ExtraImagePaths.Count, records[0].AppearanceImagePath));
        Assert.Equal(("b.mp4", "model-a.jpg", 3), (records[3].VideoPath, records[3].AppearanceImagePath, records[3].BatchIndex));

        identity.ThrowIfChanged();
        choice = "模特 B";
        Assert.Throws<OperationCanceledException>(identity.ThrowIfChanged);
        var keep = new VideoBatchIdentity(new Dictionary<int, string> { [0] = "model-a.jpg" }, keepVideoPerson: true, () => choice);
        Assert.True(keep.KeepsVideoPerson(plan[0]));
        Assert.Null(keep.AppearanceFor(plan[0]));
        Assert.Equal("model-a.jpg", keep.AppearanceFor(SingleVideoBatchPlanner.Create(units, [])[0]));
    }
}
