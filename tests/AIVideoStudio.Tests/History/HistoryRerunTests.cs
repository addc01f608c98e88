/*
 * Drives MainViewModel against a server from StandIn.StartAsync to check three kinds of rerun. A
 * client shoot and an image job are run anew, a failed shot is retried by
 * GenerateMissingImagesAsync, and a live video is run anew. Each test signs in an account with a
 * balance, registers or enqueues jobs, and then polls job status until it reaches Completed or a
 * 60-second deadline. The DataFolder collection runs these tests one at a time with the rest of
 * that collection, because they go through the shared Services settings and runner.
 */
using System.Net.Http.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.ViewModels;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.History;

[Collection("DataFolder")]
public sealed class HistoryRerunTests
{
    [Fact]
    public async Task ANewRunOfAShootMakesAsManyPhotosAsTheChosenCount()
    {
        await using var standIn = await StandIn.StartAsync();
        await MainViewModelTests.SignInAsync(standIn, "rerun@example.com");
        (await Services.HttpClient.PostAsJsonAsync(standIn.BaseUrl + "api/test/balance", new { email = "rerun@example.com", balanceCent = 1000 }))
            .EnsureSuccessStatusCode();
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        var shoot = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"), Title = "白T恤", TaskKind = JobTaskKind.ClientShoot, ImageGenerationCount = 2,
            AspectRatioOverride = "1:1", ImageResolution = "1K", Status = JobStatus.Completed,
            ClientShoot = new ClientShootJobSpec { Shots = [new() { Prompt = "正面", TaskId = "t1" }, new() { Prompt = "侧面", TaskId = "t2" }] },
        };
        var photo = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"), Title = "白衬衫", TaskKind = JobTaskKind.Image, ImageGenerationCount = 2,
            AspectRatioOverride = "1:1", ImageResolution = "1K", Status = JobStatus.Completed,
        };
        // Both jobs are registered as completed; after each rerun the new job is read from the
        // front of Jobs.
        main.RegisterOrUpdateOotdJob(shoot);
        main.RegisterOrUpdateOotdJob(photo);

        // Three photos from a two-shot shoot repeat the prompts in order, so the third shot reuses
        // the first prompt, as the prompt assertion shows.
        main.RerunAsNew(main.Jobs.Single(item => item.Id == shoot.Id), 3);
        var rerun = main.Jobs.First();
        // An image job asks no count: the history reruns it with its own.
        main.RerunAsNew(main.Jobs.Single(item => item.Id == photo.Id), null);
        var rerunPhoto = main.Jobs.First();
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while ((rerun.Status < JobStatus.Completed || rerunPhoto.Status < JobStatus.Completed) && DateTime.UtcNow < deadline) await Task.Delay(50);
        Assert.True(rerun.IsComplete);
        Assert.Equal(3, rerun.ImageShotsDone);
        Assert.Equal(["正面", "侧面", "正面"], rerun.Record.ClientShoot!.Shots.Select(shot => shot.Prompt));
        Assert.True(rerunPhoto.IsComplete);
        // With a null count the image rerun keeps its own count of 2.
        Assert.Equal(2, rerunPhoto.ImageShotsDone);
    }

    [Fact]
    public async Task AShotWhoseCloudTaskFailedIsMadeOnTheSecondChargedPass()
    {
        await using var standIn = await StandIn.StartAsync();
        await MainViewModelTests.SignInAsync(standIn, "missing@example.com", 100);
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        // A separate client submits the shot directly, outside the view model, to get a task id
        // the job can point to.
        var cloud = new CloudGenerationClient(Services.HttpClient, standIn.BaseUrl, Services.Settings.CloudAccountToken);
        var job = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"), Title = "白T恤", TaskKind = JobTaskKind.Image, ImageGenerationCount = 1,
            AspectRatioOverride = "1:1", ImageResolution = "1K", Status = JobStatus.Failed,
        };
        // The shot's task, sent at a shape the service doesn't take, fails when read.
        job.ImageShotTaskIds[0] = await cloud.SubmitAsync(new(job.Id, 0, "image", job.Title, "0:0", "1K", 0, false, new Dictionary<string, string?>()), [], default);
        // The job is registered as failed with that task id in shot 0, so its one shot is the
        // missing one.
        main.RegisterOrUpdateOotdJob(job);
        var item = main.Jobs.First();

        // The first pass returns false and leaves the job failed with one missing shot.
        Assert.False(await main.GenerateMissingImagesAsync(item));
        Assert.Equal((JobStatus.Failed, 1), (item.Status, item.MissingShotCount));
        while (Services.Runner.IsRunning(item.Id)) await Task.Delay(20);
        // With retry: true the pass returns true and the shot counts as done.
        Assert.True(await main.GenerateMissingImagesAsync(item, retry: true));
        Assert.Equal(1, item.ImageShotsDone);
    }

    /// <summary>A finished LIVE job run anew sends (and pays for) a new clip instead of fetching the old one.</summary>
    [Fact]
    public async Task ANewRunOfALiveJobMakesAndPaysForANewClip()
    {
        await using var standIn = await StandIn.StartAsync();
        await MainViewModelTests.SignInAsync(standIn, "live@example.com", 1000);
        var main = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        // Pictures.Png writes a beige PNG into a fresh temp folder as the clip's reference image.
        var reference = Pictures.Png(Directory.CreateTempSubdirectory("aivs-live-rerun-").FullName, "reference.png", SKColors.Beige);
        main.EnqueueLiveVideo(new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"), Title = "LIVE", TaskKind = JobTaskKind.LiveVideo, Status = JobStatus.Queued,
            LiveVideo = new LiveVideoSpec { ReferencePaths = [reference] },
        });
        var live = main.Jobs.First();
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (live.Status < JobStatus.Completed && DateTime.UtcNow < deadline) await Task.Delay(50);

        // RerunAsNew only prepares the new job; the job runs once it is selected and started, and
        // the next assertion relies on the awaited start having finished it.
        main.RerunAsNew(live);
        main.SelectedJob = main.Jobs.First();
        Assert.True(await main.StartPreparedJobAsync(allowBackground: false));

        Assert.True(live.IsComplete && main.SelectedJob.IsComplete);
        // Different cloud job ids show that the rerun submitted a new clip rather than reusing the
        // first one.
        Assert.NotEqual(live.Record.LiveVideo!.Items[0].CloudJobId, main.SelectedJob.Record.LiveVideo!.Items[0].CloudJobId);
        // Both clips are paid, 500 each.
        Assert.Equal(0, (await new CloudAccountClient(Services.HttpClient).MeAsync(standIn.BaseUrl, Services.Settings.CloudAccountToken!)).Account.BalanceCent);
    }
}
