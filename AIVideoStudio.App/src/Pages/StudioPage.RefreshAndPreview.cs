/*
 * Keeps the studio page's stage, footer and shoot button in step with the composer view model and
 * with the page's own result list (_results, _resultIndex). Loading the page subscribes to
 * view-model changes, window file drops and settings changes, restores any tracked job, then runs
 * RefreshAll and ShowStageImageAsync; unloading removes those handlers and cancels every pending
 * load token. RefreshAll is the single refresh entry, fed by the filtered PropertyChanged handler.
 * Stage images come through a four-entry least-recently-used preview cache, and neighbouring
 * results are preloaded after a short delay.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class StudioPage : Page
{
    public ComposerViewModel ViewModel { get; }

    // MARK: 环境变量预置

    private void ApplyPresetPathsFromEnvironment()
    {
        // Reads a semicolon-separated list of image paths from the environment; when it is unset
        // or blank, nothing changes.
        var raw = System.Environment.GetEnvironmentVariable("AIVIDEO_PRESET_IMAGE");
        if (string.IsNullOrWhiteSpace(raw))
        {
            return;
        }
        // Entries are trimmed, empty ones dropped, and only files that exist survive, so "a.png;
        // ;gone.png" leaves just a.png when it exists.
        var paths = raw.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(File.Exists)
            .ToList();
        if (paths.Count == 0)
        {
            return;
        }
        // When the materials already equal this list in the same order (case-insensitive), the
        // method stops, so repeated calls add nothing.
        if (_vm.AllImagePaths.SequenceEqual(paths, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }
        // At most seven paths are used: the first can fill the main image and the rest become
        // extra slots.
        paths = paths.Take(7).ToList();
        if (string.IsNullOrWhiteSpace(_vm.Image.Path))
        {
            // The main slot is filled only when empty; if it already holds an image, paths[0] is
            // not added anywhere, because the loop below starts at the second path.
            _vm.SetImagePath(paths[0]);
        }
        foreach (var path in paths.Skip(1))
        {
            if (!_vm.AllImagePaths.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                // Paths already among the materials are skipped, and when AddImageSlot returns
                // null the path is dropped silently.
                _vm.AddImageSlot()?.Asset.SetPath(path);
            }
        }
        // Resets the recorded material fingerprint once the slots have changed.
        _materialFingerprint = string.Empty;
    }

    /// <summary>
    /// Uses the same parsing as the preset images, but replaces the whole result list instead of
    /// merging.
    /// </summary>
    private void ApplyPreviewResultsFromEnvironment()
    {
        var raw = System.Environment.GetEnvironmentVariable("AIVIDEO_STUDIO_RESULTS");
        if (string.IsNullOrWhiteSpace(raw))
        {
            return;
        }
        var paths = raw.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(File.Exists)
            .ToList();
        if (paths.Count == 0)
        {
            return;
        }
        // The list and index are set before RefreshAll so that the chips, badge and dots count the
        // new results; ShowStageImageAsync is started without being awaited.
        _results = paths;
        _resultIndex = 0;
        RefreshAll();
        ShowStageImageAsync();
    }

    // MARK: 页面事件

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // 风格拍摄场只跑图片工具：从画面方向（跟随参考/竖版/横版…）入口进来时，
        // 把供应商任务类型切回图片，否则就绪校验会卡在「请先选择图片模型」。
        if (!_vm.IsImageTask)
        {
            _vm.IsImageMode = true;
        }
        // 进本页只是落脚：来时的批量选择清掉。
        _vm.ClearPhotoBatch();
        // Runs after the task type may have been switched to image and after the batch selection
        // is cleared.
        _vm.ReloadProviderContext();
    }

    private void OnStudioLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps exactly one subscription, even if Loaded fires twice
        // without an Unloaded in between.
        _vm.PropertyChanged -= OnComposerPropertyChanged;
        _vm.PropertyChanged += OnComposerPropertyChanged;

        // _job outlives navigation, so returning while it still runs restarts the elapsed timer
        // and refreshes from its record; RefreshFromJobAsync is not awaited.
        if (_job is not null)
        {
            Logger.Write(
                "风格拍摄场：回到页面，任务 "
                    + _job.Record.Id
                    + $" 状态={_job.Record.Status}，"
                    + $"成片 {_job.Record.ImageOutputPaths.Count} 张。");
            if (IsWorking)
            {
                _elapsedTimer.Start();
            }
            RefreshFromJobAsync();
        }
        // Materials are trimmed and the identity source set before jobs are restored, so the
        // RefreshAll and stage load below see the final state.
        TrimMaterialsToLimit();
        InitializeIdentitySource();
        // 换页回来后，刚生成好的照片流程任务只剩在任务列表里：
        // 拿当前图片工具的任务把场景接着挂上，否则这里只会显示「还没有成片」，
        // 让人觉得「生成成功后无法继续生图」。
        RestoreShotJob();
        // 本场正跑着的任务接回图带。
        RestoreTaskStrip();
        // Handlers for tracked jobs are reattached here because unloading detached them.
        ResubscribeTrackedJobs();
        RefreshAll();
        ShowStageImageAsync();
        ScheduleIdentityResolve();

        // The flag guards the static window-level drop event against a second subscription on each
        // reload.
        if (!_dropSubscribed)
        {
            WindowDropTarget.FilesDropped += OnFilesDroppedFromWindow;
            _dropSubscribed = true;
            Logger.Write("风格拍摄场：已订阅窗口级拖拽（WM_DROPFILES）。");
        }
        // 素材区 / 展示台各自接剪贴板粘贴，复用与拖拽同一条入口 AcceptDroppedFilesAsync。
        Controls.ClipboardImagePaste.Attach(MaterialCard, path => AcceptDroppedFilesAsync(new[] { path }), false);
        Controls.ClipboardImagePaste.Attach(StageHost, path => AcceptDroppedFilesAsync(new[] { path }), false);

        // 风格库只随登录态变：切账号 / 改接口地址则作废换新。
        var token = Settings.CloudAccountToken ?? "";
        var url = System.Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
            ?? Settings.CloudBaseUrl ?? "https://studio-cloud.example:18444/cloud";
        // The style list is invalidated only when an earlier session was recorded and either the
        // token or the address differs ordinally; on the first load _stylesLoaded keeps its value.
        if (_styleSessionToken is not null
            && (!string.Equals(token, _styleSessionToken, StringComparison.Ordinal)
                || !string.Equals(url, _styleSessionUrl, StringComparison.Ordinal)))
        {
            _stylesLoaded = false;
        }
        _styleSessionToken = token;
        _styleSessionUrl = url;
        // Same remove-then-add idiom; _styleSessionSubscribed lets unload remove the handler only
        // when it was added.
        Services.SettingsChanged -= OnStyleSessionChanged;
        Services.SettingsChanged += OnStyleSessionChanged;
        _styleSessionSubscribed = true;

        if (!_stylesLoaded)
        {
            // Started without awaiting; _styleLoad holds its cancellation source so unload can
            // stop it.
            LoadStylesAsync(false);
        }
    }

    private void OnStudioUnloaded(object sender, RoutedEventArgs e)
    {
        // Each token source is cancelled, disposed and nulled, so later null-conditional cancels
        // find nothing; _job and _results are kept, which lets a return visit restore the stage.
        if (_styleSessionSubscribed)
        {
            Services.SettingsChanged -= OnStyleSessionChanged;
            _styleSessionSubscribed = false;
        }
        _vm.PropertyChanged -= OnComposerPropertyChanged;
        UnsubscribeTrackedJobs();
        _elapsedTimer.Stop();
        _stageLoad?.Cancel();
        _stageLoad?.Dispose();
        _stageLoad = null;
        _stagePreload?.Cancel();
        _stagePreload?.Dispose();
        _stagePreload = null;
        _styleLoad?.Cancel();
        _styleLoad?.Dispose();
        _styleLoad = null;
        _applyCts?.Cancel();
        _applyCts?.Dispose();
        _applyCts = null;
        _identityResolveCts?.Cancel();
        _identityResolveCts?.Dispose();
        _identityResolveCts = null;
        _styleMoreCts?.Cancel();
        _styleMoreCts?.Dispose();
        _styleMoreCts = null;
        // Detaches the scroll handler and drops the scroller reference, so the next load can
        // attach afresh.
        if (_styleScroller is not null)
        {
            _styleScroller.ViewChanged -= OnStyleListScrolled;
            _styleScroller = null;
        }
        if (_dropSubscribed)
        {
            WindowDropTarget.FilesDropped -= OnFilesDroppedFromWindow;
            _dropSubscribed = false;
            Logger.Write("风格拍摄场：已退订窗口级拖拽。");
        }
    }

    private void OnComposerPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these property names trigger RefreshAll; a view-model property newly shown on this
        // page must be added here or the page will not update when it changes.
        switch (e.PropertyName)
        {
            case nameof(ComposerViewModel.AllImagePaths):
            case nameof(ComposerViewModel.HasPhotoBatch):
            case nameof(ComposerViewModel.ImageCount):
            case nameof(ComposerViewModel.HasPhotoStyleReference):
            case nameof(ComposerViewModel.CanRun):
            case nameof(ComposerViewModel.ImageTaskInputsReady):
            case nameof(ComposerViewModel.ImageGenerationCount):
            case nameof(ComposerViewModel.ImageResolutionIndex):
            case nameof(ComposerViewModel.ImageIdentitySummary):
            case nameof(ComposerViewModel.HasReferenceBatch):
            case nameof(ComposerViewModel.IsSubmitting):
            case nameof(ComposerViewModel.SubmissionStage):
            case nameof(ComposerViewModel.CostTotalAmount):
            case nameof(ComposerViewModel.AppearanceImage):
            case nameof(ComposerViewModel.SubmitError):
            case nameof(ComposerViewModel.HasSubmitError):
            case nameof(ComposerViewModel.ImageAspectRatioIndex):
                RefreshAll();
                break;
        }
    }

    // MARK: 刷新

    /// <summary>ComposerViewModel 里所有会被本页用到的属性都从这里进来。</summary>
    private void RefreshAll()
    {
        // Material, stage and footer texts are rebuilt first; counts, the error bar and the makeup
        // choice follow from the same view-model state.
        RefreshMaterials();
        RefreshStageChrome();
        RefreshFooter();
        RefreshIdentityLine();

        // The drop zone hides once six or more materials exist.
        MaterialCountText.Text = $"{_vm.AllImagePaths.Count} / 6";
        MaterialDropZone.Visibility = _vm.AllImagePaths.Count >= 6 ? Visibility.Collapsed : Visibility.Visible;
        StyleCountText.Text = Styles.Count.ToString();

        ErrorBar.IsOpen = _vm.HasSubmitError;
        ErrorBar.Title = _vm.SubmitErrorTitle;
        ErrorBar.Message = _vm.SubmitError;

        RefreshStudioStyleMakeupChoice();
    }

    private void RefreshStageChrome()
    {
        // The ring appears only when a photo style reference exists and there is at least one
        // material.
        var hasStage = _vm.HasPhotoStyleReference && HasMaterials;
        StageRing.Visibility = hasStage ? Visibility.Visible : Visibility.Collapsed;
        var count = _vm.AllImagePaths.Count;
        // With results, the left chip shows the style label minus its prefix, or a generic result
        // word; otherwise it shows the material position clamped to the count, so _activeMaterial
        // 5 with 3 materials reads "3 / 3".
        ChipLeft.Text = _results.Count > 0
            ? (_vm.HasPhotoStyleReference
                ? _vm.PhotoStyleLabel.Replace("参考风格：", string.Empty)
                : "成片")
            : count == 0
                ? "还没有素材"
                : $"素材 {Math.Min(_activeMaterial + 1, count)} / {count}";
        // The right chip shows the result's pixel size once a preview has set _resultSize, and
        // otherwise the aspect and resolution labels.
        ChipRight.Text = _results.Count > 0
            ? (_resultSize is { } size ? $"{size.Width} × {size.Height}" : $"{AspectLabel} · {ResolutionLabel}")
            : $"{AspectLabel} · {ResolutionLabel}";

        EmptyState.Visibility = count == 0 && _results.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        ResultBadge.Visibility = _results.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        if (_results.Count > 0)
        {
            ResultBadgeText.Text = $"成片 {_resultIndex + 1} / {_results.Count}";
        }

        var multi = _results.Count > 1;
        PrevButton.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;
        NextButton.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;
        DotsPanel.Visibility = _results.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        // Dots are rebuilt only when their number differs from the result count; going from 3 to 4
        // results clears them and adds 4, while an equal count reuses the existing borders.
        if (_results.Count > 1 && DotsPanel.Children.Count != _results.Count)
        {
            DotsPanel.Children.Clear();
            for (var index = 0; index < _results.Count; index++)
            {
                DotsPanel.Children.Add(new Border
                {
                    Width = 5,
                    Height = 5,
                    CornerRadius = new CornerRadius(3),
                    Background = new SolidColorBrush(Colors.White),
                    Opacity = 0.45,
                });
            }
        }
        if (_results.Count > 1)
        {
            // The active dot is widened to 14 and made fully opaque; the others return to 5 wide
            // at 0.45 opacity.
            for (var index = 0; index < DotsPanel.Children.Count; index++)
            {
                if (DotsPanel.Children[index] is not Border dot)
                {
                    continue;
                }
                dot.Width = index == _resultIndex ? 14 : 5;
                dot.Opacity = index == _resultIndex ? 1 : 0.45;
            }
        }

        var working = IsWorking;
        ShootingOverlay.Visibility = working ? Visibility.Visible : Visibility.Collapsed;
        if (working)
        {
            // The bar is indeterminate until the view model reports a progress value.
            ShootingProgress.IsIndeterminate = !_vm.HasSubmissionProgress;
            if (_vm.HasSubmissionProgress)
            {
                ShootingProgress.Value = _vm.SubmissionProgressValue;
            }
            UpdateWorkingText();
        }
        LayoutStage();
    }

    private void RefreshFooter()
    {
        // Floored at 1, so with no style selected the count and cost are multiplied by one.
        var styleCount = Math.Max(1, SelectedStyleCount);
        // 有成片时以任务记录里的实际生图张数为准。
        var perGroup = _job?.IsImageTask == true ? _job.Record.ImageGenerationCount : 0;
        var perStyle = _results.Count > 0 && perGroup > 0
            ? perGroup
            : _vm.ImageGenerationCount;
        // Before results exist the total is the per-style count times the number of styles: 2
        // images per style with 3 styles gives 6; once results exist only the per-group count
        // shows.
        var count = _results.Count > 0 ? perStyle : perStyle * styleCount;

        // 费用随风格数相乘。
        var cost = _vm.CostTotalAmount;
        // Strips the leading currency sign, parses the rest and multiplies by the style count, so
        // "¥1.50" with 3 styles becomes "¥4.50"; if parsing fails the text is left as it was.
        if (_results.Count == 0 && styleCount > 1
            && decimal.TryParse(cost.TrimStart('¥'), out var perGroupCost))
        {
            cost = $"¥{perGroupCost * styleCount:0.00}";
        }

        // Shows a dash when the job's recorded count differs from the current view-model count, or
        // when there is no cost text at all.
        CostValue.Text = _results.Count > 0 && perGroup > 0 && perGroup != _vm.ImageGenerationCount
            ? "—"
            : string.IsNullOrWhiteSpace(_vm.CostTotalAmount)
                ? "—"
                : cost;
        CostLabel.Text = _results.Count > 0
            ? "本组费用"
            : styleCount > 1
                ? $"预计费用（{styleCount} 个风格）"
                : "预计费用";
        CostCountText.Text = _results.Count > 0 ? $"{count} 张" : styleCount > 1 ? $"每风格 {perStyle} 张 · 共 {count} 张" : $"{count} 张";
        CostResolutionText.Text = ResolutionLabel;
        CostAspectText.Text = AspectLabel;

        // Adds the selected-style check that StudioCanRun leaves out, and blocks while anything is
        // working.
        var canShoot = StudioCanRun && SelectedStyleCount > 0 && !IsWorking;
        // Priority: elapsed time while working, then the block reason, then the saved notice, then
        // the style summary, and finally the view-model readiness message.
        HintText.Text = IsWorking
            ? $"已用 {ElapsedSeconds} 秒"
            : !canShoot
                ? StudioBlockReason
                : _results.Count > 0
                    ? "已自动保存到任务历史"
                    : SelectedStyleCount > 1
                        ? $"已选 {SelectedStyleCount} 个风格，每个风格 {_vm.ImageGenerationCount} 张"
                        : SelectedStyleName is { Length: > 0 } name
                            ? $"将应用「{name}」"
                            : _vm.ReadinessMessage;
        StageFoot.Text = IsWorking
            ? "通常 20–40 秒，可以切到其他页面，任务会继续"
            : _results.Count > 0 ? "已自动保存到任务历史" : "拍摄后，成片会出现在这里";

        OpenFolderButton.Visibility = _results.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Stays disabled while the job is still active, even though results are already listed.
        OpenFolderButton.IsEnabled = _results.Count > 0 && _job?.IsActive != true;

        ShootText.Text = IsWorking ? "正在准备" : styleCount > 1 ? $"拍摄 {styleCount} 个风格" : "拍摄";
        ShootButton.IsEnabled = canShoot;
        // The gate is logged only when idle, so working states do not appear as ready/not-ready
        // flips.
        if (!IsWorking)
        {
            LogShootGate(canShoot);
        }
        MoreButton.IsEnabled = !IsSubmissionBusy;
    }

    /// <summary>和 ImageTaskPage 同一口径的就绪判定。</summary>
    private bool StudioCanRun
    {
        get
        {
            // With no style selected, the All check is true; the selected-count requirement is
            // applied separately in RefreshFooter.
            return !_vm.HasPhotoBatch
                && HasMaterials
                && !_vm.Image.HasErrors
                && _vm.AllExtraImagesReady
                && (_vm.ImageIdentityModeIndex != 1 || _vm.AppearanceImage.IsValid)
                && Styles.Where(style => style.IsSelected).All(style => style.HasReference)
                && !_vm.ProviderNotReady;
        }
    }

    private string StudioBlockReason
    {
        get
        {
            // Checks run in display order and the first failing one wins; a provider that is not
            // ready falls through to the view-model readiness message.
            if (_vm.HasPhotoBatch)
            {
                return "当前有批量任务已选；请回「拍照片」页退出批量后再在这里拍摄";
            }
            if (!HasMaterials)
            {
                return "先添加一张商品图";
            }
            if (SelectedStyleCount == 0)
            {
                return "再选一个风格";
            }
            if (Styles.Any(style => style.IsSelected && !style.HasReference))
            {
                return "正在准备风格素材…";
            }
            if (_vm.Image.HasErrors)
            {
                return "商品图不符合要求，见左侧提示";
            }
            if (!_vm.AllExtraImagesReady)
            {
                return "还有追加图没有准备好，见左侧提示";
            }
            if (_vm.ImageIdentityModeIndex == 1 && !_vm.AppearanceImage.IsValid)
            {
                return "请先选择一个可用的模特";
            }
            return _vm.ReadinessMessage;
        }
    }

    /// <summary>
    /// 拍摄按钮在可用 / 不可用之间切换时写一条日志（只在状态变化时记），
    /// 不可用时带上原因和各项门禁的当前值。
    /// </summary>
    private void LogShootGate(bool canShoot)
    {
        // The logged state is "ready" or the reason text, so a change from one blocking reason to
        // another is logged as well.
        var state = canShoot ? "ready" : StudioBlockReason;
        if (state == _lastShootGate)
        {
            return;
        }
        _lastShootGate = state;
        Logger.Write(canShoot
            ? "风格拍摄场：拍摄按钮可用"
            : $"风格拍摄场：拍摄按钮不可用（{state}）；batch={_vm.HasPhotoBatch} refBatch={_vm.HasReferenceBatch} "
              + $"materials={HasMaterials} imageErrors={_vm.Image.HasErrors} extras={_vm.AllExtraImagesReady} "
              + $"identity={_vm.ImageIdentityModeIndex} appearance={_vm.AppearanceImage.IsValid} "
              + $"styles={SelectedStyleCount} provider={!_vm.ProviderNotReady}");
    }

    // MARK: 拍摄

    private void UpdateWorkingText()
    {
        // Does nothing when idle; while submitting, a non-empty submission stage replaces the
        // elapsed-time text.
        if (!IsWorking)
        {
            return;
        }
        ShootingText.Text = _vm.IsSubmitting && _vm.SubmissionStage is { Length: > 0 } stage
            ? stage
            : $"正在拍摄 · 已用 {ElapsedSeconds} 秒";
        HintText.Text = $"已用 {ElapsedSeconds} 秒";
    }

    private bool IsSubmissionBusy => _vm.IsSubmitting;

    /// <summary>
    /// True while any of four things holds: a preparation counter above zero, a pending job, a
    /// submission in progress, or an active job.
    /// </summary>
    private bool IsWorking =>
        _prepareInFlight > 0 || _awaitingJob || IsSubmissionBusy || _job?.IsActive == true;

    private bool HasMaterials =>
        !string.IsNullOrWhiteSpace(_vm.Image.Path) || _vm.ExtraImages.Count > 0;

    /// <summary>
    /// Clamped at zero when _workingSince lies in the future; fractional seconds are truncated.
    /// </summary>
    private int ElapsedSeconds => (int)Math.Max(0, (DateTimeOffset.Now - _workingSince).TotalSeconds);

    /// <summary>
    /// Only index 1 maps to 4K; every other index, including unexpected ones, shows 2K.
    /// </summary>
    private string ResolutionLabel => _vm.ImageResolutionIndex switch
    {
        1 => "4K",
        _ => "2K",
    };

    /// <summary>
    /// Index 0 and any unlisted index show the follow-reference label.
    /// </summary>
    private string AspectLabel => _vm.ImageAspectRatioIndex switch
    {
        1 => "3:4",
        2 => "9:16",
        3 => "16:9",
        4 => "1:1",
        5 => "4:3",
        6 => "4:5",
        _ => "跟随摄影参考",
    };

    private StudioStyleTile? SelectedStyle => Styles.FirstOrDefault(s => s.IsSelected);

    private string? SelectedStyleName => SelectedStyle?.Name;

    // MARK: 场景画面

    private async Task ShowStageImageAsync()
    {
        // Both earlier loads are cancelled first, so a slow earlier decode cannot overwrite this
        // one; while working, the stage is left untouched.
        _stageLoad?.Cancel();
        _stageLoad?.Dispose();
        _stageLoad = null;
        _stagePreload?.Cancel();
        _stagePreload?.Dispose();
        _stagePreload = null;
        if (IsWorking)
        {
            return;
        }
        // Shows the current result if any exist, otherwise the active material; an out-of-range
        // index yields null and takes the empty branch.
        var path = _results.Count > 0
            ? _results.ElementAtOrDefault(_resultIndex)
            : _vm.AllImagePaths.ElementAtOrDefault(_activeMaterial);
        // Clears the path, aspect and size together so that the chips and layout stop describing
        // the previous image.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            _stagePath = null;
            _resultAspect = null;
            _resultSize = null;
            StageImage.Source = null;
            ZoomHint.Visibility = Visibility.Collapsed;
            LayoutStage();
            return;
        }
        _stagePath = path;
        ZoomHint.Visibility = Visibility.Visible;

        // A cache hit applies synchronously and only schedules the neighbour preload.
        if (TryGetStagePreview(path, out var cached))
        {
            Logger.Write($"风格拍摄场：展示台命中预览缓存 {Path.GetFileName(path)}。");
            ApplyStagePreview(cached);
            ScheduleStagePreload();
            return;
        }

        var cts = new CancellationTokenSource();
        _stageLoad = cts;
        try
        {
            var preview = await LoadStagePreviewAsync(path, cts.Token);
            // A newer call cancels this token, so a stale result is discarded rather than shown.
            if (cts.IsCancellationRequested)
            {
                return;
            }
            ApplyStagePreview(preview);
            CacheStagePreview(path, preview);
            ScheduleStagePreload();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            // Non-cancellation failures are logged and the image cleared; _stagePath still names
            // the failed file.
            Logger.Write("风格拍摄场预览读取失败：" + error.Message);
            StageImage.Source = null;
        }
    }

    private static async Task<StagePreview> LoadStagePreviewAsync(string path, CancellationToken ct)
    {
        try
        {
            // The factory result carries the source's own dimensions, which later drive the aspect
            // ratio and size chip.
            var preview = await ImagePreviewFactory.LoadAsync(path, StagePreviewMaxEdge, ct);
            if (preview.Succeeded)
            {
                return new StagePreview(
                    Converters.PathToImageConverter.ThumbnailSource(preview),
                    preview.SourceWidth,
                    preview.SourceHeight);
            }
            Logger.Write($"风格拍摄场：900px 预览解码失败（{preview.Failure}），改用原图 900px 解码。");
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so that callers can tell it apart from a decode failure.
            throw;
        }
        catch (Exception error)
        {
            Logger.Write("风格拍摄场：900px 预览解码异常：" + error.Message);
        }
        // Fallback decode; its exceptions propagate to the caller, and the size comes from the
        // bitmap's pixel dimensions.
        var bitmap = await Platform.LocalBitmap.LoadAsync(path, StagePreviewMaxEdge, ct);
        return new StagePreview(bitmap, bitmap.PixelWidth, bitmap.PixelHeight);
    }

    private void ApplyStagePreview(StagePreview preview)
    {
        StageImage.Source = preview.Image;
        // Aspect and size are kept only for results; a 1200×1600 result gives 0.75, while
        // materials leave both null.
        _resultAspect = _results.Count > 0 && preview.SourceWidth > 0 && preview.SourceHeight > 0
            ? (double)preview.SourceWidth / preview.SourceHeight
            : null;
        _resultSize = _results.Count > 0 ? (preview.SourceWidth, preview.SourceHeight) : null;
        if (_resultSize is { } size)
        {
            ChipRight.Text = $"{size.Width} × {size.Height}";
        }
        LayoutStage();
    }

    private static string StagePreviewKey(string path)
    {
        try
        {
            var info = new FileInfo(path);
            // Length and last-write ticks make an overwritten file at the same path miss the
            // cache; if reading file info throws, the key falls back to path and maximum edge
            // only.
            return $"{path}|{info.Length}|{info.LastWriteTimeUtc.Ticks}|{StagePreviewMaxEdge}";
        }
        catch
        {
            return $"{path}|{StagePreviewMaxEdge}";
        }
    }

    private bool TryGetStagePreview(string path, out StagePreview preview)
    {
        var key = StagePreviewKey(path);
        if (_stagePreviews.TryGetValue(key, out var cached))
        {
            // A hit moves its node to the end of the order list, marking it most recently used.
            _stagePreviewOrder.Remove(cached.Node);
            _stagePreviewOrder.AddLast(cached.Node);
            preview = cached.Preview;
            return true;
        }
        preview = null!;
        return false;
    }

    private void CacheStagePreview(string path, StagePreview preview)
    {
        var key = StagePreviewKey(path);
        // An existing key is left as is, without refreshing its position.
        if (_stagePreviews.ContainsKey(key))
        {
            return;
        }
        var node = _stagePreviewOrder.AddLast(key);
        _stagePreviews[key] = new StagePreviewCacheEntry(preview, node);
        // Evicts from the front of the order list until at most four entries remain.
        while (_stagePreviews.Count > 4)
        {
            var oldest = _stagePreviewOrder.First;
            if (oldest is null)
            {
                break;
            }
            _stagePreviewOrder.RemoveFirst();
            _stagePreviews.Remove(oldest.Value);
        }
    }

    private void ScheduleStagePreload()
    {
        _stagePreload?.Cancel();
        _stagePreload?.Dispose();
        _stagePreload = null;
        // Preloading needs at least two results and an idle page.
        if (_results.Count < 2 || IsWorking)
        {
            return;
        }
        var cts = new CancellationTokenSource();
        _stagePreload = cts;
        _ = PreloadStageNeighborsAsync(cts.Token);
    }

    private async Task PreloadStageNeighborsAsync(CancellationToken ct)
    {
        try
        {
            // The 120 ms wait lets rapid flipping cancel the preload before any decoding starts.
            await Task.Delay(120, ct);
            // Works on a snapshot, so changes to _results during the awaits do not affect the
            // loop.
            var paths = _results.ToArray();
            var count = paths.Length;
            if (count < 2)
            {
                return;
            }
            var current = Math.Clamp(_resultIndex, 0, count - 1);
            foreach (var step in new[] { 1, -1 })
            {
                ct.ThrowIfCancellationRequested();
                // Wraps both ways: with 5 results at index 0, step 1 gives 1 and step -1 gives
                // ((0-1)%5+5)%5 = 4; with 2 results both steps reach the same path, and the second
                // is then a cache hit.
                var path = paths[((current + step) % count + count) % count];
                // Missing files and already-cached paths are skipped.
                if (!File.Exists(path) || TryGetStagePreview(path, out _))
                {
                    continue;
                }
                var preview = await LoadStagePreviewAsync(path, ct);
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                CacheStagePreview(path, preview);
            }
            Logger.Write("风格拍摄场：已预载相邻成片（900px）。");
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            Logger.Write("风格拍摄场：预载相邻成片失败：" + error.Message);
        }
    }

    private void OnStageHostSizeChanged(object sender, SizeChangedEventArgs e) => LayoutStage();

    /// <summary>
    /// 成片按原始比例铺开并限制盒子大小（高度不小于 200，避免塌缩）。
    /// </summary>
    private void LayoutStage()
    {
        // Returns when the named elements are not yet available.
        if (StageHost is null || Canvas is null)
        {
            return;
        }
        var ratio = StageAspectRatio;
        // Available height is the host height minus 62, floored at 200; width is floored at 200 as
        // well.
        var height = Math.Max(200, StageHost.ActualHeight - 62);
        var width = Math.Max(200, StageHost.ActualWidth);
        // Host 900×700 with ratio 0.75: height 638 is capped at 560, 900/0.75 = 1200, so the box
        // is 560 high and floor(420) = 420 wide.
        var boxHeight = Math.Floor(Math.Min(Math.Min(height, 560), width / ratio));
        var boxWidth = Math.Floor(boxHeight * ratio);
        // Stops when flooring leaves a zero or negative dimension.
        if (boxHeight <= 0 || boxWidth <= 0)
        {
            return;
        }
        StageFrame.Width = boxWidth;
        Canvas.Height = boxHeight;
    }
}
