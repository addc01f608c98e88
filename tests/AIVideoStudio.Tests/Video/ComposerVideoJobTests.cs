using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.App;
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Video;

/// <summary>The composer's video jobs as the page's footer, dialogs and lists hand them to the view model.</summary>
[Collection("DataFolder")]
public sealed class ComposerVideoJobTests : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-composer-video-").FullName;
    private readonly AppSettings _before = Services.CloneCurrentSettings();
    private readonly List<JobRecord> _queued = [];
    private StandIn _standIn = null!;

    public async Task InitializeAsync()
    {
        _standIn = await StandIn.StartAsync();
        var settings = Services.CloneCurrentSettings();
        settings.CloudBaseUrl = _standIn.BaseUrl;
        Services.SaveSettings(settings);
    }

    public async Task DisposeAsync()
    {
        Services.SaveSettings(_before);
        await _standIn.DisposeAsync();
        Directory.Delete(_folder, true);
    }

    private ComposerViewModel Composer() => new(_queued.Add);

    private string Png(string name) => Pictures.Png(_folder, name, SKColors.Coral);

    /// <summary>The request each job's cloud task was sent, as a runner signed in with a balance makes the jobs one by one.</summary>
    private async Task<List<JsonNode>> SentAsync(IEnumerable<JobRecord> jobs)
    {
        await ViewModels.MainViewModelTests.SignInAsync(_standIn, "runner@example.com", 1000);
        using var runner = new JobRunner(new JobStore(_folder), new HttpClient(), () => Services.Settings, () => Path.Combine(_folder, "output"))
        {
            PollInterval = TimeSpan.FromMilliseconds(20)
        };
        var sent = new List<JsonNode>();
        foreach (var job in jobs)
        {
            var done = new TaskCompletionSource<JobRecord>(TaskCreationOptions.RunContinuationsAsynchronously);
            runner.JobUpdated += updated =>
            {
                if (updated.Id == job.Id && updated.Status >= JobStatus.Completed) done.TrySetResult(updated);
            };
            runner.Enqueue(job);
            Assert.Equal(JobStatus.Completed, (await done.Task.WaitAsync(TimeSpan.FromSeconds(60))).Status);
            sent.Add(JsonNode.Parse(await Services.HttpClient.GetStringAsync(_standIn.BaseUrl + "api/generation/tasks/" + job.RemoteTaskId))!["request"]!);
        }
        return sent;
    }

    [Fact]
    public async Task AGroupVideoIsQueuedWithItsPeopleAndTheClothesToReplace()
    {
        var composer = Composer();
        composer.VideoPresentationIndex = 2;
        composer.SetImagePathsDetailed([Png("a.png"), Png("b.png")]);
        composer.SetVideoPath(await TestMedia.VideoAsync(_folder, 2));
        composer.ReplacementScope = VideoReplacementScope.Shoes | VideoReplacementScope.Other;
        composer.ReplacementScopeOther = "兔耳发箍";

        await composer.SubmitCommand.ExecuteAsync(null);

        var job = Assert.Single(_queued);
        Assert.Equal("group", job.Method);
        Assert.Equal(["a.png", "b.png"], job.Subjects.Select(subject => Path.GetFileName(subject.ImagePaths.Single())));
        Assert.Equal(composer.CurrentPreparedVideo!.Path, job.VideoPath);
        // The request carries the scope and what the user wrote under "other".
        var options = (await SentAsync(_queued)).Single()["options"]!;
        Assert.Equal(("Shoes, Other", "兔耳发箍"), (options["replacementScope"]!.ToString(), options["replacementScopeOther"]!.ToString()));
    }

    /// <summary>An edit of a compilation list of reference videos: one video per reference video, in list order.</summary>
    [Fact]
    public async Task EachReferenceVideoOfTheCompilationListIsQueuedAsItsOwnVideo()
    {
        var composer = Composer();
        composer.VideoCaptureIndex = 1;
        composer.SetImagePath(Png("a.png"));
        var videos = new List<ReferenceVideoItem>();
        foreach (var name in new[] { "one.mp4", "two.mp4" })
        {
            var path = await TestMedia.VideoAsync(_folder, 2, name);
            videos.Add(new ReferenceVideoItem(path, await ReferenceVideoPreparation.PrepareAsync(path, Path.Combine(_folder, "staging"), 15,
                VideoTimestampRepairMode.Off, _ => { }), false));
        }
        composer.AddReferenceVideos(videos);

        await composer.SubmitCommand.ExecuteAsync(null);

        Assert.Equal(videos.Select(video => (video.Prepared.Path, "edit")), _queued.Select(job => (job.VideoPath!, job.Mode)));
        Assert.True(videos[0].IsSelected);
    }

    /// <summary>
    /// The removal dialog's ticks go on the job, and are saved for the next time the composer opens; a save
    /// that fails (the dialog shows 配置保存失败：…) leaves the composer's removal as it was.
    /// </summary>
    [Fact]
    public void TheAccessoriesTickedInTheRemovalDialogAreTakenOffAndKept()
    {
        Composer().ApplyVideoAccessoryRemoval([VideoAccessory.Hat, VideoAccessory.Bag], "");

        var composer = Composer();
        var job = composer.BuildJobRecord();

        Assert.Equal([VideoAccessory.Hat, VideoAccessory.Bag], job.RemovedVideoAccessories);
        Assert.Empty(job.RemovedVideoAccessoriesCustom);
        Directory.CreateDirectory(SettingsStore.FilePath + ".blocked");
        File.Move(SettingsStore.FilePath, SettingsStore.FilePath + ".saved");
        Directory.Move(SettingsStore.FilePath + ".blocked", SettingsStore.FilePath);
        try
        {
            Assert.ThrowsAny<IOException>(() => composer.ApplyVideoAccessoryRemoval([VideoAccessory.Scarf], "手套"));
        }
        finally
        {
            Directory.Delete(SettingsStore.FilePath);
            File.Move(SettingsStore.FilePath + ".saved", SettingsStore.FilePath);
        }
        Assert.Equal([VideoAccessory.Hat, VideoAccessory.Bag], composer.CaptureVideoAccessoryRemoval());
        Assert.Empty(composer.CaptureVideoAccessoryRemovalCustom());
    }

    /// <summary>The video source list's tiles: the outfit images in order, the previewed one selected, moved by the tile's menu.</summary>
    [Fact]
    public void TheVideoSourceTilesFollowTheImagesAndTheirMenu()
    {
        var composer = Composer();
        composer.SetImagePathsDetailed([Png("a.png"), Png("b.png")]);

        composer.SelectVideoSource(1);
        composer.MoveVideoSource(1, -1);

        Assert.Equal([(0, "b.png", true), (1, "a.png", false)], composer.VideoSources.Select(tile => (tile.Index, tile.Name, tile.IsSelected)));
    }

    /// <summary>An extend confirmed in the workflow dialog (VideoWorkflowSession's ApplySelectedRecommendationAsync) goes on the next video by its workflowId.</summary>
    [Fact]
    public void AnExtendsConfirmedWorkflowGoesOnTheVideo()
    {
        var composer = Composer();

        composer.ApplyVideoWorkflow(JsonSerializer.SerializeToElement(new { workflowId = "wf-extend-1", mode = "extend" }), "native", 300, (VideoWorkflowRecommendationEdit?)null);
        var job = composer.BuildJobRecord();

        Assert.Equal(("wf-extend-1", "native"), (job.TemplateId, job.Mode));
    }

    /// <summary>The talking replica's confirmed configuration and speech, applied as its dialog does, go on the video job.</summary>
    [Fact]
    public void TheConfirmedTalkingReplicaGoesOnTheVideo()
    {
        var composer = Composer();
        composer.Snapshot = new WorkflowTemplateSnapshot { TemplateId = "speech-replica", SelectedVoiceId = "builtin-1", AudioSource = "original" };

        composer.ApplyVideoWorkflow(JsonSerializer.SerializeToElement(composer.Snapshot), "native", 0, Path.Combine(_folder, "speech.wav"));
        var job = composer.BuildJobRecord();

        Assert.Equal(("speech-replica", "native", Path.Combine(_folder, "speech.wav")), (job.TemplateId, job.Mode, job.SpeechAssetToken));
        Assert.Equal("原创 · 讲解", composer.OriginalBadgeText);
    }

    /// <summary>
    /// The scene options' paid analysis gives the plans; one edited in the plan editor (CaptureEditedRecommendationAsync,
    /// through the plan's 编辑方案) and then chosen goes on the video with the user's script.
    /// </summary>
    [Fact]
    public async Task AnEditedScenePlanGoesOnTheVideo()
    {
        var settings = Services.CloneCurrentSettings();
        CloudIdentity.ApplyMainAccount(settings, (await Account.AccountTests.RegisterAsync(_standIn, "scene@example.com")).Token, "scene@example.com");
        (await Services.HttpClient.PostAsJsonAsync(_standIn.BaseUrl + "api/test/balance", new { email = "scene@example.com", balanceCent = 1000 }))
            .EnsureSuccessStatusCode();
        var billing = new CloudBillingClient(Services.HttpClient, () => settings, null);
        var option = (await billing.GetAnalysisOptionsAsync(CancellationToken.None)).ResolveWholeVideo()!;
        var price = (await billing.GetUnitPriceAsync(option.ProviderId, option.ModelId, CancellationToken.None, "")).PricePerCallCent;
        var scenes = new[] { "商场中庭", "海边栈道", "咖啡馆" }.Select(scene => new { title = scene, target_scene = scene, adaptation = "保留扶梯坡度" });
        await Services.HttpClient.PostAsJsonAsync(_standIn.BaseUrl + "api/vision/v1/stand-in/answers",
            new { content = JsonSerializer.Serialize(new { original_scene = "地铁扶梯", choices = scenes }) });
        var result = await new VideoSceneSuggestions(Services.HttpClient, billing, _ => { }).AnalyzeAsync(option,
            await TestMedia.VideoAsync(_folder, 3), 3, "remake", Path.Combine(_folder, "scene-options"), null, price, CancellationToken.None);
        var composer = Composer();

        var scene = result.Choices[1];
        var edited = scene.WithRecommendationEdit(scene.CreateRecommendationEdit() with { Script = "第1秒转身，第3秒走向镜头" });
        composer.ApplySceneEdit(edited.Snapshot());
        var job = composer.BuildJobRecord();

        Assert.Equal(3, result.Choices.Count);
        Assert.Equal(("海边栈道", "第1秒转身，第3秒走向镜头"), (job.SceneEdit!.TargetScene, job.SceneEdit.Script));
        Assert.Contains("Plan: 第1秒转身，第3秒走向镜头", composer.SceneEditPreview);
    }

    /// <summary>
    /// A folder batch with a reference video for every set: the footer's submit hands it to the page's
    /// batch submission, whose records each follow that video.
    /// </summary>
    [Fact]
    public async Task AFolderBatchGoesToThePageAndEachSetFollowsTheSharedVideo()
    {
        foreach (var set in new[] { "米白针织套装", "黑色阔腿裤" })
            Pictures.Png(Directory.CreateDirectory(Path.Combine(_folder, "batch", set)).FullName, "1.png", SKColors.Beige);
        var composer = Composer();
        var pageSubmits = 0;
        composer.VideoBatchSubmitRequested = () => pageSubmits++;
        composer.SetVideoBatch(PhotoBatchDirectory.Scan(Path.Combine(_folder, "batch")).Select(unit => unit with { Account = "token-a" }));
        composer.SetVideoBatchReference(null, await TestMedia.VideoAsync(_folder, 2));
        composer.SelectVideoBatch(true);

        await composer.SubmitCommand.ExecuteAsync(null);
        var plan = composer.CaptureVideoBatchPlan();
        var template = JsonSerializer.Serialize(composer.CaptureVideoBatchTemplate(1));
        for (var index = 0; index < plan.Count; index++)
            await composer.PrepareVideoBatchRecordAsync(SingleVideoBatchPlanner.CreateRecord(template, plan[index], index, plan.Count, null),
                composer.VideoBatchItems[plan[index].UnitIndex], plan[index].VideoPath, CancellationToken.None, () => { });

        Assert.Equal(1, pageSubmits);
        Assert.Equal(["米白针织套装", "黑色阔腿裤"], plan.Select(item => item.Unit.Name));
        Assert.All(_queued, job => Assert.True(job.SendReferenceVideo && File.Exists(job.VideoPath)));
        Assert.Equal(2, _queued.Count);
        // Each video is made at its reference's length (2 s), not at the self-directed 10 s.
        Assert.All(await SentAsync(_queued), sent => Assert.InRange(sent["seconds"]!.GetValue<double>(), 1.5, 2.5));
        Assert.All(composer.VideoBatchItems, item => Assert.True(item.Submitted));
    }

    /// <summary>A subaccount's product video runs under the subaccount's token, not the main account's.</summary>
    [Fact]
    public void AProductVideoIsMadeUnderTheSubaccountWhenOneIsSignedIn()
    {
        var endpoint = typeof(ComposerPage).GetMethod("ProductVideoEndpoint", BindingFlags.NonPublic | BindingFlags.Static)!;
        var settings = Services.CloneCurrentSettings();
        settings.CloudAccountToken = "main-token";
        settings.CloudSubaccountToken = "sub-token";
        Services.SaveSettings(settings);

        Assert.Equal((_standIn.BaseUrl, "sub-token"), ((string, string))endpoint.Invoke(null, null)!);
    }

    /// <summary>
    /// The video batch's checks as the footer's submit (Submit_Click) makes them: a set's images with its person
    /// within the limit, a catalog set of another account refused, and an account switched after the start
    /// stopping the sets not yet prepared.
    /// </summary>
    [Fact]
    public async Task AVideoBatchKeepsToItsLimitAndToTheAccountItStartedUnder()
    {
        static object? Call(string name, params object?[] args) =>
            typeof(ComposerPage).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
        await ViewModels.MainViewModelTests.SignInAsync(_standIn, "video-batch@example.com");
        var (account, provider, baseUrl) = (Services.Settings.CloudAccountToken, Services.Settings.ActiveProviderId, (string)Call("KlingBaseUrl")!);
        var own = new CatalogGenerationSource("g1", "a1", "米白", CatalogMediaSync.AccountScope(baseUrl, account));
        var plan = SingleVideoBatchPlanner.Create([new PhotoBatchUnit("米白针织套装", [Png("a.png"), Png("b.png")], own),
            new PhotoBatchUnit("黑色阔腿裤", [Png("c.png")], own with { AccountScope = CatalogMediaSync.AccountScope(baseUrl, "another") })], []);
        var identity = new VideoBatchIdentity(new Dictionary<int, string> { [0] = Png("person.png") }, keepVideoPerson: false, () => "");

        Assert.Equal([true, false], plan.Select(item => (bool)Call("ExceedsImageLimit", item, identity, 2)!));
        Assert.Equal([false, true], plan.Select(item => (bool)Call("IsOtherAccountItem", item, baseUrl, account)!));
        Call("EnsureBatchContext", account, baseUrl, provider);
        await ViewModels.MainViewModelTests.SignInAsync(_standIn, "someone-else@example.com");
        var stopped = Assert.Throws<TargetInvocationException>(() => Call("EnsureBatchContext", account, baseUrl, provider));
        Assert.IsType<OperationCanceledException>(stopped.InnerException);
    }
}
