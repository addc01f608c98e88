/*
 * Turns one buyer-show photo batch into a queued client-shoot JobRecord. It filters the local
 * photos and product targets, loads catalog evidence and the wearing role, and picks one of three
 * model identity modes. It then derives a photography direction, can resolve companion items, and
 * maps the shots from ClientShootGenerator.PrepareAsync into the record. The same page part also
 * reloads provider context after the photo finish dialog, and fetches the private and public style
 * lists into _styleListCache. That cache is keyed by token and base URL, goes stale after three
 * minutes, and is filled under StyleListGate so that concurrent callers share one fetch.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.IO;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Throws InvalidOperationException when no batch photo or no target image exists locally. Each
    /// non-null override argument replaces the matching unit value, or the view model's image lists
    /// in the case of targetOverride.
    /// </summary>
    private async Task<JobRecord> PrepareBuyerShowBatchRecordAsync(
        int index,
        PhotoBatchUnit unit,
        int total,
        CatalogPhotoBatchSettings settings,
        string jobId,
        JobRecord preparing,
        CancellationToken cancellationToken,
        IReadOnlyList<string>? photosOverride = null,
        IReadOnlyList<string>? targetOverride = null,
        bool? designActionOverride = null,
        bool? autoStyleOverride = null)
    {
        // The cap of 12 is applied after filtering, so missing files do not use up slots. For
        // example, 15 paths with 2 missing files keep the first 12 of the 13 that exist, in their
        // original order.
        var photos = (photosOverride ?? unit.Paths).Where(path =>
            !string.IsNullOrWhiteSpace(path) && File.Exists(path)).Take(12).ToArray();
        if (photos.Length == 0)
            throw new InvalidOperationException($"买家秀批次「{unit.Name}」的照片不在本地，请重新选择。");
        // The set ignores case, so a batch photo that is also listed among the product images
        // under different casing is still left out of the targets.
        var photoSet = photos.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Targets default to all image paths followed by product images. They are de-duplicated
        // ignoring case and capped at 6 after filtering.
        var targets = (targetOverride ?? ViewModel.AllImagePaths.Concat(ViewModel.ProductImagePaths))
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path) && !photoSet.Contains(path))
            .Distinct(StringComparer.OrdinalIgnoreCase).Take(6).ToArray();
        if (targets.Length == 0)
            throw new InvalidOperationException("请先在拍照页选择要拍的商品图。");

        var catalogSource = unit.CatalogSource ?? ViewModel.CurrentCatalogSource;
        var catalogEvidence = await LoadCatalogEvidenceAsync(catalogSource, cancellationToken);
        // Only the role is kept. An "UNKNOWN" role is passed on below as null.
        var (detectedTargetRole, _) = await ResolveTargetWearingRoleAsync(
            catalogEvidence.Facts?.Category, targets, cancellationToken);
        var designAction = designActionOverride ?? unit.BuyerShowDesignAction;
        var autoStyleSetting = autoStyleOverride ?? unit.BuyerShowAutoStyle;
        // Exactly one of the three identity flags ends up true. ModelPhoto counts only when the
        // appearance file exists, so ModelPhoto with a missing file falls through to reference
        // identity.
        var randomIdentity = settings.Photo.IdentitySource == ModelPhotoIdentitySource.RandomGenerated;
        var modelPhotoIdentity = settings.Photo.IdentitySource == ModelPhotoIdentitySource.ModelPhoto
            && !string.IsNullOrWhiteSpace(settings.Photo.AppearancePath)
            && File.Exists(settings.Photo.AppearancePath);
        var referenceIdentity = !randomIdentity && !modelPhotoIdentity;
        RandomModelProfile? randomProfile = null;
        // Random identity uses no model image. Reference identity uses a face crop of the first
        // photo, cached under cache/photo-identity, or the first photo itself when the crop call
        // returns null.
        var modelPath = randomIdentity ? null
            : modelPhotoIdentity ? settings.Photo.AppearancePath
            : HeadCrop.DeriveFaceOnly(
                photos[0],
                Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
                Services.Logger.Write) ?? photos[0];
        // In keep mode each photo becomes a fixed action numbered from 1, for example
        // buyer-show-ref-1. In design mode there are no fixed actions and the photos are used as
        // style files instead.
        var fixedActions = designAction
            ? Array.Empty<PhotoFixedActionSource>()
            : photos.Select((path, shot) => new PhotoFixedActionSource(shot + 1,
                "buyer-show-ref-" + (shot + 1), "照片批次 " + (shot + 1),
                path, "", IsModelPath: !referenceIdentity)).ToArray();
        var styleFiles = designAction ? photos : Array.Empty<string>();
        // The first three photos always feed the direction, whichever action mode is used.
        var authorStyleFiles = photos.Take(3).ToArray();
        var direction = await DirectionForPhotographyReferenceAsync(
            authorStyleFiles, cancellationToken,
            styleFiles: styleFiles);
        if (randomIdentity)
        {
            var profileGender = GarmentStylingPreferences.GetGender(Services.Settings, catalogInputGender: null);
            // Index 1 forces female and index 2 forces male. Any other value resolves the gender
            // from the brief's reference person, the catalog evidence and the stored profile
            // gender.
            var gender = ViewModel.RandomIdentityGenderIndex switch
            {
                1 => "FEMALE",
                2 => "MALE",
                _ => RandomModelProfile.ResolveGender(direction.Brief?.ReferencePersonGender, catalogEvidence.Item1, profileGender),
            };
            // The seed text is built from the job id, so the same job id gives the same profile
            // seed.
            randomProfile = RandomModelProfile.Create(jobId + "|random-identity", gender);
            Services.Logger.Write($"买家秀批次（{index + 1}/{total}）：随机模特 {randomProfile.Summary}（seed={randomProfile.Seed}）");
        }
        // The per-job workspace is created before companion resolution, which receives it as its
        // working directory.
        var workspaceDirectory = Path.Combine(AppPaths.RootDirectory, "client-shoots", jobId);
        Directory.CreateDirectory(workspaceDirectory);
        (bool UseAuto, string? BackgroundPath, IReadOnlyList<(string Role, string Label, string Path)>? Companions) autoResolved = autoStyleSetting
            ? await ResolveBuyerShowCompanionsAsync(photos, direction, catalogEvidence.Item1,
                catalogEvidence.Facts?.Category, unit.Name, workspaceDirectory, cancellationToken,
                targets, detectedTargetRole is "UNKNOWN" ? null : detectedTargetRole, jobId)
            : (false, null, null);
        // Auto style stays on only when it was requested and the resolver also returned UseAuto.
        var autoStyle = autoStyleSetting && autoResolved.UseAuto;
        preparing.StatusDetail = "正在准备买家秀批次…";
        ViewModel.UpdateClientShootPreparing(preparing);
        // Companion image paths are passed only in design mode with auto style and at least one
        // companion. The labels need auto style alone.
        var companionPaths = designAction && autoStyle && autoResolved.Companions?.Count > 0
            ? autoResolved.Companions!.Select(item => item.Path).ToArray()
            : null;
        var companionLabels = autoStyle
            ? autoResolved.Companions?.Select(item => (item.Role, item.Label)).ToArray()
            : null;
        // Gender counts as locked when a rerun identity exists or the user picked female or male
        // explicitly.
        var lockedRandomGender = ViewModel.HasRerunRandomIdentity || ViewModel.RandomIdentityGenderIndex is 1 or 2;
        // The arguments are positional, so their order matters. Near the end come the random
        // profile, the mode flags (keep actions, design actions, reference identity, no auto
        // style) and the background path, which is passed only under auto style.
        var prepared = await ClientShootGenerator.PrepareAsync(
            direction, targets, "AUTO", null,
            modelPath, randomProfile?.Gender,
            styleFiles, workspaceDirectory,
            jobId,
            message => Services.Logger.Write($"买家秀批量（{index + 1}/{total}，任务 {jobId}）：{message}"),
            cancellationToken, detectedTargetRole is "UNKNOWN" ? null : detectedTargetRole,
            null, null, false, false, photos.Length,
            null, null, null, null,
            authorStyleFiles, false, false, false, false, null, false,
            null, null, null, null, null, false, null, false, false, null, null,
            Array.Empty<string>(), 0, 0, false, null, null,
            fixedActions, catalogSource, false, null, 0, null, false, null,
            companionPaths, null, false, false, designAction, null,
            false, false, false, null,
            randomProfile?.English, randomProfile?.Seed, lockedRandomGender,
            !designAction, designAction, referenceIdentity, !autoStyle,
            autoStyle ? autoResolved.BackgroundPath : null,
            companionLabels);
        // When the generator reports profile text that differs from ours, the profile is rebuilt
        // from the same seed with the generator's gender, or with the old gender if none was
        // reported. This keeps the record consistent with what was prepared.
        if (randomProfile != null && !string.IsNullOrWhiteSpace(prepared.RandomIdentityProfile)
            && prepared.RandomIdentityProfile != randomProfile.English)
        {
            randomProfile = RandomModelProfile.Create(
                randomProfile.Seed,
                prepared.RandomIdentityGender ?? randomProfile.Gender);
            Services.Logger.Write($"买家秀批次（{index + 1}/{total}）：场景参考性别覆盖档案 → {randomProfile.Summary}");
        }

        preparing.StatusDetail = "正在整理任务…";
        ViewModel.UpdateClientShootPreparing(preparing);
        // Input groups are built from the distinct references across all shots, compared ignoring
        // case.
        var actualInputGroups = ClientShootJobSpec.BuildInputGroupsFromReferences(
            prepared.Shots.SelectMany(shot => shot.References).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
            targets, styleFiles, modelPath, null, "照片批次参考", null, false, null, null, null,
            Array.Empty<string>(), null, null);
        // The grade profile is computed on a thread-pool thread. The token only stops the work if
        // it is cancelled before the work starts.
        var gradeProfile = await Task.Run(() => ReferenceGrade.ComputeProfile(photos,
            message => Services.Logger.Write("买家秀批量调色：" + message)), cancellationToken);
        // The identity source is derived from the same three flags as above, and the image count
        // equals the number of prepared shots.
        var record = new JobRecord
        {
            Id = jobId,
            Title = $"买家秀批量 {index + 1}/{total} · {unit.Name}",
            TaskKind = JobTaskKind.ClientShoot,
            ImageGenerationCount = prepared.Shots.Count,
            ImageOutputDirectory = null,
            WorkDirectory = Services.JobStore.GetWorkDirectory(jobId),
            Status = JobStatus.Queued,
            StatusDetail = "等待拍摄",
            AspectRatioOverride = null,
            ImageResolution = settings.Photo!.Resolution,
            PhotoLineSet = "C",
            ImageGenerationContractVersion = 2,
            PhotoCaptureMode = PhotoCaptureMode.Normal,
            PhotoStyleReference = null,
            ImageIdentitySource = randomIdentity ? ModelPhotoIdentitySource.RandomGenerated
                : referenceIdentity ? ModelPhotoIdentitySource.ReferenceRead : ModelPhotoIdentitySource.ModelPhoto,
            RandomIdentityEnglish = randomProfile?.English ?? "",
            RandomIdentitySummary = randomProfile?.Summary ?? "",
            RandomIdentityGender = randomProfile?.Gender ?? "",
            RandomIdentitySeed = randomProfile?.Seed ?? "",
            ImageOutfitIdentityIndex = 0,
            ImageReplicatePose = false,
            PhotoFinish = settings.Photo!.PhotoFinish?.Snapshot(),
            StyleToneTargetPath = prepared.ToneTargetPath,
            PhotoBackgroundPaths = [],
            PhotoTextCompanions = ViewModel.PhotoTextCompanions,
            PhotoShotScript = ViewModel.PhotoShotScriptIndex,
            CatalogSource = catalogSource,
            ImageFramingPlan = [],
            BuyerShowTemplateId = unit.BuyerShowBatchId ?? unit.Name,
            BuyerShowSceneMode = "photo",
            BuyerShowAutoStyle = autoStyle,
            BuyerShowReferenceIdentity = referenceIdentity,
            BuyerShowActionMode = designAction ? "design" : "keep",
            BuyerShowCompanionNames = autoStyle && autoResolved.Companions?.Count > 0
                ? string.Join("、", autoResolved.Companions!.Select(item => item.Label + ":" + item.Role))
                : null,
            BuyerShowGradeProfile = gradeProfile?.ToJson(),
            ClientShoot = new ClientShootJobSpec
            {
                Shots = prepared.Shots.Select(shot => new ClientShootShot
                {
                    Prompt = shot.Prompt,
                    PromptPath = shot.PromptPath,
                    ReferencePaths = shot.References,
                    AspectRatio = shot.AspectRatio,
                    CameraAngle = shot.CameraAngle ?? ""
                }).ToList(),
                OutfitSubmission = null,
                CaptureLook = prepared.Capture,
                WearingRole = prepared.WearingRole,
                BaseLayer = prepared.BaseLayer,
                TargetPaths = [.. targets],
                CompleteOutfitTarget = false,
                LookBoardTarget = false,
                WhiteBoardTarget = false,
                HidePrivateStyleInputs = false,
                IdentityLook = false,
                InputGroups = actualInputGroups
            }
        };
        // The caller receives the record already in the Queued status.
        return record;
    }

    /// <summary>
    /// This is an async void event handler, so exceptions thrown after the first await are not
    /// returned to any caller. Provider context is reloaded only after the dialog's task completes.
    /// </summary>
    private async void OnPhotoFinish(object sender, RoutedEventArgs e)
    {
        await PhotoFinishDialog.ShowAsync(XamlRoot);
        ViewModel.ReloadProviderContext();
    }

    /// <summary>
    /// The base URL is taken from the environment variable first, then from settings, then from the
    /// built-in default.
    /// </summary>
    private static string StyleListBaseUrl =>
        Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
        ?? Services.Settings.CloudBaseUrl
        ?? "https://cloud.example:18444/cloud";

    /// <summary>
    /// A cache entry counts as fresh only for the same token and URL and for under three minutes.
    /// An entry written 2 minutes 59 seconds ago is reused; one written 3 minutes ago is not.
    /// </summary>
    private static bool StyleListCacheFresh(
        (string Token, string BaseUrl, DateTimeOffset At, List<StyleLibraryStyle> Private, List<PublicStyle> Public) cache,
        string token,
        string url) =>
        cache.Token == token
        && cache.BaseUrl == url
        && DateTimeOffset.UtcNow - cache.At < TimeSpan.FromMinutes(3);

    /// <summary>后台静默拉公共/私有风格列表进缓存，后续直接命中结果。</summary>
    private async Task PrefetchStyleListsAsync()
    {
        // Every failure is caught and logged, so a background prefetch never throws to its caller.
        try
        {
            var token = Services.Settings.CloudAccountToken;
            if (string.IsNullOrWhiteSpace(token)) return;
            var url = StyleListBaseUrl;
            // This cheap check skips building a client when a fresh cache entry exists.
            if (_styleListCache is { } c && StyleListCacheFresh(c, token, url)) return;

            var client = new CloudStyleLibraryClient(
                Services.HttpClient, url, token,
                Path.Combine(AppPaths.RootDirectory, "style-library-cache"));
            // No cancellation token is used here, so a prefetch runs to completion once it has
            // started.
            var lists = await LoadStyleListsCachedAsync(client, token, url, CancellationToken.None);
            // A log line is written only when at least one list has entries.
            if (lists.Private.Count > 0 || lists.Public.Count > 0)
                Services.Logger.Write($"风格库预读完成：私有 {lists.Private.Count}，公共 {lists.Public.Count}。");
        }
        catch (Exception ex)
        {
            Services.Logger.Write("风格库预读失败：" + ex.Message);
        }
    }

    private async Task<(List<StyleLibraryStyle> Private, List<PublicStyle> Public)> LoadStyleListsCachedAsync(
        CloudStyleLibraryClient client, string token, string url, CancellationToken ct)
    {
        // This fast path runs without taking the gate.
        if (_styleListCache is { } hit && StyleListCacheFresh(hit, token, url))
            return (hit.Private, hit.Public);

        // The check is repeated after acquiring the gate because another caller may have filled
        // the cache while this one was waiting.
        await StyleListGate.WaitAsync(ct);
        try
        {
            if (_styleListCache is { } hit2 && StyleListCacheFresh(hit2, token, url))
                return (hit2.Private, hit2.Public);

            var isAdmin = CloudAdmin.IsSignedInAsAdmin(Services.Settings);
            // Both requests start before either is awaited, so they run concurrently.
            var privateTask = client.ListTilesAsync(ct);
            var publicTask = FetchAdminPublicAsync();
            // Admin accounts use the admin public listing; other accounts use the regular one.
            Task<List<PublicStyle>> FetchAdminPublicAsync() =>
                isAdmin
                    ? client.ListPublicAdminAsync(ct)
                    : client.ListPublicAsync(ct);

            List<StyleLibraryStyle> privateAll;
            // Cancellation is rethrown. Any other failure is logged and yields an empty list, so
            // one failing list does not discard the other.
            try { privateAll = await privateTask; }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Services.Logger.Write("私有风格读取失败：" + ex.Message);
                privateAll = new List<StyleLibraryStyle>();
            }

            var publicStyles = new List<PublicStyle>();
            try { publicStyles = await publicTask; }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Services.Logger.Write("公共风格读取失败：" + ex.Message);
            }

            // The result is cached even when one or both lists are empty, so retries wait until
            // the entry is three minutes old.
            _styleListCache = (token, url, DateTimeOffset.UtcNow, privateAll, publicStyles);
            return (privateAll, publicStyles);
        }
        finally
        {
            // Releasing the gate in finally frees it even after cancellation or an exception.
            StyleListGate.Release();
        }
    }

    /// <summary>
    /// Returns null when no account token is set. The URL precedence and the cache directory match
    /// those used by the style list prefetch.
    /// </summary>
    private CloudStyleLibraryClient? CreateStyleShootClient()
    {
        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token))
            return null;
        var url = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
                 ?? Services.Settings.CloudBaseUrl
                 ?? "https://cloud.example:18444/cloud";
        var cacheDir = Path.Combine(AppPaths.RootDirectory, "style-library-cache");
        return new CloudStyleLibraryClient(Services.HttpClient, url, token, cacheDir);
    }
}
