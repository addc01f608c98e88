using System.Collections;
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using AIVideoStudio.App;
using AIVideoStudio.App.Pages;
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
/// page's own steps and queued through the workspace, then shot by the runner against the stand-in. The steps that
/// run without a window (the batch units, the reference direction, the V2 style shoot) are the page's own members,
/// called on the page as far as they reach it: its workspace.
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

    /// <summary>The composer page around <paramref name="composer"/> as far as its photo steps reach it: its workspace, no window.</summary>
    private static ComposerPage Page(ComposerViewModel composer)
    {
        var page = (ComposerPage)RuntimeHelpers.GetUninitializedObject(typeof(ComposerPage));
        typeof(ComposerPage).GetField("<ViewModel>k__BackingField", Members)!.SetValue(page, composer);
        return page;
    }

    private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>A member of the page (or of one of its batch sessions, <paramref name="target"/>) by its name and arity.</summary>
    private static object? Call(object target, string name, params object?[] args) =>
        (target as Type ?? target.GetType()).GetMethods(Members).Single(method => method.Name == name && method.GetParameters().Length == args.Length)
            .Invoke(target is Type ? null : target, args);

    /// <summary>One of the page's batch sessions (a nested class), its fields set from <paramref name="fields"/>.</summary>
    private static object Session(string name, object fields)
    {
        var session = Activator.CreateInstance(typeof(ComposerPage).GetNestedType(name, Members)!, true)!;
        foreach (var field in fields.GetType().GetProperties()) session.GetType().GetField(field.Name)!.SetValue(session, field.GetValue(fields));
        return session;
    }

    /// <summary>
    /// Unit <paramref name="index"/> of a photo batch as ShootPhotoAsync hands it to the page: the catalog template's clone
    /// when <paramref name="template"/> is given, else the client shoot of its buyer-show work.
    /// </summary>
    private static Task SubmitUnitAsync(ComposerPage page, int index, PhotoBatchUnit unit, PhotoBatchSelection selection, string? template,
        IList buyerShowWork, string[]? jobIds = null)
    {
        var settings = page.ViewModel.CaptureCatalogPhotoBatchSettings();
        return (Task)Call(page, "SubmitPhotoBatchUnitAsync", index, unit, selection, settings, template, Array.Empty<string>(),
            false, false, null, null, null, buyerShowWork, false, false, Array.Empty<string>(), page.ViewModel.BuildFramingPlan(settings.Photo.Count),
            new StyleOutfitBatchShotLedger(), null, jobIds, jobIds?.Select(id => new JobRecord { Id = id }).ToArray(),
            Services.Settings.CloudAccountToken, Call(typeof(ComposerPage), "PhotoBatchBaseUrl"))!;
    }

    /// <summary>A list of the page's buyer-show work items (ShootPhotoAsync's expansion of a unit over the batches).</summary>
    private static IList BuyerShowWork(params object[][] items)
    {
        var type = typeof(ComposerPage).GetNestedType("BuyerShowBatchWork", Members)!;
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type))!;
        foreach (var item in items) list.Add(Activator.CreateInstance(type, item));
        return list;
    }

    /// <summary>The page's reading of photography references as a shoot's direction (the workspace's, or the ones given).</summary>
    private static Task<CreativeDirection> DirectionAsync(ComposerPage page, params object?[] args) =>
        (Task<CreativeDirection>)Call(page, "DirectionForPhotographyReferenceAsync", args)!;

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
    private async Task<ClientShootPrepared> ClientShootAsync(ComposerViewModel composer, CreativeDirection direction, IReadOnlyList<string> styleFiles,
        IReadOnlyList<string>? authorStyleFiles, IReadOnlyList<PhotoFixedActionSource> fixedActions, bool buyerShowPhotoSet)
    {
        var jobId = Guid.NewGuid().ToString("N");
        var count = Math.Clamp(composer.ImageGenerationCount, 1, 30);
        var prepared = await ClientShootGenerator.PrepareAsync(direction, composer.AllImagePaths,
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
        var direction = await DirectionAsync(Page(composer), CancellationToken.None);
        await AnswerPlanAsync(dress, 2);

        var prepared = await ClientShootAsync(composer, direction, composer.StyleReferenceImagePaths, null, [], false);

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
        // As the page's submit reads a photo set: its first three photos, no style files.
        var direction = await DirectionAsync(Page(composer), photos.Take(3).ToArray(), CancellationToken.None, Array.Empty<string>());
        await AnswerPlanAsync(dress, photos.Length);

        var poses = composer.CaptureBuyerShowFixedActions();
        var prepared = await ClientShootAsync(composer, direction, [], photos, poses, true);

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
            new SelectedAccessoryImage { ItemId = "u-target", Name = "目标图", Category = "BAG", NameEnglish = "the target again", Path = tee },
        ];
        Assert.True(composer.HasPhotoStyleReference && composer.CanRun, composer.ReadinessMessage);

        // The page's V2 shoot (TrySubmitStyleShootV2Async) as its submit calls it with the prepared style: the user's pieces
        // beside the style, in the user's background; the pick that is itself the target is not worn twice.
        var page = Page(composer);
        typeof(ComposerPage).GetField("_styleShootPrepared", Members)!.SetValue(page, resolved);
        await Services.HttpClient.PostAsJsonAsync(_standIn.BaseUrl + "api/vision/v1/stand-in/answers", new
        {
            content = JsonSerializer.Serialize(new { mode = "match_identities", primary_image = 1, primary_role = "TOP", primary_description = "white cotton tee" })
        });
        var jobId = Guid.NewGuid().ToString("N");
        AIVideoStudio.App.App.ViewModel = new MainViewModel(new TestUi(), NullAssetPicker.Instance, false);
        try
        {
            Assert.True(await (Task<bool>)Call(page, "TrySubmitStyleShootV2Async", client, composer, selection, composer.AllImagePaths,
                Picture("identity", SKColors.Pink), null, composer.PhotoBackgroundPaths, null, null, false, false, false, false,
                composer.ImageGenerationCount, jobId, "风格拍摄", null, false, null, composer.SelectedAccessoryPaths, composer.SelectedAccessories,
                new SubmissionFeedbackViewModel("风格拍摄"), CancellationToken.None, null, null, null, null, 0)!);
        }
        finally { AIVideoStudio.App.App.ViewModel = null; }

        var job = Services.Runner.Jobs.Single(record => record.Id == jobId);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        while (job.Status < JobStatus.Completed) await Task.Delay(20, timeout.Token);
        Assert.Equal(selection.StyleId, composer.PhotoStyle!.StyleId);
        Assert.Contains("blue jeans (lower); white sneakers (footwear)", job.ClientShoot!.Shots[0].Prompt);
        Assert.DoesNotContain("the target again", job.ClientShoot.Shots[0].Prompt);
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

        // A batch without a client shoot: each unit a clone of the workspace's job, as ShootPhotoAsync hands the units on.
        var page = Page(composer);
        var units = composer.PhotoBatchItems.ToList();
        foreach (var (selection, index) in units.Select((selection, index) => (selection, index)))
            await SubmitUnitAsync(page, index, selection.Unit, selection, JsonSerializer.Serialize(composer.BuildJobRecord()), BuyerShowWork());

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

        // One replication job for the chunk of references, each reference reshot once, prepared by the page's
        // ReferenceBatchPreparation as SubmitReferenceBatchAsync sets it up for the current images.
        var plan = new PhotoReferenceBatchPlan(composer.ImageReplicatePose, composer.ReferenceBatchVariations, composer.ReferenceBatchSelectedPaths.Count);
        var chunk = plan.Chunk(composer.ReferenceBatchSelectedPaths, 30).Single();
        var jobs = Array.CreateInstance(typeof(ComposerPage).GetNestedType("ReferenceBatchJob", Members)!, 1);
        jobs.SetValue(Activator.CreateInstance(jobs.GetType().GetElementType()!, Guid.NewGuid().ToString("N"),
            new PhotoBatchUnit("当前款", composer.AllImagePaths.ToArray()), 0, chunk, 0, true, chunk.Count), 0);
        var preparation = Session("ReferenceBatchPreparation", new
        {
            jobs, settings = composer.CaptureCatalogPhotoBatchSettings(), canUseClientShoot = false, backgroundPaths = composer.PhotoBackgroundPaths,
            template = JsonSerializer.Serialize(composer.BuildJobRecord()), preparedRecords = new ConcurrentDictionary<string, JobRecord>(),
            preparedUnits = new int[1], selections = Array.Empty<PhotoBatchSelection>(), anchors = new Dictionary<string, string>(),
            submission = Session("ReferenceBatchSubmission", new
            {
                account = Services.Settings.CloudAccountToken, baseUrl = Call(typeof(ComposerPage), "ReferenceBatchBaseUrl"), page = Page(composer),
                referenceBatchV2 = true,
            }),
        });
        preparation.GetType().GetField("preparingJobs")!.SetValue(preparation, new[] { (JobRecord)Call(preparation, "CreatePreparingRecord", jobs.GetValue(0), 0)! });
        await (Task)Call(preparation, "PrepareJobAsync", jobs.GetValue(0), 0, "")!;

        var job = Assert.Single(await FinishedAsync());
        Assert.Equal("参考图批量 1/1 · 当前款 · 复刻", job.Title);
        Assert.True(job.ImageReplicatePose);
        // Each reference gets its reshot photo as the anchor its variations start from.
        Assert.Equal(["street.png", "cafe.png"], ReferenceBatchAnchorMap.Map(chunk, job.ImageOutputPaths, null).Select(anchor => Path.GetFileName(anchor.Key)));
    }
}
