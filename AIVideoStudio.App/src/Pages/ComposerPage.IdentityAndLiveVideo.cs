using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Windows.UI;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private string[] PhotoIdentityReferencePaths()
    {
        IEnumerable<string> references = ViewModel.StyleReferenceImages
            .Select(item => item.Path)
            .Concat(ViewModel.ReferenceBatchSelectedPaths);

        // 买家秀拍照场景的固定动作图也算作摄影参考。
        BuyerShowPending? buyerShow = ViewModel.PendingBuyerShow;
        // Fixed action images count as photography references only for a pending buyer-show in
        // "photo" scene mode. Any other scene mode adds nothing.
        IReadOnlyList<string> fixedActionPaths = buyerShow is { SceneMode: "photo" }
            ? ViewModel.BuyerShowFixedActionPaths ?? Array.Empty<string>()
            : Array.Empty<string>();

        // Missing files are dropped, and duplicates are removed ignoring case. For example,
        // "A.jpg" and "a.jpg" become one entry, so a reference is never face-checked or counted
        // twice.
        return references
            .Concat(fixedActionPaths)
            .Where(File.Exists)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private async Task<bool> EnsurePhotoIdentityForSubmitAsync(CancellationToken cancellationToken)
    {
        // Both flags are reset on every submit, so a headless or covered-face result from an
        // earlier attempt never carries over.
        _plainPhotoHeadless = false;
        _photoIdentityFaceMayBeCovered = false;
        // Non-image tasks and product-only photos need no model identity, so they pass straight
        // through.
        if (!ViewModel.IsImageTask || ViewModel.IsProductPhoto)
        {
            return true;
        }

        // Mode 2 (reuse the photography-reference person) discards any chosen look, library model
        // and appearance image. This leaves the reference photos as the only identity source.
        if (ViewModel.ImageIdentityModeIndex == 2)
        {
            _identityLookPreview = null;
            _styleIdentityModel = null;
            ViewModel.SetIdentityLookActive(false);
            if (ViewModel.HasAppearanceImage)
            {
                ViewModel.ClearAppearanceImage();
            }
        }

        // Mode 3 (random model) skips every face check, and the task draws its own random profile.
        if (ViewModel.ImageIdentityModeIndex == 3)
        {
            _identityLookPreview = null;
            _styleIdentityModel = null;
            ViewModel.SetIdentityLookActive(false);
            if (ViewModel.HasAppearanceImage)
            {
                ViewModel.ClearAppearanceImage();
            }
            Services.Logger.Write("随机模特：跳过身份图检查，按任务随机档案出图。");
            return true;
        }

        if (ViewModel.HasPhotoStyleReference)
        {
            // With a style reference, mode 2 falls back to mode 0, so the automatic face check
            // below applies instead.
            if (ViewModel.ImageIdentityModeIndex == 2)
            {
                ViewModel.ImageIdentityModeIndex = 0;
            }

            if (ViewModel.ImageIdentityModeIndex == 1)
            {
                // An existing appearance image is enough here. The model picker opens only when
                // there is none.
                return ViewModel.HasAppearanceImage || await PickStyleIdentityModelAsync(cancellationToken);
            }

            IReadOnlyList<string> stylePaths = ViewModel.AllImagePaths;
            if (stylePaths.Count == 0)
            {
                return true;
            }

            // This check must stay before MaterialsHaveFaceAsync. That method returns true when no
            // locator exists, which would let a faceless style shoot through without an identity.
            if (HeadCrop.Faces == null)
            {
                Services.Logger.Write("按风格拍摄：人脸检测不可用，要求选择模特身份。");
                return await PickStyleIdentityModelAsync(cancellationToken);
            }

            if (await MaterialsHaveFaceAsync(stylePaths, cancellationToken))
            {
                return true;
            }

            return await PickStyleIdentityModelAsync(cancellationToken);
        }

        if (ViewModel.ImageIdentityModeIndex == 2)
        {
            string[] photographyPaths = PhotoIdentityReferencePaths();
            if (photographyPaths.Length == 0)
            {
                Services.Logger.Write("沿用摄影参考人物：没有摄影参考图，已阻止提交。");
                App.ViewModel.StatusBar = "已选择沿用摄影参考人物，请先添加摄影参考图。";
                return false;
            }

            // If the references show no detectable face, a visible head is tried next. A head
            // found this way becomes the identity and switches the mode to 1. If no head is found,
            // the shoot goes on headless rather than being blocked.
            if (!await MaterialsHaveFaceAsync(photographyPaths, cancellationToken))
            {
                var (headPath, faceMayBeCovered) = await ResolveReferenceHeadAsync(
                    photographyPaths,
                    "photo-head-" + Guid.NewGuid().ToString("N"),
                    cancellationToken,
                    "拍照片页",
                    false);
                if (headPath != null)
                {
                    ViewModel.SetAppearanceImagePath(headPath, "摄影参考头部", null);
                    ViewModel.ImageIdentityModeIndex = 1;
                    _photoIdentityFaceMayBeCovered = faceMayBeCovered;
                    RefreshPhotoGallery();
                    App.ViewModel.StatusBar = "摄影参考没有检测到清晰人脸，但参考图有可见头部，已保留头部作为身份。";
                    Services.Logger.Write("拍照片页：沿用摄影参考人物时人脸检测失败，但视觉判定有可见头部，已用参考图头部作为身份。");
                    return true;
                }

                _plainPhotoHeadless = true;
                Services.Logger.Write("沿用摄影参考人物：摄影参考没有检测到人脸或可见头部，按无脸拍摄继续。");
                App.ViewModel.StatusBar = "摄影参考没有检测到人脸或可见头部，按无脸拍摄继续。";
                return true;
            }

            return true;
        }

        if (ViewModel.ImageIdentityModeIndex != 0)
        {
            return true;
        }

        // A reference batch brings its own identities, so no single identity is resolved here.
        if (ViewModel.HasReferenceBatch)
        {
            return true;
        }

        IReadOnlyList<string> productPaths = ViewModel.AllImagePaths;
        if (productPaths.Count == 0)
        {
            return true;
        }

        if (await MaterialsHaveFaceAsync(productPaths, cancellationToken))
        {
            return true;
        }

        // 商品图没有人物：尝试从摄影参考里取身份。
        string[] existingPhotography = PhotoIdentityReferencePaths().Where(File.Exists).ToArray();
        // The && short-circuits, so face detection never runs on an empty reference list.
        bool photographyHasFace = existingPhotography.Length != 0
            && await MaterialsHaveFaceAsync(existingPhotography, cancellationToken);

        if (photographyHasFace)
        {
            // When replicating poses from more than one reference, each reference serves as the
            // identity for its own shot. Any single appearance image is cleared so it cannot
            // override them.
            if (ViewModel.ImageReplicatePose && existingPhotography.Length > 1)
            {
                ViewModel.SetAppearanceImagePath(null, null, null);
                ViewModel.ImageIdentityModeIndex = 0;
                RefreshPhotoGallery();
                App.ViewModel.StatusBar = $"复刻动作：{existingPhotography.Length} 张摄影参考将各自作为对应镜头的身份。";
                Services.Logger.Write($"拍照片页：复刻动作使用 {existingPhotography.Length} 张摄影参考，逐张取身份，不生成单一形象图。");
                return true;
            }

            // The combined check above may succeed while every single-path check below fails, for
            // example when detection is flaky. In that case the first reference is used as the
            // fallback.
            string? identitySource = null;
            foreach (string path in existingPhotography)
            {
                if (await MaterialsHaveFaceAsync(new[] { path }, cancellationToken))
                {
                    identitySource = path;
                    break;
                }
            }
            identitySource ??= existingPhotography[0];

            // If no face-only crop can be produced (null), the whole reference image becomes the
            // identity.
            string faceOnly = HeadCrop.DeriveFaceOnly(
                identitySource,
                Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
                Services.Logger.Write,
                null) ?? identitySource;
            ViewModel.SetAppearanceImagePath(faceOnly, "摄影参考模特", null);
            ViewModel.ImageIdentityModeIndex = 1;
            RefreshPhotoGallery();
            App.ViewModel.StatusBar = "商品图没有人物，已沿用摄影参考模特作为唯一身份。";
            return true;
        }

        // Even without a detectable face, a visible head in a reference is kept as the identity
        // before falling back to a headless shoot.
        if (existingPhotography.Length != 0)
        {
            var (headPath, faceMayBeCovered) = await ResolveReferenceHeadAsync(
                existingPhotography,
                "photo-head-" + Guid.NewGuid().ToString("N"),
                cancellationToken,
                "拍照片页",
                false);
            if (headPath != null)
            {
                ViewModel.SetAppearanceImagePath(headPath, "摄影参考头部", null);
                ViewModel.ImageIdentityModeIndex = 1;
                _photoIdentityFaceMayBeCovered = faceMayBeCovered;
                RefreshPhotoGallery();
                App.ViewModel.StatusBar = "商品图没有人物，参考图有可见头部，已用参考图头部作为身份。";
                Services.Logger.Write("拍照片页：商品图和摄影参考都没有检测到人脸，但参考图仍有可见头部，已保留头部作为身份。");
                return true;
            }
        }

        // The log lists the reference file names, or "无" when there are none, so a headless result
        // can be traced back to its inputs.
        string referenceNames = existingPhotography.Length == 0
            ? "无"
            : string.Join("、", existingPhotography.Select(path => Path.GetFileName(path)));
        Services.Logger.Write("拍照片页：商品图和摄影参考都没有人物，按无人像拍摄继续（参考：" + referenceNames + "）。");
        _plainPhotoHeadless = true;
        return true;
    }

    private async Task<StyleBatchIdentityPlan?> PrepareStyleBatchIdentityAsync(
        IReadOnlyList<PhotoBatchUnit> units,
        CatalogPhotoBatchSettings settings,
        CancellationToken cancellationToken)
    {
        // An appearance path counts only if it is non-blank and the file still exists on disk.
        string? appearancePath = ViewModel.HasAppearanceImage
            && !string.IsNullOrWhiteSpace(ViewModel.AppearanceImage.Path)
            && File.Exists(ViewModel.AppearanceImage.Path)
                ? ViewModel.AppearanceImage.Path
                : null;
        // An appearance image with no look preview applies to every unit, so the plan covers
        // units.Count.
        if (appearancePath != null && _identityLookPreview == null)
        {
            return new StyleBatchIdentityPlan(appearancePath, null, null, units.Count);
        }

        bool hasSpecifiedAppearance = settings.Photo.IdentitySource == ModelPhotoIdentitySource.Specified
            && !string.IsNullOrWhiteSpace(settings.Photo.AppearancePath)
            && File.Exists(settings.Photo.AppearancePath);
        // A suggested headless style shoot yields an empty plan. An explicit specified appearance
        // or an active look overrides this suggestion.
        if (_styleShootSuggestedHeadless && !hasSpecifiedAppearance && _identityLookPreview == null)
        {
            return new StyleBatchIdentityPlan(null, null, null, 0);
        }

        // Batch mode has no per-unit photography reference, so that source is treated as Auto.
        ModelPhotoIdentitySource identitySource = settings.Photo.IdentitySource == ModelPhotoIdentitySource.PhotographyReference
            ? ModelPhotoIdentitySource.Auto
            : settings.Photo.IdentitySource;
        if (identitySource == ModelPhotoIdentitySource.Specified)
        {
            if (!string.IsNullOrWhiteSpace(settings.Photo.AppearancePath) && File.Exists(settings.Photo.AppearancePath))
            {
                // A valid specified appearance is already carried in the settings, so no fallback
                // identity is needed and the count is 0.
                return new StyleBatchIdentityPlan(null, null, null, 0);
            }

            Services.Logger.Write("按风格批量拍摄：指定模特身份缺失，弹出模特库选择身份。");
            App.ViewModel.StatusBar = "批量按风格拍摄需要指定模特身份，请选择模特。";
            var specified = await PickStyleBatchFallbackModelAsync(cancellationToken);
            // Returns null when the picker is cancelled or yields no usable identity. A null plan
            // means the batch is not submitted.
            return specified is not { } picked
                ? null
                : new StyleBatchIdentityPlan(picked.IdentityPath, picked.ModelName, picked.Model?.ModelId, units.Count);
        }

        int missing = 0;
        foreach (PhotoBatchUnit unit in units)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only the first 6 images of each unit are checked, which bounds detection cost. Units
            // with no images are not counted as missing.
            string[] targets = unit.Paths.Take(6).ToArray();
            if (targets.Length == 0)
            {
                continue;
            }

            bool hasIdentity = await Task.Run(
                () => ModelPhotoBatchSettings.FindOutfitIdentity(targets) != null,
                cancellationToken).ConfigureAwait(true);
            if (!hasIdentity)
            {
                missing++;
            }
        }

        if (missing == 0)
        {
            return new StyleBatchIdentityPlan(null, null, null, 0);
        }

        Services.Logger.Write($"按风格批量拍摄：{missing}/{units.Count} 个任务的商品图没有人物，弹出模特库选择身份。");
        App.ViewModel.StatusBar = $"{missing} 个任务的商品图没有人物，请选择模特作为这些任务的唯一身份。";
        var fallback = await PickStyleBatchFallbackModelAsync(cancellationToken);
        return fallback is not { } chosen
            ? null
            : new StyleBatchIdentityPlan(chosen.IdentityPath, chosen.ModelName, chosen.Model?.ModelId, missing);
    }

    private async Task<(LibraryModel? Model, string IdentityPath, string? ModelName)?> PickStyleBatchFallbackModelAsync(CancellationToken cancellationToken)
    {
        ModelLibraryPage.ModelLibraryPickResult? selected = await ModelIdentityLookPicker.PickAsync(XamlRoot, false, "选择模特或妆发图");
        if (selected == null)
        {
            App.ViewModel.StatusBar = "已取消批量按风格拍摄：没有选择模特。";
            ViewModel.SubmitNotice = "已取消：没有选择模特身份。";
            Services.Logger.Write("按风格批量拍摄：用户取消模特库选择，批次未提交。");
            return null;
        }

        ModelGroomingPreview? look = selected.Look;
        if (look != null)
        {
            // A look takes priority. It clears any library model and becomes the appearance image
            // for the whole batch.
            _identityLookPreview = look;
            _styleIdentityModel = null;
            ViewModel.SetIdentityLookActive(true);
            ViewModel.ImageIdentityModeIndex = 1;
            ViewModel.SetAppearanceImagePath(
                look.Path,
                string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : look.ModelName + " · 妆发图",
                selected.Model?.Gender);
            Services.Logger.Write("按风格批量拍摄：已选择妆发 Look「" + look.ModelName + "」，整批使用该妆容。");
            return (selected.Model, look.Path, look.ModelName);
        }

        // A six-view pick is already an identity image. Other picks are resolved through the model
        // library.
        string identityPath = selected.SixView
            ? selected.Path
            : await ResolveModelIdentityPathAsync(selected.Model, selected.Path, cancellationToken);
        if (string.IsNullOrWhiteSpace(identityPath) || !File.Exists(identityPath))
        {
            App.ViewModel.StatusBar = "选择的模特没有可用身份图，批次未提交。";
            ViewModel.SubmitNotice = "已取消：选择的模特没有可用身份图。";
            Services.Logger.Write("按风格批量拍摄：所选模特没有可用身份图，批次未提交。");
            return null;
        }

        _styleIdentityModel = selected.Model;
        Services.Logger.Write("按风格批量拍摄：已选择模特「" + selected.Model.Name + "」作为无人物商品身份。");
        return (selected.Model, identityPath, selected.Model.Name);
    }

#if false // second copy: the model library button (Connect 56) takes a look through OnPickLibraryModel
    private async void OnPickLookIdentity(object sender, RoutedEventArgs e)
    {
        try
        {
            ModelGroomingPreview? look = await ModelLibraryPage.PickLookAsync(XamlRoot);
            if (look == null)
            {
                return;
            }

            _identityLookPreview = look;
            _styleIdentityModel = null;
            ViewModel.SetIdentityLookActive(true);
            ViewModel.ImageIdentityModeIndex = 1;
            ViewModel.SetAppearanceImagePath(
                look.Path,
                string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : look.ModelName + " · 妆发图",
                null);
            RefreshPhotoGallery();
            App.ViewModel.StatusBar = "已选择模特妆发图；本次拍照直接使用这张图的脸、发型和妆容。";
        }
        catch (Exception ex)
        {
            Services.Logger.Write("选择妆发图失败：" + ex);
            App.ViewModel.StatusBar = "选择妆发图失败：" + ex.Message;
        }
    }
#endif

#if false // second copy: the video model library button (Connect 308) takes a look through OnPickVideoLibraryIdentity
    private async void OnPickVideoLookIdentity(object sender, RoutedEventArgs e)
    {
        try
        {
            ModelGroomingPreview? look = await ModelLibraryPage.PickLookAsync(XamlRoot);
            // The look is applied only when the video uses a single identity. Otherwise the pick
            // is discarded.
            if (look == null || !ViewModel.VideoIdentityIsSingle)
            {
                return;
            }

            _identityLookPreview = look;
            ViewModel.VideoIdentityIndex = 1;
            ViewModel.SetAppearanceImagePath(
                look.Path,
                string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : look.ModelName + " · 妆发图",
                null);
            App.ViewModel.StatusBar = "已选择模特妆发图作为视频人物参考。";
        }
        catch (Exception ex)
        {
            Services.Logger.Write("选择视频妆发图失败：" + ex);
            App.ViewModel.StatusBar = "选择妆发图失败：" + ex.Message;
        }
    }
#endif

    private async Task<bool> PickStyleIdentityModelAsync(CancellationToken cancellationToken = default)
    {
        Services.Logger.Write("按风格拍摄：服装图没有人物，弹出模特库选择身份。");
        App.ViewModel.StatusBar = "服装图没有人物，请选择模特作为唯一身份。";
        // Returns false on cancel or when neither a look nor a model comes back, and the caller
        // then blocks the submit.
        ModelLibraryPage.ModelLibraryPickResult? picked = await ModelLibraryPage.PickIdentityAsync(XamlRoot, true);
        if (picked == null)
        {
            App.ViewModel.StatusBar = "已取消提交：没有选择模特。";
            return false;
        }

        ModelGroomingPreview? look = picked.Look;
        if (look != null)
        {
            _identityLookPreview = look;
            _styleIdentityModel = null;
            ViewModel.SetIdentityLookActive(true);
            ViewModel.ImageIdentityModeIndex = 1;
            ViewModel.SetAppearanceImagePath(
                look.Path,
                string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : look.ModelName + " · 妆发图",
                picked.Model?.Gender);
            RefreshPhotoGallery();
            App.ViewModel.StatusBar = "已选用模特妆发图，本次直接使用其脸、发型和妆容。";
            return true;
        }

        LibraryModel? model = picked.Model;
        if (model == null)
        {
            return false;
        }

        _styleIdentityModel = model;
        _identityLookPreview = null;
        ViewModel.SetIdentityLookActive(true);
        ViewModel.ImageIdentityModeIndex = 1;
        // The picked photo is shown first. It is replaced below once the resolved identity image,
        // if any, is available.
        ViewModel.SetAppearanceImagePath(picked.Path, model.Name, model.Gender);
        RefreshPhotoGallery();

        string identityPath = picked.SixView
            ? picked.Path
            : await ResolveModelIdentityPathAsync(model, picked.Path, cancellationToken);
        if (!string.IsNullOrWhiteSpace(identityPath))
        {
            ViewModel.SetAppearanceImagePath(identityPath, model.Name, model.Gender);
        }

        // Grooming sync failures are only logged and never block the pick. It runs without
        // cancellation.
        await SyncModelGroomingAsync(model);
        RefreshPhotoGallery();
        App.ViewModel.StatusBar = "已选用模特「" + model.Name + "」，本次以她为唯一身份。";
        return true;
    }

    private static async Task SyncModelGroomingAsync(LibraryModel model)
    {
        CloudModelLibraryClient? client = CreateModelClient();
        if (client == null)
        {
            return;
        }

        try
        {
            await ModelGroomingStore.SyncAsync(client, model, Services.Logger.Write, CancellationToken.None);
            await ModelGroomingPreviewStore.SyncAsync(client, model, Services.Logger.Write, CancellationToken.None);
        }
        catch (Exception ex)
        {
            Services.Logger.Write("模特妆发：选择模特时同步失败：" + ex.Message);
        }
    }

    private static async Task<string> ResolveModelIdentityPathAsync(LibraryModel model, string modelPhotoPath, CancellationToken cancellationToken)
    {
        CloudModelLibraryClient? client = CreateModelClient();
        if (client == null)
        {
            // Without a cloud account the model photo itself is the identity. A null path becomes
            // "".
            return modelPhotoPath ?? "";
        }

        try
        {
            return await ModelLibraryIdentity.ResolveAsync(client, model, modelPhotoPath, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so it is not swallowed by the fallback below.
            throw;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("身份图准备失败，回退模特原图：" + ex.Message);
            // On failure the original photo is used only if it exists. Otherwise "" is returned,
            // which callers treat as having no identity.
            return !string.IsNullOrWhiteSpace(modelPhotoPath) && File.Exists(modelPhotoPath) ? modelPhotoPath : "";
        }
    }

    private static CloudModelLibraryClient? CreateModelClient()
    {
        string? token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            return null;
        }

        // The environment variable takes precedence over the saved setting, which takes precedence
        // over the built-in default.
        string baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
            ?? Services.Settings.CloudBaseUrl
            ?? "https://service.example:18444/cloud";
        return new CloudModelLibraryClient(
            Services.HttpClient,
            baseUrl,
            token,
            Path.Combine(AppPaths.RootDirectory, "model-cache"));
    }

    /// <summary>
    /// With no locator available, every image is treated as having a face.
    /// </summary>
    private static async Task<bool> MaterialsHaveFaceAsync(IReadOnlyList<string> paths, CancellationToken cancellationToken)
    {
        IFaceBoxLocator? locator = HeadCrop.Faces;
        if (locator == null)
        {
            return true;
        }

        // 人脸检测偶尔首次失败，最多重试 3 次。
        for (int attempt = 0; attempt < 3; attempt++)
        {
            bool found = await Task.Run(() =>
            {
                foreach (string path in paths)
                {
                    try
                    {
                        if (locator.Locate(path).Count > 0)
                        {
                            return true;
                        }
                    }
                    catch
                    {
                    }
                }
                return false;
            }, cancellationToken);
            if (found)
            {
                return true;
            }

            if (attempt < 2)
            {
                await Task.Delay(150, cancellationToken);
            }
        }

        return false;
    }

    private async void OnPickLiveVideoReferences(object sender, RoutedEventArgs e)
    {
        if (!LiveVideo.CanAdd)
        {
            await AppDialogs.ShowInfoAsync("参考图已满", "最多 5 张，请先移除不需要的图片。", null, null);
            return;
        }

        IReadOnlyList<string> picked = await FilePickerHelpers.PickImagesAsync(WindowHandle);
        if (picked.Count == 0)
        {
            return;
        }

        int added = LiveVideo.AddPaths(picked);
        QueueWorkspaceResize();
        // AddPaths returns how many images were accepted under the 5-image cap. A shortfall means
        // some selected images were dropped.
        if (added < picked.Count)
        {
            await AppDialogs.ShowInfoAsync("部分图片没有加入", "最多 5 张，多选的图片没有全部加入。", null, null);
        }
    }

    private void OnRemoveLiveVideoReference(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: LiveVideoReference reference })
        {
            LiveVideo.Remove(reference);
            QueueWorkspaceResize();
        }
    }

    private void OnSelectLiveVideoReference(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: LiveVideoReference reference })
        {
            LiveVideo.Select(reference);
        }
    }

    private void OnZoomLiveVideoReference(object sender, DoubleTappedRoutedEventArgs e)
    {
        ZoomWorkspaceImage(LiveVideo.PreviewPath, e);
    }

    private async void OnLiveVideoSubmit(object sender, RoutedEventArgs e)
    {
        // This guard stops a second click from submitting twice while the confirm dialog or
        // enqueue is still pending.
        if (_liveVideoSubmitting)
        {
            return;
        }

        _liveVideoSubmitting = true;
        try
        {
            await SubmitLiveVideoAsync();
        }
        finally
        {
            _liveVideoSubmitting = false;
        }
    }

    private async Task SubmitLiveVideoAsync()
    {
        List<string> references = LiveVideo.References.Select(item => item.Path).ToList();
        if (references.Count == 0)
        {
            await AppDialogs.ShowInfoAsync("还没有参考图片", "先选择 1–5 张参考图，建议用手机拍的照片。", null, null);
            return;
        }

        List<string> products = ViewModel.VideoSources
            .Select(tile => tile.Path)
            .Where(File.Exists)
            .ToList();
        if (products.Count == 0)
        {
            await AppDialogs.ShowInfoAsync("缺少商品照片", "先在 01 卡片里添加至少一张穿搭/商品照片。", null, null);
            return;
        }

        // The identity is sent only when the video uses a specified model. Otherwise it is null.
        string? identity = ViewModel.VideoUsesSpecifiedModel ? ViewModel.AppearanceImage.Path : null;

        // 每条 500 分。
        decimal unitYuan = 5m;
        // The charge is 500 fen per reference, converted to yuan. For example, 3 references give
        // 1500 / 100 = ¥15.00.
        decimal totalYuan = references.Count * 500 / 100m;
        bool confirmed = await AppDialogs.ConfirmAsync(
            "生成 LIVE 视频",
            $"共 {references.Count} 条，每条 ¥{unitYuan:0.00}，合计 ¥{totalYuan:0.00}。\n"
                + "各条会并发生成；提交后进入任务列表，可以继续做别的事。",
            "生成",
            "取消",
            false,
            null,
            null);
        if (!confirmed)
        {
            return;
        }

        var job = new JobRecord
        {
            Id = Guid.NewGuid().ToString("N"),
            TaskKind = JobTaskKind.LiveVideo,
            Status = JobStatus.Queued,
            StatusDetail = "等待生成",
            CreatedAt = DateTimeOffset.Now,
            Title = $"Live视频生成-{DateTimeOffset.Now:MM-dd HH:mm}",
            LiveVideo = new LiveVideoSpec
            {
                ReferencePaths = references,
                ProductPaths = products.ToList(),
                IdentityPath = identity,
            },
        };

        SubmissionFeedbackViewModel? feedback = ViewModel.BeginClientShootFeedback(job.Title);
        if (feedback != null)
        {
            ViewModel.RegisterClientShootFeedback(job.Id, feedback);
        }

        App.ViewModel.EnqueueLiveVideo(job);
        string notice = $"共 {references.Count} 条，合计 ¥{totalYuan:0.00}，已加入生成队列；"
            + "可在「任务历史」查看进度，完成后自动下载。";
        App.ViewModel.StatusBar = $"已提交 {references.Count} 条 LIVE：{job.Title}";
        // When there is no feedback panel, the submission is completed right away with the notice.
        // Otherwise the registered feedback completes it later.
        if (feedback == null)
        {
            ViewModel.CompleteClientShootSubmission(notice, null);
        }
    }
}
