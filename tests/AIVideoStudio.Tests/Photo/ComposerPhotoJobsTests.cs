using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Platform.StyleShootV2;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using AIVideoStudio.Tests.ViewModels;
using CloudStandIn;
using SkiaSharp;

namespace AIVideoStudio.Tests.Photo;

/// <summary>
/// The photo page's jobs as its submit takes them: the workspace filled and checked, each job prepared by the
/// page's own steps and queued through the workspace, then shot by the runner against the stand-in.
/// </summary>
[Collection("DataFolder")]
public sealed class ComposerPhotoJobsTests : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-photo-jobs-").FullName;
    private readonly AppSettings _before = Services.CloneCurrentSettings();
    private readonly List<JobRecord> _queued = [];
    private StandIn _standIn = null!;
    private JobRunner? _runner;

    public async Task InitializeAsync() => _standIn = await StandIn.StartAsync();

    public async Task DisposeAsync()
    {
        _runner?.Dispose();
        await _standIn.DisposeAsync();
        Services.SaveSettings(_before);
        Directory.Delete(_folder, true);
    }

    private string Picture(string name, SKColor color) => Pictures.Png(_folder, name + ".png", color);

    /// <summary>A signed-in account with a balance, and a photo workspace whose jobs the runner shoots.</summary>
    private async Task<ComposerViewModel> WorkspaceAsync()
    {
        const string email = "shop@example.com";
        await MainViewModelTests.SignInAsync(_standIn, email);
        (await Services.HttpClient.PostAsJsonAsync(_standIn.BaseUrl + "api/test/balance", new { email, balanceCent = 10000 })).EnsureSuccessStatusCode();
        var settings = Services.CloneCurrentSettings();
        _runner = new JobRunner(new JobStore(Path.Combine(_folder, "jobs")), new HttpClient(), () => settings,
            () => Path.Combine(_folder, "output")) { PollInterval = TimeSpan.FromMilliseconds(20) };
        return new ComposerViewModel(Queue) { IsImageMode = true };
    }

    private void Queue(JobRecord job)
    {
        lock (_queued) _queued.Add(job);
        _runner!.Enqueue(job);
    }

    /// <summary>The queued jobs once the runner has finished every one of them.</summary>
    private async Task<List<JobRecord>> FinishedAsync()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        while (_queued.Count == 0 || _queued.Any(job => job.Status < JobStatus.Completed)) await Task.Delay(20, timeout.Token);
        Assert.All(_queued, job => Assert.Equal(JobStatus.Completed, job.Status));
        return _queued;
    }

    /// <summary>A batch unit's job as the page's batch preparation makes it: the workspace's job cloned under the batch's one set of photo settings.</summary>
    private static JobRecord BatchJob(ComposerViewModel composer, string title, IReadOnlyList<string> photos, IReadOnlyList<string> references,
        CatalogPhotoBatchSettings settings)
    {
        var job = PhotoBatchDirectory.CloneTemplate(JsonSerializer.Serialize(composer.BuildJobRecord()), title);
        settings.Photo.Apply(job, 0);
        settings.Apply(job);
        job.WorkDirectory = Services.JobStore.GetWorkDirectory(job.Id);
        ImageTaskAssets.Import(job, photos, references, [], settings.Photo.AppearancePath, null, settings.Photo.Count, null,
            settings.Photo.Resolution, null);
        return job;
    }

    /// <summary>The vision model's outfit plan for <paramref name="target"/> worn in <paramref name="shots"/> shots.</summary>
    private Task AnswerPlanAsync(string target, int shots) => Services.HttpClient.PostAsJsonAsync(
        _standIn.BaseUrl + "api/vision/v1/stand-in/answers", new
        {
            content = JsonSerializer.Serialize(new
            {
                summary = "linen dress look",
                pieces = new[] { new { product_id = "uploaded-product:" + FileFingerprint.Sha256(target).ToUpperInvariant(), role = "dress", color = "linen", wearing = "" } },
                hair_makeup = "loose waves", person = "",
                context = new { environment = "garden", lighting = "sun", mood = "light" },
                shots = Enumerable.Range(1, shots).Select(i => new { id = "shot-" + i, framing = "", pose = "pose " + i, camera = "eye level", expression = "calm" }),
            }),
        });

    /// <summary>
    /// A client shoot as the page prepares it from the workspace (ClientShootGenerator) and queues it for the
    /// runner: the person, the targets, the photography references and the poses it was given.
    /// </summary>
    private async Task<ClientShootPrepared> ClientShootAsync(ComposerViewModel composer, IReadOnlyList<string> styleFiles,
        IReadOnlyList<string>? authorStyleFiles, IReadOnlyList<PhotoFixedActionSource> fixedActions, bool buyerShowPhotoSet)
    {
        var jobId = Guid.NewGuid().ToString("N");
        var count = Math.Clamp(composer.ImageGenerationCount, 1, 30);
        var prepared = await ClientShootGenerator.PrepareAsync(CreativeDirection.Catalog("摄影参考", null, null, null), composer.AllImagePaths,
            "AUTO", null, composer.AppearanceImage.Path, null, styleFiles, Path.Combine(_folder, "shoots", jobId), jobId, _ => { },
            CancellationToken.None, null, null, null, false, false, count, composer.BuildFramingPlan(count), null, null, null, authorStyleFiles,
            false, false, false, false, null, false, null, null, null, null, null, false, null, false, false, null, null, null, 0, 0, false,
            null, null, fixedActions, null, false, composer.PhotoTextCompanions, buyerShowPhotoSet: buyerShowPhotoSet);
        var job = new JobRecord
        {
            Id = jobId, Title = "拍摄 · 人物照", TaskKind = JobTaskKind.ClientShoot, ImageGenerationCount = prepared.Shots.Count,
            ClientShoot = new ClientShootJobSpec
            {
                Shots = prepared.Shots.Select(shot => new ClientShootShot
                {
                    Prompt = shot.Prompt, PromptPath = shot.PromptPath, ReferencePaths = shot.References, AspectRatio = shot.AspectRatio,
                }).ToList(),
            },
        };
        Queue(job);
        return prepared;
    }

    [Fact]
    public async Task APersonPhotoWithAPhotographyReferenceIsPreparedShotByShotThenShot()
    {
        var composer = await WorkspaceAsync();
        var dress = Picture("dress", SKColors.Linen);
        composer.SetImagePath(dress);
        composer.SetAppearanceImagePath(Picture("model", SKColors.Peru), "模特 A");
        composer.ImageIdentityModeIndex = 1;
        composer.ImageGenerationCount = 2;
        composer.AppendStyleReferenceImagePathsDetailed([Picture("garden", SKColors.OliveDrab)]);
        Assert.True(composer.CanRun, composer.ReadinessMessage);
        await AnswerPlanAsync(dress, 2);

        var prepared = await ClientShootAsync(composer, composer.StyleReferenceImagePaths, null, [], false);

        var job = Assert.Single(await FinishedAsync());
        Assert.Equal(2, prepared.Shots.Count);
        Assert.All(prepared.Shots, shot => Assert.Contains("style reference", shot.Prompt));
        Assert.Equal(2, job.ImageOutputPaths.Count(File.Exists));
    }

    [Fact]
    public async Task ABuyerShowSetGivesItsShotsThePoseOfEveryPhoto()
    {
        var composer = await WorkspaceAsync();
        var photos = new[] { Picture("show-1", SKColors.Beige), Picture("show-2", SKColors.Tan), Picture("show-3", SKColors.Wheat) };
        // As the page applies one photo batch: its photos are the set, the first one lends the person.
        composer.ResetForBuyerShowTemplate();
        composer.ImageGenerationCount = photos.Length;
        composer.BuyerShowFixedActionPaths = photos;
        composer.SetAppearanceImagePath(photos[0], "照片批次人物");
        composer.ImageIdentityModeIndex = 1;
        composer.PendingBuyerShow = new BuyerShowPending("batch-1", "周末", "", "casual", "photo", "", "3:4", "", "", photos.Length, "", "",
            AutoStyle: false, ActionMode: "keep");
        var dress = Picture("dress", SKColors.Linen);
        composer.SetImagePath(dress);
        Assert.True(composer.CanRun, composer.ReadinessMessage);
        await AnswerPlanAsync(dress, photos.Length);

        var poses = composer.CaptureBuyerShowFixedActions();
        var prepared = await ClientShootAsync(composer, [], photos, poses, true);

        Assert.Equal([1, 2, 3], poses.Select(pose => pose.Shot));
        // Every photo of the set is a pose the shots are given, not only the first.
        Assert.All(prepared.Shots, shot => Assert.Equal(3, shot.Prompt.Split("pose reference").Length - 1));
        Assert.Equal(3, Assert.Single(await FinishedAsync()).ImageOutputPaths.Count(File.Exists));
        composer.PendingBuyerShow = composer.PendingBuyerShow with { ActionMode = "design" };
        Assert.Empty(composer.CaptureBuyerShowFixedActions());
    }

    [Fact]
    public async Task AStyleShootWearsThePickedStyleWithTheAccessoriesPickedForIt()
    {
        var composer = await WorkspaceAsync();
        var client = new CloudStyleLibraryClient(Services.HttpClient, _standIn.BaseUrl, Services.Settings.CloudAccountToken, Path.Combine(_folder, "styles"));
        var photo = Picture("street-look", SKColors.SlateGray);
        var file = NativeFile.InspectFile(photo, 20L * 1024 * 1024);
        var upload = await client.CreateUploadInitializationAsync(Guid.NewGuid().ToString(), file.Hash, file.SizeBytes, file.Hash, default);
        await client.UploadPreparedSessionAsync(upload.Session!, photo, photo, file.SizeBytes, file.Hash, default);
        var selection = StyleShootSelection.Of((await client.FinalizeStyleUploadAsync(upload.Session! with { Photo = upload.Photo }, default))!.Style);
        var tee = Picture("tee", SKColors.White);
        composer.SetImagePath(tee);
        composer.ImageGenerationCount = 2;
        composer.SetPhotoBackgroundPaths([Picture("plate", SKColors.Beige)]);

        // The page's refresh reads the picked style and applies it; the accessory centre's picks go with it.
        var resolved = await StyleShootPreparation.ResolveAsync(client, selection, default);
        composer.SelectPhotoStyle(resolved.Reference, [resolved.ReferencePath], resolved.PreviewPath, resolved.BackgroundLabel,
            resolved.BackgroundPath, resolved.EffectiveBackgroundPaths);
        composer.SelectedAccessories =
        [
            new SelectedAccessoryImage { ItemId = "u-jeans", Name = "牛仔裤", Category = "BOTTOM", NameEnglish = "blue jeans", Path = Picture("jeans", SKColors.SteelBlue) },
            new SelectedAccessoryImage { ItemId = "u-shoes", Name = "白色运动鞋", Category = "SHOES", NameEnglish = "white sneakers", Path = Picture("shoes", SKColors.Snow) },
        ];
        Assert.True(composer.HasPhotoStyleReference && composer.CanRun, composer.ReadinessMessage);

        // As the page's V2 shoot takes the workspace: the user's pieces beside the style, in the user's background.
        var jobId = Guid.NewGuid().ToString("N");
        var result = await StyleShootV2ComposerPreparer.PrepareAsync(new StyleShootV2ComposerInput(client, composer, selection, resolved,
            StyleShootV2TargetPlanBuilder.Build([tee], false, null, "TOP", "T恤", "white cotton tee"), composer.AllImagePaths,
            Picture("identity", SKColors.Pink), jobId, "风格拍摄", Path.Combine(_folder, "out"), Services.JobStore.GetWorkDirectory(jobId),
            BackgroundPathsOverride: composer.PhotoBackgroundPaths, BackgroundLabelOverride: "用户背景",
            BackgroundSource: StyleShootV2BackgroundSource.UserBackground, Count: composer.ImageGenerationCount,
            FramingPlan: composer.BuildFramingPlan(composer.ImageGenerationCount), AspectRatio: composer.ImageAspectRatioValue,
            Resolution: composer.ImageResolutionValue, Line: composer.PhotoLineSetFor(PhotoCaptureMode.Both),
            UserCompanions: composer.SelectedAccessories.Select(item => new StyleShootV2Companion(item.ItemId, item.Name, item.Category,
                item.Path, StyleShootV2CompanionSource.User, item.NameEnglish)).ToArray(), RunCache: new StyleShootV2RunCache()), default);
        Assert.True(result.Job is not null, string.Join(",", result.Readiness.BlockingReasons));
        Queue(result.Job);

        var job = Assert.Single(await FinishedAsync());
        Assert.Equal(selection.StyleId, composer.PhotoStyle!.StyleId);
        Assert.Contains("blue jeans (lower); white sneakers (footwear)", job.ClientShoot!.Shots[0].Prompt);
        Assert.Equal(2, job.ImageOutputPaths.Count(File.Exists));
    }

    [Fact]
    public async Task AProductPhotoIsShotFromTheProductImagesWithoutAPerson()
    {
        var composer = await WorkspaceAsync();
        composer.IsProductPhoto = true;
        composer.ImageGenerationCount = 2;
        composer.AppendProductImagePathsDetailed([Picture("bag", SKColors.Tan), Picture("bag-side", SKColors.Peru)]);

        await composer.ImageSubmitCommand.ExecuteAsync(null);

        var job = Assert.Single(await FinishedAsync());
        Assert.Equal((PhotoCaptureMode.Catalog, ModelPhotoIdentitySource.None), (job.PhotoCaptureMode, job.ImageIdentitySource));
        Assert.Equal(2, job.ImageOutputPaths.Count(File.Exists));
    }

    [Fact]
    public async Task AGarmentBatchQueuesOneJobPerUnitWithItsOwnPhotos()
    {
        var composer = await WorkspaceAsync();
        var root = Directory.CreateDirectory(Path.Combine(_folder, "batch")).FullName;
        foreach (var (unit, color) in new[] { ("白衬衫", SKColors.White), ("黑长裙", SKColors.Black) })
            Pictures.Png(Directory.CreateDirectory(Path.Combine(root, unit)).FullName, "front.png", color);
        composer.ImageGenerationCount = 2;
        composer.SetPhotoBatch(PhotoBatchDirectory.Scan(root));
        Assert.True(composer.CanRun, composer.ReadinessMessage);

        var settings = composer.CaptureCatalogPhotoBatchSettings();
        var units = composer.PhotoBatchItems.ToList();
        foreach (var (selection, index) in units.Select((selection, index) => (selection, index)))
            composer.QueuePhotoBatchRecord(BatchJob(composer, $"批量拍照 {index + 1}/{units.Count} · {selection.Name}",
                selection.Unit.Paths, [], settings), selection);

        var jobs = await FinishedAsync();
        Assert.Equal(2, jobs.Count);
        Assert.All(jobs, job => Assert.Equal((1, 2), (job.Inputs.Count, job.ImageOutputPaths.Count(File.Exists))));
        Assert.All(units, unit => Assert.True(unit.Submitted));
        Assert.False(composer.PhotoBatchInputsReady);
    }

    [Fact]
    public async Task AReferenceBatchIsReadyOnceItsReferencesArePickedAndReplicatesEachOne()
    {
        var composer = await WorkspaceAsync();
        composer.ImageReplicatePose = true;
        composer.ReferenceBatchVariations = 0;
        composer.SetReferenceBatch([Picture("street", SKColors.SlateGray), Picture("cafe", SKColors.Sienna)]);
        composer.SelectAllReferenceBatch(false);
        Assert.Equal("参考图批量还没准备好：请检查参考图、目标款和当前拍摄模式。", composer.ReadinessMessage);
        composer.SetImagePath(Picture("coat", SKColors.Khaki));
        composer.SelectAllReferenceBatch(true);
        Assert.True(composer.CanRun, composer.ReadinessMessage);

        // One replication job for the chunk of references, each reference reshot once.
        var plan = new PhotoReferenceBatchPlan(composer.ImageReplicatePose, composer.ReferenceBatchVariations, composer.ReferenceBatchSelectedPaths.Count);
        var chunk = plan.Chunk(composer.ReferenceBatchSelectedPaths, 30).Single();
        var settings = composer.CaptureCatalogPhotoBatchSettings();
        settings = settings with { Photo = settings.Photo with { Count = chunk.Count, Replicate = true } };
        composer.QueueReferenceBatchRecord(BatchJob(composer, "参考图批量 1/1 · 当前款 · 复刻", composer.AllImagePaths, chunk, settings));

        var job = Assert.Single(await FinishedAsync());
        Assert.True(job.ImageReplicatePose);
        // Each reference gets its reshot photo as the anchor its variations start from.
        Assert.Equal(["street.png", "cafe.png"], ReferenceBatchAnchorMap.Map(chunk, job.ImageOutputPaths, null).Select(anchor => Path.GetFileName(anchor.Key)));
    }
}
