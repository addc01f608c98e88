using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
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

    [Fact]
    public async Task AGroupVideoIsQueuedWithItsPeopleAndTheClothesToReplace()
    {
        var composer = Composer();
        composer.VideoPresentationIndex = 2;
        composer.SetImagePathsDetailed([Png("a.png"), Png("b.png")]);
        composer.SetVideoPath(await TestMedia.VideoAsync(_folder, 2));
        composer.ReplacementScope = VideoReplacementScope.Shoes | VideoReplacementScope.Bag;

        await composer.SubmitCommand.ExecuteAsync(null);

        var job = Assert.Single(_queued);
        Assert.Equal(("group", VideoReplacementScope.Shoes | VideoReplacementScope.Bag), (job.Method, job.ReplacementScope));
        Assert.Equal(["a.png", "b.png"], job.Subjects.Select(subject => Path.GetFileName(subject.ImagePaths.Single())));
        Assert.Equal(composer.CurrentPreparedVideo!.Path, job.VideoPath);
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

    /// <summary>The removal dialog's ticks go on the job, and are saved for the next time the composer opens.</summary>
    [Fact]
    public void TheAccessoriesTickedInTheRemovalDialogAreTakenOffAndKept()
    {
        Composer().ApplyVideoAccessoryRemoval([VideoAccessory.Hat, VideoAccessory.Bag], "");

        var job = Composer().BuildJobRecord();

        Assert.Equal([VideoAccessory.Hat, VideoAccessory.Bag], job.RemovedVideoAccessories);
        Assert.Empty(job.RemovedVideoAccessoriesCustom);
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

    /// <summary>An extend is priced by the length the dialog asks for; its confirmed workflow and speech go on the next video.</summary>
    [Fact]
    public async Task AnExtendIsPricedByItsLengthAndItsWorkflowGoesOnTheVideo()
    {
        var client = new CloudVideoWorkflowClient(Services.HttpClient, _standIn.BaseUrl, "token-a");
        async Task<int> VideoCent(int seconds) => (await client.SendAsync(HttpMethod.Post, "quote",
            new { outputSeconds = seconds, analysisOptionId = "", providerId = "", resolution = "720p" }, CancellationToken.None)).GetProperty("videoCent").GetInt32();
        var composer = Composer();

        composer.ApplyVideoWorkflow(JsonSerializer.SerializeToElement(new { workflowId = "wf-extend-1" }), "native", 0, "asset-1");
        var job = composer.BuildJobRecord();

        Assert.True(await VideoCent(15) > await VideoCent(5));
        Assert.Equal(("wf-extend-1", "native", "asset-1"), (job.TemplateId, job.Mode, job.SpeechAssetToken));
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
        Assert.All(composer.VideoBatchItems, item => Assert.True(item.Submitted));
    }

    /// <summary>"使用此音色" in the voice library picks the voice the talking dialogs select by its voiceId.</summary>
    [Fact]
    public async Task TheVoiceUsedInTheLibraryIsTheOneTheTalkingDialogsSelect()
    {
        var token = (await Account.AccountTests.RegisterAsync(_standIn, "voice@example.com")).Token;
        (await Services.HttpClient.PostAsJsonAsync(_standIn.BaseUrl + "api/test/balance", new { email = "voice@example.com", balanceCent = 1000 }))
            .EnsureSuccessStatusCode();
        var client = new CloudVideoWorkflowClient(Services.HttpClient, _standIn.BaseUrl, token);
        var sample = await VoiceSampleExtractor.PrepareSampleAsync(new FileInfo(await TestMedia.VideoAsync(_folder, 12)), TimeSpan.FromSeconds(1), 10, _folder, CancellationToken.None);
        await client.CreateVoiceAsync("create-1", sample, VoiceSource.Clone, "品牌主播", 20, "测试", CancellationToken.None);
        var composer = Composer();

        var item = Assert.Single(await client.ListVoicesAsync(CancellationToken.None));
        composer.SelectOwnVoice(item.Id, item.Name);

        var offered = (await client.SendAsync(HttpMethod.Get, "my-voices", null, CancellationToken.None)).GetProperty("voices").EnumerateArray();
        Assert.Contains(offered, voice => voice.GetProperty("voiceId").GetString() == composer.SelectedOwnVoiceId);
        Assert.Equal("品牌主播", composer.SelectedOwnVoiceLabel);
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
