/*
 * This part of the composer page does three jobs: it copies a chosen background image into the
 * app's own folder, decides whether a style shoot can go through the V2 pipeline, and wires up the
 * video workspace controls. TrySubmitStyleShootV2Async returns false for every unsupported case
 * before anything is enqueued, so the caller can run the older path instead. It returns true once
 * the submission is handled, either enqueued or matched to an existing job. The video handlers
 * turn RadioButton tags into view-model indices. UpdateVideoReferencePlayer keeps the reference
 * player in step with view-model property changes and the player's Loaded event, using
 * _playingReferencePath and a generation counter as shared state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Platform.StyleShootV2;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Windowing;
using MicaKind = Microsoft.UI.Composition.SystemBackdrops.MicaKind;
using MicaController = Microsoft.UI.Composition.SystemBackdrops.MicaController;
using Microsoft.UI.Xaml.Navigation;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Copies the image into a "backgrounds" folder under AppPaths.RootDirectory. The file name is
    /// the first 16 characters of VideoSceneEdit.Hash of the full path plus the lowercased
    /// extension, so "Room.PNG" becomes "&lt;16 chars&gt;.png". When a file with that name already
    /// exists it is returned without copying again.
    /// </summary>
    private static string PersistBackgroundImage(string source)
    {
        try
        {
            var full = Path.GetFullPath(source);
            var backgrounds = Path.Combine(AppPaths.RootDirectory, "backgrounds");
            Directory.CreateDirectory(backgrounds);
            var hash = VideoSceneEdit.Hash(full);
            var ext = Path.GetExtension(full);
            // Keeps an extension on the copied name when the source has none.
            if (string.IsNullOrWhiteSpace(ext)) ext = ".jpg";
            var canonical = Path.Combine(backgrounds, hash[..16] + ext.ToLowerInvariant());
            if (!File.Exists(canonical)) File.Copy(full, canonical, overwrite: true);
            return canonical;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("背景图保存到本地失败，继续使用原路径：" + ex.Message);
            // Any failure, such as a missing source, an IO error or a hash shorter than 16
            // characters, is logged, and the original path is returned so the caller still gets a
            // usable string.
            return source;
        }
    }

    private void OnClearSceneEdit(object? sender, RoutedEventArgs e) => ViewModel.ClearSceneEdit();

    /// <summary>
    /// Checks cheap gates in order: headless style, count, the prepared style record, a live
    /// Public/Private style and a body reference. It then loads catalog evidence, resolves identity
    /// and the target plan, builds companions and background, and asks the preparer for a job.
    /// Every false return happens before anything is enqueued. A true return means the status bar
    /// and feedback were already completed here.
    /// </summary>
    private async Task<bool> TrySubmitStyleShootV2Async(
        CloudStyleLibraryClient client, ComposerViewModel viewModel, StyleShootSelection selection,
        IReadOnlyList<string> targets, string? modelPath, string? outfitPerson,
        IReadOnlyList<string> userBackgroundPaths, string? makeupPath, string? makeupDescription,
        bool headless, bool completeOutfit, bool lookBoard, bool whiteBoard, int count,
        string jobId, string title, CatalogGenerationSource catalogSource, bool hidePrivateStyleInputs, string? publicStylePreview,
        IReadOnlyList<string> selectedAccessoryPaths, IReadOnlyList<SelectedAccessoryImage> selectedAccessories,
        SubmissionFeedbackViewModel feedback, CancellationToken cancellationToken,
        string? randomIdentityProfile = null, string? randomIdentitySummary = null,
        string? randomIdentityGender = null, string? randomIdentitySeed = null, int randomGenderIndex = 0)
    {
        // Random-identity mode is on when the page's identity selector is at index 3 or when the
        // caller already passed a profile. It reads the page's ViewModel, not the viewModel
        // parameter.
        var randomIdentity = ViewModel.ImageIdentityModeIndex == 3
                             || !string.IsNullOrWhiteSpace(randomIdentityProfile);
        if (headless)
        {
            Services.Logger.Write("拍照片页V2：风格为 headless，回退旧链路。");
            return false;
        }

        // Up to 10 images stay on V2; 11 or more fall back.
        if (count > 10)
        {
            Services.Logger.Write($"拍照片页V2：{count} 张超过 V2 上限，回退旧链路。");
            return false;
        }
        // Reads the field once into a local so the awaits below all work with the same prepared
        // record.
        var prepared = _styleShootPrepared;
        if (prepared == null)
        {
            Services.Logger.Write("拍照片页V2：没有完整的风格参考记录（可能是恢复的历史风格），回退旧链路。");
            return false;
        }
        if (selection.Public == null && selection.Private == null)
        {
            Services.Logger.Write("拍照片页V2：风格没有 live Public/Private 对象，回退旧链路。");
            return false;
        }
        if (!string.IsNullOrWhiteSpace(_styleShootBodyReferencePath))
        {
            Services.Logger.Write("拍照片页V2：输入带身体参考，V2 暂不支持，回退旧链路。");
            return false;
        }

        // 先取绑定商品的预览品类、适配证据与商品事实。
        var (catalogPreview, fit, catalogFacts) = await LoadCatalogEvidenceAsync(catalogSource, cancellationToken);
        var effectiveCategory = catalogPreview;

        // 随机模特：UI 明确选了性别就用它，否则按风格参考人物性别、品类和设置推断。
        string? resolvedGender = null;
        // A new random profile is built only when none was passed in, so a caller-supplied profile
        // is kept as is. Gender index 1 gives FEMALE and 2 gives MALE. Any other index lets
        // ResolveGender decide from the reference person's gender, the catalog category and the
        // settings gender.
        if (randomIdentity && string.IsNullOrWhiteSpace(randomIdentityProfile))
        {
            var gender = GarmentStylingPreferences.GetGender(Services.Settings);
            var selectedGenderIndex = randomGenderIndex;
            var selectedRandomGender = selectedGenderIndex switch
            {
                1 => "FEMALE",
                2 => "MALE",
                _ => null,
            };
            resolvedGender = selectedRandomGender
                             ?? RandomModelProfile.ResolveGender(selection.ReferencePersonGender, effectiveCategory, gender);
            var profile = RandomModelProfile.Create(jobId + "|random-identity", resolvedGender);
            randomIdentityProfile = profile.English;
            randomIdentitySummary = profile.Summary;
            randomIdentityGender = profile.Gender;
            randomIdentitySeed = profile.Seed;
        }

        // In random mode the identity stays an empty string and the check below is skipped.
        // Otherwise the model image is used, or the outfit person when there is no model image.
        var identity = randomIdentity ? "" : StyleShootV2IdentityResolver.Resolve(
            modelPath ?? outfitPerson, // 模特图优先
            null,
            message => Services.Logger.Write("拍照片页V2：" + message));
        if (!randomIdentity && string.IsNullOrWhiteSpace(identity))
        {
            Services.Logger.Write("拍照片页V2：没有身份来源，回退旧链路。");
            return false;
        }
        if (randomIdentity)
        {
            Services.Logger.Write("拍照片页V2：随机模特原生模式，无身份图（" + randomIdentitySummary + "）。");
        }

        var targetFacts = StyleShootV2TargetFactsResolver.FromFacts(catalogFacts, effectiveCategory);
        // A target counts as a complete look when any one of the complete-outfit, look-board or
        // white-board flags is set.
        var targetIsComplete = completeOutfit || lookBoard || whiteBoard;

        // 多目标、成套目标或目标角色不明时，先分析目标意图。
        var needsTargetModel = targets.Count > 1
                               || targetIsComplete
                               || targetFacts == null
                               || targetFacts.Role == "UNKNOWN";
        // The intent analyzer runs only when needsTargetModel is true; otherwise Build receives
        // null. For example, a single target with a known role and no complete-look flag skips the
        // analyzer call.
        TargetSetIntent? targetIntent = null;
        if (needsTargetModel)
        {
            targetIntent = await StyleShootV2TargetIntentAnalyzer.AnalyzeAsync(targets,
                message => Services.Logger.Write("拍照片页V2：" + message), cancellationToken);
        }
        var plan = StyleShootV2TargetPlanBuilder.Build(
            targets, targetIsComplete, targetIntent, targetFacts?.Role, targetFacts?.Category, targetFacts?.Description);
        if (!plan.Supported)
        {
            Services.Logger.Write("拍照片页V2：目标不支持（" + plan.UnsupportedReason + "），回退旧链路。");
            return false;
        }
        // When the plan carries a LOOK path, makeupPath and makeupDescription are passed to the
        // preparer as null.
        if (plan.LookPath != null) Services.Logger.Write("拍照片页V2：目标含 LOOK，跳过风格库固定妆发。");

        // 用户明确选的配饰单图作为 V2 搭配件。A pick that is itself a target or already one of the plan's
        // companions is not added again.
        var userCompanions = selectedAccessories
            .Where(item => !string.Equals(item.Source, "product", StringComparison.OrdinalIgnoreCase))
            .Where(item => !targets.Any(target => SamePath(target, item.Path))
                && !(plan.Companions ?? []).Any(piece => string.Equals(piece.Path, item.Path, StringComparison.OrdinalIgnoreCase)))
            .Select(item => new StyleShootV2Companion(
                item.ItemId, item.Name, item.Category, item.Path,
                StyleShootV2CompanionSource.User, item.NameEnglish))
            .ToArray();
        // 其余显式选择的配饰无法映射到 V2 角色时走旧链路。
        var explicitSets = selectedAccessoryPaths.Where(CatalogPreset.IsResolvedAccessorySettingValue).ToArray();
        // This gate runs after userCompanions is built. Any selected accessory path that
        // IsResolvedAccessorySettingValue accepts sends the whole submission to the old path, and
        // the offending file names are logged.
        if (explicitSets.Length != 0)
        {
            Services.Logger.Write("拍照片页V2：显式选择的配饰无法映射到 V2 角色，回退旧链路：" + string.Join("、", explicitSets.Select(Path.GetFileName)));
            return false;
        }

        // 用户上传了背景就用用户背景，否则用风格自带背景。
        IReadOnlyList<string> declaredCharacters = userBackgroundPaths.Count > 0
            ? userBackgroundPaths : Array.Empty<string>();
        // The background source is chosen from whether the user supplied any background paths; the
        // same count decides whether the list and its label are passed below or left null.
        var backgroundKind = declaredCharacters.Count > 0
            ? StyleShootV2BackgroundSource.UserBackground
            : StyleShootV2BackgroundSource.Style;

        // This record exists only to compute the output directory; the job that is actually
        // enqueued comes back from the preparer.
        var submitJob = new JobRecord { Id = jobId, Title = title, ImageGenerationCount = count };
        var submitOutputDirectory = MediaOutputDirectories.ForClientShootTask(
            Services.ResolveOutputDirectory(), submitJob);

        // Arguments are positional. An empty companion list is passed as null, each submission
        // gets a fresh StyleShootV2RunCache, and PromptLock is null when no fit evidence was
        // loaded.
        var preparedV2 = await StyleShootV2ComposerPreparer.PrepareAsync(new StyleShootV2ComposerInput(
            client, viewModel, selection, prepared, plan, targets,
            identity, jobId, title, submitOutputDirectory, Services.JobStore.GetWorkDirectory(jobId),
            catalogSource, hidePrivateStyleInputs, publicStylePreview,
            declaredCharacters.Count > 0 ? declaredCharacters : null,
            declaredCharacters.Count > 0 ? "用户背景" : null,
            null, backgroundKind, 0, count, viewModel.BuildFramingPlan(count),
            viewModel.ImageAspectRatioValue, viewModel.ImageResolutionValue,
            viewModel.PhotoLineSetFor(PhotoCaptureMode.Both),
            userCompanions.Length is > 0 ? userCompanions : null, lookBoard, whiteBoard,
            plan.LookPath == null ? makeupPath : null, plan.LookPath == null ? makeupDescription : null,
            new StyleShootV2RunCache(),
            message => Services.Logger.Write("拍照片页V2：" + message),
            randomIdentityProfile, randomIdentitySummary, randomIdentityGender, randomIdentitySeed,
            fit?.PromptLock), cancellationToken);
        var job = preparedV2.Job;

        // A null job means the preparer found the inputs not ready. Its blocking reasons are
        // joined into the log line, and a generic text is used when the list is empty.
        if (job == null)
        {
            var why = preparedV2.Readiness.BlockingReasons.Count == 0
                ? "未准备完成"
                : string.Join("、", preparedV2.Readiness.BlockingReasons);
            Services.Logger.Write($"拍照片页V2：V2 不可拍（{why}），回退旧链路。");
            return false; // 旧路径零影响：什么都还没发生，调用方走 legacy
        }

        // A matching earlier job short-circuits only while it is still active or has really
        // succeeded. For example, with ImageGenerationCount 4 and only 3 output files still on
        // disk, the old job does not count as succeeded and a new one is enqueued. Existing jobs
        // in any other status also fall through to a new job.
        var existingV2 = ClientShootIdempotency.FindExisting(Services.JobList, job);
        if (existingV2 != null)
        {
            var existingV2Succeeded = existingV2.Status == JobStatus.Succeeded
                && !(existingV2.ImageOutputPaths.Count(File.Exists) < Math.Max(1, existingV2.ImageGenerationCount));
            if (existingV2.Status is JobStatus.Pending or JobStatus.Queued or JobStatus.Running or JobStatus.WaitingForApproval or JobStatus.Blocked
                || existingV2Succeeded)
            {
                var statusV2 = existingV2Succeeded
                    ? $"风格拍摄V2：相同输入已生成过（{existingV2.Id}）；如需重拍请先换素材或风格"
                    : $"风格拍摄V2：相同输入已有任务在处理（{existingV2.Id}）；请到任务历史查看";
                viewModel.CompleteClientShootSubmission(statusV2, feedback);
                App.ViewModel.StatusBar = statusV2;
                // Returns true so the caller does not fall back to the old path even though
                // nothing new was enqueued.
                return true;
            }
        }
        // Feedback is registered under job.Id before the job is enqueued.
        viewModel.RegisterClientShootFeedback(job.Id, feedback);
        App.ViewModel.EnqueueClientShoot(job);
        var status = $"风格拍摄V2 已入队：{job.ImageGenerationCount} 张";
        viewModel.CompleteClientShootSubmission(status, feedback);
        App.ViewModel.StatusBar = status;
        return true;
    }

    /// <summary>
    /// The checks run in order: the original-video case first, then a duration mismatch, then an
    /// over-length voice-over, and the generic text last. A 0.001-second tolerance applies. With
    /// actual 31.25 and reference 30, the hint reports an excess of 1.25 seconds. If either number
    /// cannot be read, the generic message is returned.
    /// </summary>
    private static string QuoteBlockedHint(bool original, bool matches, JsonElement actual, JsonElement reference)
    {
        if (original) return "解析原片后确认最终视频报价";
        if (!matches)
            return "最终视频报价需要先试听测时：配音时长不能超过参考视频。修改文案或音色后请重新试听并测时。";
        if (WorkflowJsonNumbers.TryGetDoubleSafe(actual, out var a)
            && WorkflowJsonNumbers.TryGetDoubleSafe(reference, out var r)
            && a > r + 0.001)
        {
            return $"最终视频报价要等测时合格：当前配音 {a:0.00} 秒 / 参考视频 {r:0.00} 秒，超出 {a - r:0.00} 秒。请缩短文案或换更快的音色后重新试听并测时。";
        }
        return "最终视频报价要等试听测时合格后显示：请重新试听并测时。";
    }

    private void OnVideoCaptureChecked(object sender, RoutedEventArgs e)
    {
        // Only a checked button whose Tag parses as an integer changes the index.
        if (sender is RadioButton { IsChecked: true, Tag: string tag } && int.TryParse(tag, out var index))
            ViewModel.VideoCaptureIndex = index;
    }

    /// <summary>
    /// The presentation index is set only when the tag parses, but leaving the long-video workspace
    /// and requesting the "shoot-video" route happen in either case.
    /// </summary>
    private void OnStandardVideoTabClick(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton { IsChecked: true } button)
            return;
        if (int.TryParse(button.Tag as string, out var index))
            ViewModel.VideoPresentationIndex = index;
        ViewModel.IsLongVideoWorkspace = false;
        App.ViewModel?.RequestNavigation("shoot-video");
    }

    private void OnVideoPresentationChecked(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton { IsChecked: true, Tag: string tag } || !int.TryParse(tag, out var index)) return;
        ViewModel.VideoPresentationIndex = index;
        // Index 3 starts the product video flow without awaiting it; any other index stops product
        // video polling.
        if (index == 3) _ = EnterProductVideoAsync(); else StopProductVideoPolling();
        QueueWorkspaceResize();
    }

    /// <summary>
    /// Stops product video polling and switches out of image mode before navigating to the
    /// long-video route.
    /// </summary>
    private void OnLongVideoWorkspaceChecked(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton { IsChecked: true }) return;
        StopProductVideoPolling();
        ViewModel.IsImageMode = false;
        ViewModel.IsLongVideoWorkspace = true;
        App.ViewModel?.RequestNavigation("shoot-long-video");
    }

    private void OnVideoSourceGallerySizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    private void OnVideoSettingsQualityChanged(object sender, SelectionChangedEventArgs e) => ViewModel.RefreshReadiness();

    /// <summary>
    /// The breakpoint is 620 pixels of width. Below it, the six setting fields wrap into two star
    /// columns at column index%2 and row index/2, so field 4 lands at column 0, row 2. Columns 2 to
    /// 5 collapse to zero width and the footer actions move under the fields, stretched. At 620 or
    /// more, all six fields sit in one row weighted by the widths array, with the footer on the
    /// right.
    /// </summary>
    private void OnVideoWorkspaceSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var wide = e.NewSize.Width >= 620;
        VideoSettingsFields.RowSpacing = wide ? 0 : 8;
        _videoWorkspaceIsWide = wide;
        PositionWorkspace(VideoColumns, VideoBodyViewport, VideoLeftScroll, VideoIdentityScroll, VideoPhotographyScroll, wide, e.NewSize.Height);
        ResizeWorkspacePreviews();
        var stack = e.NewSize.Width < 620;
        VideoSettingsFields.RowSpacing = stack ? 8 : 0;
        var items = new FrameworkElement[] { VideoSettingsTitle, VideoSettingsQuality, VideoSettingsDuration, VideoSettingsEdition, VideoSettingsReshoot, VideoSettingsAspect };
        var widths = new[] { 1.5, 0.8, 0.6, 0.95, 1.15, 0.9 };
        for (var index = 0; index < items.Length; index++)
        {
            Grid.SetColumn(items[index], stack ? index % 2 : index);
            Grid.SetRow(items[index], stack ? index / 2 : 0);
            VideoSettingsFields.ColumnDefinitions[index].Width = stack ? new GridLength(index < 2 ? 1 : 0, GridUnitType.Star) : new GridLength(widths[index], GridUnitType.Star);
        }
        Grid.SetColumn(VideoFooterActions, stack ? 0 : 1); Grid.SetRow(VideoFooterActions, stack ? 1 : 0);
        VideoSettingsLayout.ColumnDefinitions[1].Width = stack ? new GridLength(0) : GridLength.Auto;
        VideoFooterActions.HorizontalAlignment = stack ? HorizontalAlignment.Stretch : HorizontalAlignment.Right;
        VideoFooterActions.ColumnDefinitions[0].Width = stack ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        // The player keeps 190 pixels for the surrounding chrome, with a floor of 180. A 500-pixel
        // height gives 310; a 300-pixel height gives 180.
        var availableHeight = Math.Max(180, e.NewSize.Height - 190);
        VideoReferencePlayer.MaxHeight = availableHeight;
    }

    private void OnVideoIdentityChecked(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton { IsChecked: true, Tag: string tag } && int.TryParse(tag, out var index))
            ViewModel.VideoIdentityIndex = index;
    }

    private void OnVideoIdentityPreviewSizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    /// <summary>
    /// Runs as async void, so every exception is caught and shown here. The button is disabled
    /// while the picker is open. Single-identity mode is checked again after the await because it
    /// can change while the picker is open.
    /// </summary>
    private async void OnPickVideoLibraryIdentity(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.VideoIdentityIsSingle)
        {
            return;
        }
        if (sender is Button button)
        {
            button.IsEnabled = false;
        }
        try
        {
            var selection = await PickVideoIdentityFromLibraryAsync();
            if (selection is not { } identity || !ViewModel.VideoIdentityIsSingle)
            {
                return;
            }
            ViewModel.VideoIdentityIndex = 1;
            ViewModel.SetAppearanceImagePath(identity.Path, identity.Name);
            // A status message is shown only when the picked image is the current identity look
            // preview.
            if (App.ViewModel is { } shell && _identityLookPreview?.Path == identity.Path)
                shell.StatusBar = "已选择模特妆发图作为视频人物参考。";
        }
        catch (Exception exception)
        {
            Services.Logger.Write("选择出镜模特失败：" + exception.Message);
            if (App.ViewModel is { } viewModel)
            {
                viewModel.StatusBar = exception.Message;
            }
        }
        finally
        {
            if (sender is Button enabledButton)
            {
                enabledButton.IsEnabled = true;
            }
        }
    }

    private void OnSelectVideoSource(object sender, RoutedEventArgs e)
    {
        // These handlers expect an int Tag for the source index; removal instead expects the
        // source path as a string Tag.
        if (sender is Button { Tag: int index }) ViewModel.SelectVideoSource(index);
    }

    private void OnMoveVideoSourceUp(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: int index }) ViewModel.MoveVideoSource(index, -1);
    }

    private void OnMoveVideoSourceDown(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: int index }) ViewModel.MoveVideoSource(index, 1);
    }

    private void OnRemoveVideoSource(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string path }) ViewModel.RemoveVideoSource(path);
    }

    private void OnVideoReferencePlayerLoaded(object sender, RoutedEventArgs e)
    {
        UpdateVideoReferencePlayer();
    }

    private void OnVideoWorkspacePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The player is refreshed whenever any of these mode or repair-state properties changes.
        if (e.PropertyName is nameof(ComposerViewModel.IsVideoTask)
            or nameof(ComposerViewModel.IsImageMode)
            or nameof(ComposerViewModel.IsSelfDirectedVideo)
            or nameof(ComposerViewModel.IsVideoBatch)
            or nameof(ComposerViewModel.VideoTimestampRepairDecisionPending))
            UpdateVideoReferencePlayer();
        if (e.PropertyName == nameof(ComposerViewModel.CurrentPreparedVideo)) SyncReferenceVideoListFromSelection();
        if (e.PropertyName == nameof(ComposerViewModel.IsVideoTask))
        {
            var now = ViewModel.IsVideoTask;
            // Preparation starts only on the transition from non-video to video task, with a file
            // selected and no repair decision pending, so repeated notifications do not start it
            // again.
            if (now && !_lastIsVideoTask && ViewModel.Video.HasFile && !ViewModel.VideoTimestampRepairDecisionPending)
                _ = EnsureSelectedVideoPreparedAsync();
            _lastIsVideoTask = now;
        }
    }

    /// <summary>
    /// Called without awaiting from several places, so it logs its own exceptions. A false check
    /// result puts the view model's SubmitError on the status bar.
    /// </summary>
    private async Task EnsureSelectedVideoPreparedAsync()
    {
        try
        {
            if (!await ViewModel.CheckSelectedVideoTimestampAsync() && App.ViewModel is { } main)
                main.StatusBar = ViewModel.SubmitError;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("准备参考视频失败：" + ex);
        }
    }
    private void UpdateVideoReferencePlayer()
    {
        if (!ViewModel.IsVideoBatch) ClearBatchReferencePreview();
        var path = ViewModel.IsVideoTask ? ViewModel.Video.Path : null;
        // While a timestamp repair decision is pending, any current playback is stopped and a
        // waiting message is shown instead.
        if (ViewModel.IsVideoTask && ViewModel.VideoTimestampRepairDecisionPending && !string.IsNullOrWhiteSpace(path))
        {
            if (_playingReferencePath != null)
            {
                VideoReferencePlayer.MediaPlayer?.Pause();
                VideoReferencePlayer.Source = null;
                _playingReferencePath = null;
            }
            ShowReferencePreviewFallback("正在准备参考视频（复制并检查封装），完成后即可预览…");
            return;
        }
        // 路径过长时先准备可播放的预览副本。
        if (path is { Length: > 240 } && !string.Equals(_longPreviewRepairPath, path, StringComparison.OrdinalIgnoreCase))
        {
            // The long path is remembered so preparation starts once per path. For a 250-character
            // path, the first call shows the fallback and starts preparation; later calls for the
            // same path skip this branch and reach playback.
            _longPreviewRepairPath = path;
            ShowReferencePreviewFallback("视频文件名较长，正在准备可播放的预览副本…");
            _ = EnsureSelectedVideoPreparedAsync();
            return;
        }
        // _playingReferencePath is set only after a source loads, so a call for an unchanged path
        // returns here, and a path that failed to load is attempted again on the next call.
        if (_playingReferencePath == path)
        {
            // 同路径再调用（IsVideoTask 属性通知、播放器 Loaded 重放等）：不空转。
            if (string.IsNullOrWhiteSpace(path)) HideReferencePreviewFallback();
            return;
        }
        // 路径变了：世代号失效旧的异步 Open/播放回调。
        _referencePreviewGeneration++;
        // The old source is paused and cleared before any checks, so a missing new file leaves the
        // player empty rather than still showing the previous video.
        VideoReferencePlayer.MediaPlayer?.Pause();
        VideoReferencePlayer.Source = null;
        _playingReferencePath = null;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            HideReferencePreviewFallback();
            return;
        }
        // A previous playback failure resets the media element before the next attempt.
        if (_referencePreviewFailed) ResetReferencePreviewMedia();
        try
        {
            EnsureReferencePreviewMedia();
            VideoReferencePlayer.Source = Windows.Media.Core.MediaSource.CreateFromUri(FileUri(path));
            _playingReferencePath = path;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("参考视频预览失败：" + ex.Message);
            // On failure the path is not recorded as playing, and a cover fallback with a retry
            // hint is shown.
            ShowReferencePreviewFallback("这个视频无法预览，已显示封面。可以重新选择该视频再试。");
        }
    }
}
