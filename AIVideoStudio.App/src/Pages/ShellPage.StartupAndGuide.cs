/*
 * Handles the shell page's startup and its in-app guide. The constructor connects the page to
 * app-wide events and the main view model, and queues Loaded handlers that pick the first page,
 * attach failure notices, show the release introduction, check for updates and, when set up, run a
 * navigation timing probe. Submit and job failures become one error dialog per distinct message,
 * and each one is logged with its code split from its text. Automatic updates wait in
 * _pendingAutoUpdate while a job runs or another dialog is open. The release intro and the update
 * flow both use _dialogOpen. Guide steps find their control, navigating first if needed, and
 * anchor a teaching tip to it; a generation counter drops work that a newer request has replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using EnvironmentPaths = System.Environment;

namespace AIVideoStudio.App.Pages;

public sealed partial class ShellPage : Page
{
    public ShellPage()
    {
        // Throws at once if the app-level view model is missing, so the page is never built
        // without one.
        ViewModel = App.ViewModel ?? throw new InvalidOperationException("MainViewModel 尚未初始化。");
        InitializeComponent();
        InitializeGuidedHelp();
        InitializeClientAccess();
        SyncDouyinNavVisibility();
        // Each subscription to a shared event is paired with an Unloaded removal, so a page that
        // has been unloaded stops receiving it.
        Services.UpdateAvailable += OnUpdateAvailable;
        Unloaded += (_, _) => Services.UpdateAvailable -= OnUpdateAvailable;
        Services.SettingsChanged += SyncDouyinNavVisibility;
        Unloaded += (_, _) => Services.SettingsChanged -= SyncDouyinNavVisibility;
        CloudSessionNotice.Expired += OnCloudSessionExpired;
        Unloaded += (_, _) => CloudSessionNotice.Expired -= OnCloudSessionExpired;
        // Loaded handlers run in the order they were added. This one selects the studio page
        // first, and the environment-driven handlers added below select their own page afterwards,
        // overriding it.
        Loaded += (_, _) =>
        {
            if (CloudSessionNotice.HasPending) OnCloudSessionExpired();
            SyncDouyinNavVisibility();
            SelectByTag("studio");
        };
        // 测试可用环境变量指定启动页，正式使用不受影响。
        if (!string.IsNullOrWhiteSpace(EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_GARMENT_UI_FIXTURE")) ||
            EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_GARMENT_UI_START_LIBRARY") == "1")
        {
            Loaded += (_, _) => SelectByTag("garments");
        }
        if (EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_STYLE_LIBRARY_START") == "1")
        {
            Loaded += (_, _) => SelectByTag("styles");
        }
        // 测试用：AIVIDEO_OWNER_TASKS_START=1 时打开机主任务管理入口。
        if (EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_OWNER_TASKS_START") == "1")
        {
            Loaded += (_, _) => SelectByTag("owner-tasks");
        }
        ViewModel.NavigationRequested += OnNavigationRequested;
        Unloaded += (_, _) => ViewModel.NavigationRequested -= OnNavigationRequested;
        // 提交失败用一个弹窗提示一次（点一次只提示一次，不会弹两次）。
        Loaded += (_, _) => AttachFailureNotices();
        Unloaded += (_, _) => DetachFailureNotices();
        // The intro runs before the update check, so an update prompt is not raised while the
        // intro dialog holds _dialogOpen.
        Loaded += async (_, _) =>
        {
            await ShowReleaseIntroAsync();
            await AutoCheckAsync();
        };
        Loaded += async (_, _) => await ProbeNavigationAsync();
        if (!string.IsNullOrWhiteSpace(EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_PRINT_CENTER_PROBE")) &&
            !string.IsNullOrWhiteSpace(EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_DATA_ROOT")))
        {
            Loaded += (_, _) => SelectByTag("print-center");
        }
    }

    private void AttachFailureNotices()
    {
        // Detaching first stops a repeated Loaded from adding a second handler to the same
        // objects.
        DetachFailureNotices();
        // The exact instances subscribed are kept, so DetachFailureNotices removes the handler
        // from those objects even if ViewModel.Composer is replaced later.
        _composerNoticed = ViewModel.Composer;
        _composerNoticed.PropertyChanged += OnFailureSourceChanged;
        _mainNoticed = ViewModel;
        _mainNoticed.PropertyChanged += OnFailureSourceChanged;
        // 若失败状态已经存在（如创作页从内存状态重新显示），仍只弹一次。
        if (ViewModel.Composer.HasSubmitError) ShowSubmitErrorDialog(ViewModel.Composer.SubmitError);
    }

    private void DetachFailureNotices()
    {
        if (_composerNoticed is not null)
        {
            _composerNoticed.PropertyChanged -= OnFailureSourceChanged;
            _composerNoticed = null;
        }
        if (_mainNoticed is not null)
        {
            _mainNoticed.PropertyChanged -= OnFailureSourceChanged;
            _mainNoticed = null;
        }
    }

    /// <summary>
    /// Handles property changes from both the composer and the main view model, and tells the two
    /// apart by the type of the sender.
    /// </summary>
    private void OnFailureSourceChanged(object? sender, PropertyChangedEventArgs e)
    {
        // 运行状态变化后，再试试推迟的自动更新。
        if (e.PropertyName == nameof(MainViewModel.IsRunning)) TryResumeAutoUpdate();
        // Only the two failure properties go on past this point. It also returns when there is no
        // dispatcher, because the dialog needs the UI thread.
        if (e.PropertyName is not (nameof(ComposerViewModel.SubmitError)
                                 or nameof(MainViewModel.JobFailureNotice)) || DispatcherQueue is null) return;
        // 失败如果来自后台状态通知，确保弹窗回到界面线程执行。
        if (!DispatcherQueue.HasThreadAccess)
        {
            // Posts the same call again to the UI thread with the same sender and arguments. On
            // the second pass HasThreadAccess is true, so it runs straight through.
            DispatcherQueue.TryEnqueue(() => OnFailureSourceChanged(sender, e));
            return;
        }
        if (sender is ComposerViewModel composer)
        {
            // Clearing the remembered message when the error clears means the same text can raise
            // a dialog again the next time it fails.
            if (string.IsNullOrWhiteSpace(composer.SubmitError)) _lastSubmitErrorShown = string.Empty;
            else ShowSubmitErrorDialog(composer.SubmitError);
        }
        else if (sender is MainViewModel main)
        {
            if (string.IsNullOrWhiteSpace(main.JobFailureNotice)) _lastJobFailureShown = string.Empty;
            else ShowJobFailureDialog(main.JobFailureNotice);
        }
    }

    private void ShowSubmitErrorDialog(string message)
    {
        // Blank messages and a repeat of the last shown message are ignored, with an exact ordinal
        // comparison, so a second change to the same error does not open a second dialog.
        if (string.IsNullOrWhiteSpace(message) || string.Equals(message, _lastSubmitErrorShown, StringComparison.Ordinal)) return;
        _lastSubmitErrorShown = message;
        LogFailureReason("提交没有成功", message);
        // The dialog task is not awaited, so the property-changed handler returns at once.
        AppDialogs.ShowErrorAsync(
            ViewModel.Composer.SubmitErrorTitle,
            message,
            automationId: "FailureDialog");
    }

    private void ShowJobFailureDialog(string message)
    {
        if (string.IsNullOrWhiteSpace(message) || string.Equals(message, _lastJobFailureShown, StringComparison.Ordinal)) return;
        _lastJobFailureShown = message;
        // Takes the task title from the text between 「 and 」. For example, "任务「春装」失败" gives 春装.
        // With no such pair the log uses the fallback label.
        var match = Regex.Match(message, "任务「(?<title>[^」]*)」");
        var title = match.Success ? match.Groups["title"].Value : "(未知任务)";
        LogFailureReason($"任务「{title}」失败", message);
        AppDialogs.ShowErrorAsync(
            "任务没有成功",
            message,
            automationId: "FailureDialog");
    }

    private static void LogFailureReason(string what, string message)
    {
        var (code, detail) = SplitFailureCode(message);
        Services.Logger.Write($"{what}：code={code}，说明={detail}");
    }

    /// <summary>把「[code] 说明」拆开；没有 [code] 就整句当说明、code 记作未记录。</summary>
    private static (string Code, string Detail) SplitFailureCode(string message)
    {
        // Line breaks become spaces so the log entry stays on one line. A null message is treated
        // as empty and gets both placeholders.
        var text = (message ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ').Trim();
        if (text.Length == 0) return ("(未记录)", "(没有说明)");
        // Matches the first bracketed code that has no nested brackets, followed by the text after
        // it. "[E42] 余额不足。" gives code E42 and detail 余额不足, because the trailing 。 is trimmed.
        var match = Regex.Match(text, @"\[(?<code>[^\[\]]+)\]\s*(?<detail>[^\r\n]*)");
        if (match.Success)
        {
            var code = match.Groups["code"].Value.Trim();
            var detail = match.Groups["detail"].Value.Trim().TrimEnd('。', '.', '；', ';');
            // A bracket holding only spaces trims to an empty code and falls through, so the whole
            // text becomes the detail with the placeholder code.
            if (code.Length > 0) return (code, detail.Length == 0 ? "(没有说明)" : detail);
        }
        return ("(未记录)", text);
    }

    private async Task ShowReleaseIntroAsync()
    {
        if (EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_SKIP_RELEASE_INTRO") == "1") return;
        const string version = "1.5.2";
        var forced = EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_FORCE_RELEASE_INTRO") == "1";
        // A forced showing ignores the stored "seen" state. Otherwise ReleaseHighlights decides
        // from the settings whether this version's intro is still due.
        if (!forced && !ReleaseHighlights.ShouldShow(Services.Settings, version)) return;
        // After the delay, the page may have unloaded or another dialog may have opened, so both
        // are checked again before showing.
        await Task.Delay(700);
        if (!IsLoaded || _dialogOpen) return;
        _dialogOpen = true;
        bool accepted;
        try
        {
            accepted = await ReleaseIntroDialog.ShowAsync(XamlRoot);
        }
        finally
        {
            // Clearing the flag in finally keeps an exception from the dialog from blocking every
            // later dialog and automatic update.
            _dialogOpen = false;
        }
        // The intro is marked as seen only when the user accepted it and it was not forced, so a
        // forced test run leaves the saved settings unchanged.
        if (!accepted || forced) return;
        // Works on a copy of the current settings and saves it whole, instead of changing the live
        // settings object.
        var settings = Services.CloneCurrentSettings();
        ReleaseHighlights.MarkSeen(settings, version);
        Services.SaveSettings(settings);
        Services.Logger.Write($"已显示新版本介绍（{version}）。");
    }

    private async Task AutoCheckAsync()
    {
        if (!Services.Settings.AutoCheckUpdates) return;
        try
        {
            var result = await Services.CheckForUpdatesAsync(CancellationToken.None);
            if (result.HasUpdate)
            {
                // Installs without asking only when automatic update is on and this is an
                // installed copy. Otherwise an available update is just shown to the user.
                if (Services.Settings.AutoUpdate && Services.IsInstalledCopy)
                {
                    if (ViewModel.IsRunning)
                    {
                        // Remembers the release so TryResumeAutoUpdate can start it once IsRunning
                        // changes.
                        _pendingAutoUpdate = result.Release;
                        Services.Logger.Write($"发现新版本 {result.Release.Version}；当前有任务运行，空闲后自动更新。");
                        App.ViewModel.StatusBar = $"发现新版本 {result.Release.Version}，任务结束后自动更新…";
                        return;
                    }
                    await AutoUpdateAsync(result.Release);
                    return;
                }
                await ShowUpdateAsync(result);
                return;
            }
            // A failed check is only logged. Neither a failure nor an exception brings a dialog to
            // the user during startup.
            if (!result.Succeeded) Services.Logger.Write("自动检查更新未成功：" + result.Message);
        }
        catch (Exception ex)
        {
            Services.Logger.Write("自动检查更新异常：" + ex.Message);
        }
    }

    private async Task AutoUpdateAsync(ClientRelease release)
    {
        // Returns quietly while an update is already running or downloading, or when the settings
        // or install type no longer allow it. In those cases nothing is queued.
        if (_autoUpdateRunning || _autoUpdateDownloading || !Services.Settings.AutoUpdate || !Services.IsInstalledCopy) return;
        if (ViewModel.IsRunning)
        {
            _pendingAutoUpdate = release;
            return;
        }
        // The progress dialog cannot open while another dialog is showing, so the release is kept
        // and a retry is scheduled.
        if (_dialogOpen)
        {
            _pendingAutoUpdate = release;
            Services.Logger.Write($"自动更新：已有对话框在显示，推迟 {release.Version}。");
            ScheduleAutoUpdateRetry();
            return;
        }
        // Resets the per-run state before the dialog opens, so data from an earlier attempt does
        // not carry over.
        _autoUpdateRunning = true;
        _autoUpdateRelease = release;
        _autoUpdateSetup = null;
        _autoUpdateClosingForRestart = false;
        AutoUpdateDialog.Title = $"发现新版本 {release.Version}";
        AutoUpdVersionLine.Text = $"当前版本 {UpdateService.CurrentVersion} → 新版本 {release.Version}（{release.SizeDisplay}）";
        AutoUpdStatus.Text = "正在连接下载服务器…";
        AutoUpdExplain.Text = "下载完成后点「立即重启」才会关闭客户端并完成安装；点「取消下载」可以继续使用当前版本。";
        AutoUpdProgress.Visibility = Visibility.Visible;
        AutoUpdProgress.IsIndeterminate = true;
        AutoUpdProgress.Value = 0;
        AutoUpdateDialog.PrimaryButtonText = "立即重启";
        // The restart button stays disabled while connecting. The explanation text says restarting
        // only happens after the download finishes.
        AutoUpdateDialog.IsPrimaryButtonEnabled = false;
        AutoUpdateDialog.CloseButtonText = "取消下载";
        // The dialog task is not awaited, so the download below starts while the dialog is on
        // screen.
        _ = ShowDialogAsync(AutoUpdateDialog);
        // A missing XamlRoot after the show call means the dialog could not attach, so the state
        // is reset and the update is skipped for now.
        if (AutoUpdateDialog.XamlRoot is null)
        {
            Services.Logger.Write("自动更新：进度框无法显示，本次跳过自动更新。");
            ResetAutoUpdateState();
            return;
        }
        await DownloadAutoUpdateAsync();
    }

    /// <summary>
    /// This is async void, so every failure is caught and turned into a guide message. No exception
    /// leaves the method.
    /// </summary>
    private async void LocateGuidedStep()
    {
        try
        {
            EnsureGuideScope();
            // A user who is not signed in is sent to the account tour first, unless that tour is
            // already the one in progress.
            if (!CloudIdentity.IsSignedIn(Services.Settings) && _guideSession?.Definition.Id != "account")
            {
                StartGuidedTour("account");
                return;
            }
            var step = _guideSession?.CurrentStep;
            if (step is null) return;
            var session = _guideSession!;
            CloseGuideTip();
            // Snapshot of the counter that CloseGuideTip increments. Superseded compares against
            // it, plus the session, step, destination and pause flag, to tell whether a newer
            // request took over while this one awaited.
            var generation = _guideLocationGeneration;
            _guidePaused = false;
            var destination = GuideStepDestination;

            bool Superseded() =>
                _guideLocationGeneration != generation || !ReferenceEquals(_guideSession, session) ||
                session.CurrentStep != step || GuideDestination != destination || _guidePaused;

            if (GuideDestination != destination)
            {
                // Navigation waits while a submit is running, so the guide does not move away from
                // the page in the middle of a submit. The message says the progress is kept.
                if (ViewModel.Composer.IsSubmitting)
                {
                    _guideMessage = "当前任务正在提交，请先完成当前操作。引导保留进度，不会改动任务。";
                    // Clearing the render key makes RenderGuidedTour rebuild the pane instead of
                    // skipping an unchanged key, so the new message appears.
                    _guideRenderKey = string.Empty;
                    RenderGuidedTour();
                    return;
                }
                SelectByTag(destination);
                // Read again after navigating, so changes made during the navigation itself are
                // not taken as a newer request.
                generation = _guideLocationGeneration;
                await Task.Delay(150);
                if (Superseded()) return;
            }
            _guideMessage = null;
            FrameworkElement? target;
            if (step.Target == "ModelActionsButton" && ContentFrame.Content is ModelLibraryPage library)
            {
                // The model library reveals its action button through its own method. A null
                // result means no card is selected, and that case gets its own message.
                target = await library.RevealGuidanceActionsAsync();
                if (Superseded() || GuidePane.Visibility != Visibility.Visible) return;
                if (target is null)
                {
                    _guideMessage = "请先选中一张模特卡片，再点击“定位本步骤”，查看这张卡片右下角的“…”按钮。";
                    _guideRenderKey = string.Empty;
                    RenderGuidedTour();
                    return;
                }
            }
            else
            {
                target = ResolveGuideTarget(step.Target);
            }
            // A missing or hidden control gets a message telling the user to follow the written
            // steps instead of anchoring a tip.
            if (target is null || !GuideTargetVisible(target))
            {
                _guideMessage = "请按右侧步骤说明操作；当前模式下没有显示对应控件，可在免费演练中查看示例。";
                _guideRenderKey = string.Empty;
                RenderGuidedTour();
                return;
            }
            // Scrolls the target into view and waits briefly, then checks again that it is still
            // visible before the tip is anchored to it.
            target.StartBringIntoView();
            await Task.Delay(180);
            if (Superseded() || GuidePane.Visibility != Visibility.Visible || !GuideTargetVisible(target)) return;

            // With an illustration, the step body is left out and the picture goes in a scroller.
            // Its height is the window height minus 220, held between 100 and 280: 600 gives 280,
            // 400 gives 180 and 250 gives 100.
            var illustration = GuidedHelpIllustration.Create(step);
            var tip = new TeachingTip
            {
                Target = target,
                Title = step.Title,
                Subtitle = illustration is null ? step.Body : null,
                Content = illustration is null
                    ? null
                    : new ScrollViewer
                    {
                        Content = illustration,
                        MaxHeight = Math.Max(100, Math.Min(280, XamlRoot.Size.Height - 220)),
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                        HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    },
                IsLightDismissEnabled = true,
                CloseButtonContent = "继续操作",
                PreferredPlacement = step.Target == "ImagePreviewCard" && ContentFrame.Content is ComposerPage && ViewModel.Composer.IsImageMode
                    ? TeachingTipPlacementMode.Right
                    : TeachingTipPlacementMode.Auto,
                MaxWidth = 340,
            };
            // The tip is stored in the target's resources under the key that CloseGuideTip
            // removes, and _guideTip keeps it so it can be closed later.
            target.Resources["GuidedHelpTip"] = tip;
            _guideTip = tip;
            tip.IsOpen = true;
            _guideRenderKey = string.Empty;
            RenderGuidedTour();
        }
        catch (Exception ex)
        {
            Services.Logger.Write("定位引导步骤失败：" + ex.Message);
            _guideMessage = "定位暂不可用，请按步骤说明操作。";
            _guideRenderKey = string.Empty;
            RenderGuidedTour();
        }
    }

    /// <summary>
    /// Turns a guide step key into an element on the current page. Keys with no mapping are used as
    /// element names as they are, and a name the page does not have yields null.
    /// </summary>
    private FrameworkElement? ResolveGuideTarget(string key)
    {
        if (key == "AccountButton") return AccountButton;
        if (key == "GuideCenterButton") return GuideCenterButton;
        if (ContentFrame.Content is not FrameworkElement page) return null;
        var name = key;
        if (page is ComposerPage)
        {
            if (key == "ImagePreviewCard" && ViewModel.Composer.IsImageMode)
            {
                var preview = page.FindName("PhotoClothingPreview") as FrameworkElement;
                // In image mode the preview is used only when it is visible. Otherwise the add
                // button is the target.
                if (preview is null || !GuideTargetVisible(preview)) return page.FindName("PhotoClothingAddButton") as FrameworkElement;
                return preview;
            }
            name = key switch
            {
                "ImagePreviewCard" => ViewModel.Composer.IsImageMode ? "PhotoClothingBorder" : "VideoClothingBorder",
                "AppearanceCard" => ViewModel.Composer.IsImageMode ? "ImageIdentityCard" : "VideoIdentityHost",
                "ReferenceImageCard" or "FlatLayReferenceCard" => "PhotoReferenceBorder",
                "ReferenceVideoCard" => "VideoReferenceAddButton",
                "FlatLayMode" => "PhotoProductChoice",
                "PhotoSettings" => "ImageSettingsFields",
                "GenerateButton" => ViewModel.Composer.IsImageMode ? "ImageFooterCost" : "VideoFooterCost",
                _ => key,
            };
        }
        else if (page is StudioPage)
        {
            name = key switch
            {
                "StudioStylePicker" => "StyleGrid",
                "StudioMaterials" => "MaterialGrid",
                "StudioShotSettings" => "MoreButton",
                "StudioModelPicker" => "IdentityValue",
                "StudioGenerateButton" => "ShootButton",
                _ => key,
            };
        }
        else if (page is ModelLibraryPage library)
        {
            // The model library supplies its action button itself instead of by element name.
            if (key == "ModelActionsButton") return library.GuidanceActionsTarget();
            name = key switch
            {
                "ModelList" => "Gallery",
                "ModelGroomingButton" => "GroomingFilter",
                _ => key,
            };
        }
        else if (page is HistoryPage)
        {
            name = key switch
            {
                "HistoryList" => "HistoryList",
                "HistoryOutput" => "DetailCard",
                _ => key,
            };
        }
        return page.FindName(name) as FrameworkElement;
    }

    private void CloseGuideTip()
    {
        // Incremented even when no tip is open, because the counter also tells any pending
        // LocateGuidedStep that it has been replaced.
        _guideLocationGeneration++;
        if (_guideTip is null) return;
        _guideTip.IsOpen = false;
        _guideTip.Target?.Resources.Remove("GuidedHelpTip");
        _guideTip = null;
    }

    private static bool GuideTargetVisible(FrameworkElement target)
    {
        if (!target.IsLoaded) return false;
        // Walks from the target up through every visual parent. Any element that is not Visible
        // along the way hides the target, so it counts as not visible.
        for (DependencyObject? node = target; node is not null; node = VisualTreeHelper.GetParent(node))
        {
            if (node is UIElement element && element.Visibility != Visibility.Visible) return false;
        }
        return true;
    }

    private void OnGuidanceSizeChanged(object sender, SizeChangedEventArgs e) => UpdateGuidanceLayout();

    private void UpdateGuidanceLayout()
    {
        if (GuidePane is null) return;
        var visible = GuidePane.Visibility == Visibility.Visible;
        // Hosts at least 1040 wide put the guide in a 344-wide side column. Narrower hosts put it
        // in a bottom row.
        var wide = GuidanceHost.ActualWidth >= 1040;
        GuideColumn.Width = visible && wide ? new GridLength(344) : new GridLength(0);
        // The row height is 52% of the host height, held between 240 and 360: 800 gives 360, 500
        // gives 260 and 400 gives 240. A hidden pane gets zero in both directions.
        GuideRow.Height = visible && !wide
            ? new GridLength(Math.Max(240, Math.Min(360, GuidanceHost.ActualHeight * 0.52)))
            : new GridLength(0);
        Grid.SetColumn(GuidePane, wide ? 1 : 0);
        Grid.SetRow(GuidePane, wide ? 0 : 1);
        // The border is drawn on the edge that faces the content: left in the side column, top in
        // the bottom row.
        GuidePane.BorderThickness = wide ? new Thickness(1, 0, 0, 0) : new Thickness(0, 1, 0, 0);
    }

    [Conditional("DEBUG")]
    private void StartGuidedHelpProbe()
    {
    }

    private async Task ProbeNavigationAsync()
    {
        var output = EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_NAVIGATION_PROBE");
        // Runs only when both an output path and a data root are given in the environment, and
        // does nothing in normal use.
        if (string.IsNullOrWhiteSpace(output) || string.IsNullOrWhiteSpace(EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_DATA_ROOT"))) return;
        try
        {
            await Task.Delay(500);
            var pages = new Dictionary<string, object?>();
            var samples = new List<object>();
            // Three passes over seven pages give 21 timed samples. Each sample times SelectByTag
            // together with a forced layout pass.
            for (var cycle = 0; cycle < 3; cycle++)
            {
                foreach (var tag in new[] { "shoot-photo", "shoot-video", "history", "settings", "styles", "models", "garments" })
                {
                    var watch = Stopwatch.StartNew();
                    SelectByTag(tag);
                    ContentFrame.UpdateLayout();
                    var elapsed = watch.Elapsed.TotalMilliseconds;
                    var content = ContentFrame.Content;
                    // Pages from the first pass are recorded as reused. In later passes a page
                    // counts as reused only if the frame shows the same object instance as in the
                    // first pass.
                    var reused = cycle == 0 || pages.TryGetValue(tag, out var first) && first == content;
                    if (cycle == 0) pages[tag] = content;
                    samples.Add(new { cycle, tag, elapsedMs = Math.Round(elapsed, 2), reused });
                    await Task.Delay(200);
                }
            }
            SelectByTag("shoot-photo");
            await Task.Delay(500);
            // Returns to the photo page and waits, then reports how many previews that page has
            // loaded, or 0 if another page is showing.
            var loadedPreviews = (ContentFrame.Content as ComposerPage)?.LoadedPreviewCount ?? 0;
            var json = JsonSerializer.Serialize(new { samples, loadedPreviews }, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(output, json);
        }
        catch (Exception ex)
        {
            // Writes the error to the same output path, so whoever reads the file gets a result
            // either way.
            await File.WriteAllTextAsync(output, JsonSerializer.Serialize(new { error = ex.ToString() }));
        }
    }

    [Conditional("DEBUG")]
    private void StartVideoIdentityProbe()
    {
    }

    private int TopUpAmountCent
    {
        get
        {
            // Treats a missing control as 0. NaN, values under 1 and values over 100000 all give 0
            // cents.
            var amount = TopUpAmount?.Value ?? 0;
            if (double.IsNaN(amount) || amount < 1 || amount > 100000) return 0;
            // Converts to cents, rounding halves away from zero. 12.5 gives 1250, and 0.5 gives 0
            // because it is under the minimum.
            return (int)Math.Round(amount * 100, MidpointRounding.AwayFromZero);
        }
    }

    private static string CloudBaseUrl
    {
        get
        {
            // The environment variable is checked first, then the saved setting, then the built-in
            // address.
            var environment = EnvironmentPaths.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL");
            // Trimming spaces and trailing slashes makes a value with or without a trailing slash
            // give the same base.
            if (!string.IsNullOrWhiteSpace(environment)) return environment.Trim().TrimEnd('/');
            var stored = Services.Settings.CloudBaseUrl;
            if (!string.IsNullOrWhiteSpace(stored)) return stored.Trim().TrimEnd('/');
            return "https://lab.studio-cloud.example:18444/cloud";
        }
    }

    private GuidedTourDocument _guideDocument = new();

    /// <summary>
    /// A 400 ms UI-thread timer used by the guide.
    /// </summary>
    private readonly DispatcherTimer _guideTimer = new()
    {
        Interval = TimeSpan.FromMilliseconds(400),
    };

    /// <summary>当前本地身份的引导作用域。</summary>
    private string _guideScope = string.Empty;

    /// <summary>可见引导的完整呈现键；相同时跳过 UI 重建，避免面板闪动。</summary>
    private string _guideRenderKey = string.Empty;

    /// <summary>本次运行中的云端账号令牌（仅内存）。</summary>
    private string _cloudAccountToken = string.Empty;

    /// <summary>本次登录的邮箱。</summary>
    private string _cloudAccountEmail = string.Empty;

    /// <summary>「充值」返回的支付页地址。</summary>
    private string _topUpPayUrl = string.Empty;

    /// <summary>
    /// Last submit error that was shown as a dialog. It is cleared when the error clears, so a
    /// later identical failure shows again.
    /// </summary>
    private string _lastSubmitErrorShown = string.Empty;
    /// <summary>
    /// Last job failure notice shown as a dialog, handled the same way as the submit error above.
    /// </summary>
    private string _lastJobFailureShown = string.Empty;

    /// <summary>界面当前展示的下级账号。</summary>
    private List<CloudSubaccountInfo> _admItems = new();
}
