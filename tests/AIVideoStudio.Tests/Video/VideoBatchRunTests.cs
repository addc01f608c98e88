using AIVideoStudio.App;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Video;

/// <summary>The composer page's video-batch run: its executions queued through the task manager, and the model credential it confirms.</summary>
[Collection("DataFolder")]
public sealed class VideoBatchRunTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-video-batch-run-").FullName;
    private readonly AppSettings _before = Services.CloneCurrentSettings();

    public void Dispose()
    {
        Services.SaveSettings(_before);
        Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task EachPickedUnitIsQueuedAndTheTaskManagerReportsItsVideo()
    {
        await using var standIn = await StandIn.StartAsync();
        await ViewModels.MainViewModelTests.SignInAsync(standIn, "batch@example.com", 1000);
        var composer = new ComposerViewModel(Services.Runner.Enqueue) { VideoCaptureIndex = 2 };
        composer.SetVideoBatch([new PhotoBatchUnit("米白针织套装", [Pictures.Png(_folder, "1.png", SKColors.Beige)]),
            new PhotoBatchUnit("黑色阔腿裤", [Pictures.Png(_folder, "2.png", SKColors.Black)])]);
        composer.SelectVideoBatch(true);
        composer.VideoBatchItems[1].IsSelected = false;
        composer.FillVideoMetadataForBatch();

        var execution = Assert.Single(composer.BuildSelectedVideoBatchExecutions());
        await Services.TaskManager.SubmitBatchAsync(execution);
        var result = await Services.TaskManager.WhenCompletedAsync(execution.Id).WaitAsync(TimeSpan.FromSeconds(60));

        Assert.True(result.Success, execution.Error);
        Assert.True(File.Exists(result.ResultPath));
        Assert.Equal(TaskState.Succeeded, execution.State);
        Assert.StartsWith("米白针织套装", execution.Record.Title);
        Assert.True(composer.VideoBatchItems[0].Submitted);
        Assert.False(composer.VideoBatchItems[1].Submitted);
    }

    [Fact]
    public async Task AConfirmedCredentialReplacesTheModelsEarlierOneAndKeepsTheOthers()
    {
        await ModelCatalog.SaveAsync([new("模特 B", "sig-b", "0.90"), new("模特 A", "sig-1", "0.91")]);
        var model = new ModelCredentialSelection(() => "模特 A");

        model.UseStandardCredential("sig-2", "0.95");
        await ModelCatalog.SaveAsync(model.Records);
        model.Reload();

        Assert.Equal([new("模特 B", "sig-b", "0.90"), new("模特 A", "sig-2", "0.95")], model.Records);
    }
}
