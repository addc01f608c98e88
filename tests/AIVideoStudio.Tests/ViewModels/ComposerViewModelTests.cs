/*
 * Tests the shooting workspace view model. Two tests submit through a JobRunner against the local
 * CloudStandIn service and read back what each cloud task was sent. The remaining tests point
 * settings at a loopback address and only inspect the queued list, with no runner behind it.
 * Global settings are snapshotted on construction and restored on Dispose, because these tests
 * change them and sign in. SubmitAsync subscribes to JobUpdated before submitting and waits up to
 * 60 seconds for the single queued job to reach a final status. The last test checks how framing
 * weights split shots.
 */
using System.Text.Json.Nodes;
using AIVideoStudio.App;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Tests.Video;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.ViewModels;

/// <summary>The shooting workspace as the pages fill and submit it, queued to a runner against the stand-in.</summary>
[Collection("DataFolder")]
public sealed class ComposerViewModelTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-composer-").FullName;
    /// <summary>
    /// The settings before this test, written back on Dispose so a changed CloudBaseUrl or sign-in
    /// does not leak into other tests.
    /// </summary>
    private readonly AppSettings _before = Services.CloneCurrentSettings();

    public void Dispose()
    {
        Services.SaveSettings(_before);
        Directory.Delete(_folder, true);
    }

    private async Task<JobRunner> RunnerAsync(StandIn standIn)
    {
        // Signs in with a balance of 1000, then snapshots settings so the runner sees that
        // session.
        await MainViewModelTests.SignInAsync(standIn, "shop@example.com", 1000);
        var settings = Services.CloneCurrentSettings();
        // Jobs are stored in the temp folder and outputs go under its output subfolder. A 20 ms
        // poll keeps the wait short.
        return new JobRunner(new JobStore(_folder), new HttpClient(), () => settings, () => Path.Combine(_folder, "output"))
        {
            PollInterval = TimeSpan.FromMilliseconds(20)
        };
    }

    /// <summary>A workspace whose jobs are noted in <paramref name="queued"/> and run by <paramref name="runner"/>.</summary>
    private static ComposerViewModel Composer(JobRunner runner, List<JobRecord> queued) => new(job =>
    {
        // Each submitted job is both recorded for assertions and handed to the runner.
        queued.Add(job);
        runner.Enqueue(job);
    });

    /// <summary>The one job the submission queued, once the runner has finished it.</summary>
    private static async Task<JobRecord> SubmitAsync(JobRunner runner, Func<Task> submit, List<JobRecord> queued)
    {
        // Continuations run asynchronously, so the awaiting test does not resume inside the
        // runner's event call.
        var done = new TaskCompletionSource<JobRecord>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribed before submitting, so a job that finishes quickly is not missed. Statuses at
        // or after Completed end the wait, and TrySetResult ignores later updates.
        runner.JobUpdated += job =>
        {
            if (job.Status >= JobStatus.Completed) done.TrySetResult(job);
        };
        await submit();
        Assert.Single(queued);
        // Fails the test after 60 seconds rather than hanging.
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    /// <summary>What the cloud task was sent: its request and the parts and names of its files.</summary>
    private static async Task<JsonNode> SentAsync(StandIn standIn, string taskId) =>
        JsonNode.Parse(await Services.HttpClient.GetStringAsync(standIn.BaseUrl + "api/generation/tasks/" + taskId))!;

    [Fact]
    public async Task ProductPhotosAndAModelAreShotAsAPhotoJobThatTheRunnerCompletes()
    {
        await using var standIn = await StandIn.StartAsync();
        using var runner = await RunnerAsync(standIn);
        var queued = new List<JobRecord>();
        var composer = Composer(runner, queued);
        composer.IsImageMode = true;
        composer.ImageGenerationCount = 2;
        composer.SetImagePath(Pictures.Png(_folder, "model.png", SKColors.Beige));
        // The detailed append reports accepted and dropped counts; two products fit, with none
        // dropped by the limit.
        var products = composer.AppendProductImagePathsDetailed(
            [Pictures.Png(_folder, "top.png", SKColors.Navy), Pictures.Png(_folder, "skirt.png", SKColors.Olive)]);
        // Line set index 2 reaches the request as "B", as asserted below.
        composer.PhotoLineSetIndex = 2;
        composer.PhotoTextCompanions = "草编包";
        // With two shots these weights give FullBody then HalfBody, ordered by shot key.
        composer.SetFramingWeights([0, 50, 0, 50, 0, 0]);
        composer.SetPhotoBackgroundPaths([Pictures.Png(_folder, "street.png", SKColors.Gray)]);

        var done = await SubmitAsync(runner, () => composer.ImageSubmitCommand.ExecuteAsync(null), queued);

        Assert.Equal((2, 0), (products.Accepted, products.DroppedByLimit));
        Assert.Equal(JobStatus.Completed, done.Status);
        Assert.Equal(JobTaskKind.Image, done.TaskKind);
        Assert.Equal("model.png", Path.GetFileName(done.ImagePath));
        Assert.Equal(["top.png", "skirt.png"], done.ProductImagePaths.Select(Path.GetFileName));
        Assert.Equal(3, done.Inputs.Count(input => File.Exists(input.LocalPath)));
        Assert.Equal(2, done.ImageOutputPaths.Count(File.Exists));
        Assert.False(composer.IsSubmitting);
        // Each shot's request carries the photo options and its own framing, the background goes with it.
        var shots = await Task.WhenAll(done.ImageShotTaskIds.OrderBy(shot => shot.Key).Select(shot => SentAsync(standIn, shot.Value)));
        Assert.Equal(["FullBody", "HalfBody"], shots.Select(shot => shot["request"]!["options"]!["framing"]!.ToString()));
        var options = shots[0]["request"]!["options"]!;
        Assert.Equal(("ModelWorn", "B", "草编包"), (options["captureMode"]!.ToString(), options["lineSet"]!.ToString(), options["textCompanions"]!.ToString()));
        Assert.Contains("backgrounds:street.png", shots[0]["files"]!.AsArray().Select(file => file!.ToString()));
    }

    [Fact]
    public async Task AReferenceVideoAndAPickedModelAreMadeIntoAVideoJob()
    {
        await using var standIn = await StandIn.StartAsync();
        using var runner = await RunnerAsync(standIn);
        var queued = new List<JobRecord>();
        var composer = Composer(runner, queued);
        // Identity index 1 with an appearance image labelled 模特 A; the job keeps that face image
        // as AppearanceImagePath.
        composer.VideoIdentityIndex = 1;
        composer.SetImagePath(Pictures.Png(_folder, "outfit.png", SKColors.Coral));
        composer.SetVideoPath(await TestMedia.VideoAsync(_folder, 2));
        composer.SetAppearanceImagePath(Pictures.Png(_folder, "face.png", SKColors.Tan), "模特 A");
        var scene = new VideoSceneEdit { Mode = "remake", Title = "海边", TargetScene = "a beach at sunset" };
        composer.ApplySceneEdit(scene);

        var done = await SubmitAsync(runner, () => composer.SubmitCommand.ExecuteAsync(null), queued);

        Assert.Equal(JobStatus.Completed, done.Status);
        Assert.Equal(JobTaskKind.Video, done.TaskKind);
        Assert.Equal("face.png", Path.GetFileName(done.AppearanceImagePath));
        // The job uses the prepared copy of the reference video rather than the original path, and
        // records its measured length of about 2 seconds.
        Assert.Equal(composer.CurrentPreparedVideo!.Path, done.VideoPath);
        Assert.InRange(done.ReferenceSeconds, 1.5, 2.5);
        Assert.True(File.Exists(done.OutputVideoPath));
        // The request carries the scene change, and the reference video goes with it.
        var sent = await SentAsync(standIn, done.RemoteTaskId!);
        Assert.Equal(VideoSceneEdit.Injection(scene), sent["request"]!["options"]!["sceneEdit"]!.ToString());
        Assert.Contains("video:" + Path.GetFileName(done.VideoPath), sent["files"]!.AsArray().Select(file => file!.ToString()));
    }

    [Fact]
    public async Task AnEmptySubmissionIsRefusedBeforeThePageChecksRun()
    {
        var settings = Services.CloneCurrentSettings();
        // Settings point at a loopback port, and the jobs only go into the list, so this test
        // checks refusal without any cloud call.
        settings.CloudBaseUrl = "http://127.0.0.1:9/";
        Services.SaveSettings(settings);
        var queued = new List<JobRecord>();
        var pageChecked = false;
        var composer = new ComposerViewModel(queued.Add)
        {
            IsImageMode = true,
            BeforeImageSubmitAsync = _ =>
            {
                pageChecked = true;
                return Task.FromResult(true);
            }
        };

        await composer.ImageSubmitCommand.ExecuteAsync(null);

        // With no model or product image the submit stops before BeforeImageSubmitAsync runs. It
        // sets SubmitError and leaves CanRun false.
        Assert.Empty(queued);
        Assert.False(pageChecked);
        Assert.Equal("请先添加模特图或产品图。", composer.SubmitError);
        Assert.False(composer.CanRun);
    }

    [Fact]
    public async Task AJobShotFromQianchuanMaterialNamesItsProductForTheQianchuanPagesOutputs()
    {
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = "http://127.0.0.1:9/";
        Services.SaveSettings(settings);
        var queued = new List<JobRecord>();
        var composer = new ComposerViewModel(queued.Add) { IsImageMode = true };
        composer.SetImagePathsDetailed([Pictures.Png(_folder, "1.png", SKColors.Navy)]);
        var source = new QianchuanMaterialSource("p1", "S001", "白T恤");
        // The Qianchuan source set on the workspace is carried unchanged onto the queued job.
        composer.SetQianchuanSource(source);

        await composer.ImageSubmitCommand.ExecuteAsync(null);

        Assert.Equal(source, Assert.Single(queued).QianchuanSource);
    }

    [Fact]
    public async Task ALookBoardSentFromTheGarmentLibraryIsShotAsItsProductsCompleteLook()
    {
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = "http://127.0.0.1:9/";
        Services.SaveSettings(settings);
        var queued = new List<JobRecord>();
        var composer = new ComposerViewModel(queued.Add);
        var board = Pictures.Png(_folder, "board.png", SKColors.Beige);
        var source = new CatalogGenerationSource("100001", "board-1", "米白", "scope");
        // What the library card's 去拍照 (ApplyPhotoClick → OpenLookWorkspaceAsync) hands the workspace.
        composer.ImportLookBoard(board, true);
        // The look board becomes the job's image, and the true flag on import appears as
        // OutfitIsCompleteLook. The catalog source travels with the job.
        composer.SetCatalogSource(source, board, false);

        await composer.ImageSubmitCommand.ExecuteAsync(null);

        var job = Assert.Single(queued);
        Assert.Equal((board, true, source), (job.ImagePath, job.OutfitIsCompleteLook, job.CatalogSource));
    }

    [Fact]
    public void ShotsAreSplitByTheFramingShareTheDialogSets()
    {
        // Index 1 of the weights maps to FullBody, index 3 to HalfBody and index 5 to CloseUp. A
        // 50/50 split over 3 shots gives two FullBody and one HalfBody.
        Assert.Equal([PhotoFraming.FullBody, PhotoFraming.FullBody, PhotoFraming.HalfBody],
            ComposerViewModel.BuildFramingPlan([0, 50, 0, 50, 0, 0], 3));
        // What the shares leave below 100% follows the reference.
        Assert.Equal([PhotoFraming.Auto, PhotoFraming.Auto, PhotoFraming.Auto, PhotoFraming.FullBody],
            ComposerViewModel.BuildFramingPlan([0, 30, 0, 0, 0, 0], 4));
        // A full share on the last index makes every one of the 5 shots a CloseUp.
        Assert.Equal(Enumerable.Repeat(PhotoFraming.CloseUp, 5), ComposerViewModel.BuildFramingPlan([0, 0, 0, 0, 0, 100], 5));
    }
}
