/*
 * Tests the batch page's view model with a picker that answers only folder requests, from a queue
 * in call order. The order of Pick calls must therefore match the order of folders queued. Jobs
 * from Start are collected in a list instead of being run. A video batch pairs images and videos
 * in name order. An image batch refuses to start without a reference directory, then hands
 * reference images to the model images in turn.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.ViewModels;

/// <summary>The batch page's plan and start, with folders picked the way the page's buttons pick them.</summary>
public sealed class BatchViewModelTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-batch-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The image and video pickers return nothing; each folder pick removes the next folder from
    /// the queue.
    /// </summary>
    private sealed class FolderPicker(Queue<string> folders) : IAssetPicker
    {
        public Task<string?> PickImageAsync() => Task.FromResult<string?>(null);
        public Task<IReadOnlyList<string>> PickImagesAsync() => Task.FromResult<IReadOnlyList<string>>([]);
        public Task<string?> PickVideoAsync() => Task.FromResult<string?>(null);
        public Task<string?> PickFolderAsync() => Task.FromResult<string?>(folders.Dequeue());
    }

    /// <summary>
    /// Each file holds one byte; only names and extensions matter to the planning.
    /// </summary>
    private string Folder(string name, params string[] files)
    {
        var folder = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
        foreach (var file in files) File.WriteAllBytes(Path.Combine(folder, file), [0]);
        return folder;
    }

    [Fact]
    public async Task AVideoBatchOfManyToManyQueuesOneJobPerImageAndVideoInFileOrder()
    {
        var queued = new List<JobRecord>();
        var batch = new BatchViewModel(queued.Add, _ => { },
            new FolderPicker(new([Folder("models", "b.jpg", "a.png", "notes.txt"), Folder("videos", "2.mp4", "1.mov", "3.mp4")])));
        batch.SelectedShape = batch.Shapes.Single(option => option.Shape == BatchShape.NtoN);
        await batch.PickImageDirectoryAsync();
        await batch.PickVideoDirectoryAsync();

        await batch.StartCommand.ExecuteAsync(null);

        // Images and videos are sorted by name and paired by position: a.png with 1.mov and b.jpg
        // with 2.mp4. notes.txt is skipped and the third video has no partner.
        Assert.Equal([("a.png", "1.mov"), ("b.jpg", "2.mp4")],
            queued.Select(job => (Path.GetFileName(job.ImagePath), Path.GetFileName(job.VideoPath))));
        Assert.All(queued, job => Assert.Equal(JobTaskKind.Video, job.TaskKind));
        // After the awaited command the page is no longer running.
        Assert.False(batch.IsRunning);
    }

    [Fact]
    public async Task AnImageBatchNeedsReferenceImagesAndGivesThemToTheModelImagesInTurn()
    {
        var queued = new List<JobRecord>();
        var batch = new BatchViewModel(queued.Add, _ => { },
            new FolderPicker(new([Folder("models", "1.jpg", "2.jpg", "3.jpg"), Folder("styles", "x.jpg", "y.jpg")])))
        { IsImageBatch = true };
        await batch.PickImageDirectoryAsync();

        // Without a reference directory nothing is queued and PlanError explains why.
        await batch.StartCommand.ExecuteAsync(null);
        Assert.Empty(queued);
        Assert.Equal("图片批量必须有一个参考图目录才能开始。", batch.PlanError);

        await batch.PickReferenceDirectoryAsync();
        await batch.StartCommand.ExecuteAsync(null);
        // Three model images and two references: the references repeat in order, x, y, x.
        Assert.Equal(["x.jpg", "y.jpg", "x.jpg"], queued.Select(job => Path.GetFileName(job.StyleToneTargetPath)));
        Assert.All(queued, job => Assert.Equal(5, job.ImageGenerationCount));
    }
}
