/*
 * Tests the batch photo flow in two parts. The first is scanning a folder into units: one per
 * subfolder that holds images, or, with flat set, one per image at the root. The second is the
 * preparation loop. The loop runs with the composer's progress callbacks and the page's private
 * failure report, fetched by reflection, as the page wires them. It must keep going past a unit
 * that throws, including one that throws a cancellation. Each unit's Detail then shows a photo
 * count or the failure message, and each job card's status shows how it ended.
 */
using System.Reflection;
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Tests.Batch;

public class PhotoBatchTests
{
    [Fact]
    public void ABatchFolderGivesOneUnitPerSubfolderOrPerImage()
    {
        var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aivideo-batch-tests", Guid.NewGuid().ToString("N"))).FullName;
        // Two subfolders hold images and also a text file. The 空 subfolder holds only a text file,
        // and flat.png sits at the root.
        foreach (var file in new[] { "黑色阔腿裤/2.png", "黑色阔腿裤/1.JPG", "黑色阔腿裤/notes.txt", "米白针织套装/front.webp", "空/readme.txt", "flat.png" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file))!);
            File.WriteAllBytes(Path.Combine(root, file), [1]);
        }

        // Only subfolders that contain images become units, so 空 and the root image are left out.
        // Within a unit only the images are kept, ordered by name; 1.JPG counts even with its
        // upper-case extension.
        var units = PhotoBatchDirectory.Scan(root);
        Assert.Equal(["米白针织套装", "黑色阔腿裤"], units.Select(unit => unit.Name).Order(StringComparer.Ordinal));
        Assert.Equal(["1.JPG", "2.png"], units.Single(unit => unit.Name == "黑色阔腿裤").Paths.Select(Path.GetFileName));

        // In flat mode each root image becomes a unit named after its file without the extension.
        // flat.png is the only one.
        var flat = PhotoBatchDirectory.Scan(root, flat: true);
        Assert.Equal("flat", flat.Single().Name);
    }

    [Fact]
    public async Task AFailedUnitIsCountedAndTheOthersStillQueue()
    {
        // The composer's batch loop with the callbacks ShootPhotoAsync gives it: the workspace's progress and the page's failure report.
        var composer = new ComposerViewModel(_ => { });
        var units = new[] { "白衬衫", "黑长裙", "米白针织", "驼色大衣" }.Select(name => new PhotoBatchSelection(new PhotoBatchUnit(name, ["front.png"]))).ToArray();
        var cards = units.Select(_ => new JobRecord { Status = JobStatus.Preparing }).ToArray();
        // ReportPhotoBatchFailure is private and static, so the test reaches it by reflection to
        // run the page's own failure handling.
        var failed = typeof(ComposerPage).GetMethod("ReportPhotoBatchFailure", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Progress is started for the unit count before the loop, as the page does.
        composer.BeginSubmissionProgress(units.Length);

        // The second unit throws an ordinary error and the fourth throws a cancellation. The other
        // two complete.
        var result = await PhotoBatchPreparationLoop.RunAsync(units,
            (index, unit) => unit.Name switch
            {
                "黑长裙" => Task.FromException(new InvalidOperationException("素材缺失")),
                "驼色大衣" => Task.FromException(new OperationCanceledException("账号已切换")),
                _ => Task.CompletedTask,
            },
            composer.ReportSubmissionProgress, composer.ReportSubmissionCompleted,
            (index, error) => failed.Invoke(null, [composer, units[index], cards[index], error]), null, default, 2);

        Assert.Equal(new PhotoBatchPreparationLoop.Result(2, 2), result);
        // Units that completed show their photo count, "1 张". The two that threw show "失败："
        // followed by the exception message.
        Assert.Equal(["1 张", "失败：素材缺失", "1 张", "失败：账号已切换"], units.Select(unit => unit.Detail));
        Assert.True(composer.HasSubmissionProgress);
        // The failed unit's card fails; the one cancelled while preparing ends as the batch's cancel sweep ends a card.
        Assert.Equal((JobStatus.Failed, "准备失败"), (cards[1].Status, cards[1].StatusDetail));
        Assert.Equal((JobStatus.Cancelled, "已取消（准备阶段）"), (cards[3].Status, cards[3].StatusDetail));
    }
}
