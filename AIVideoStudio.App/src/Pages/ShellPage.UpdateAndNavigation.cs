/*
 * Runs the shell page's two update flows, its contact QR dialog and its left-menu navigation. The
 * automatic flow reuses an installer cached in the temp "aivideo-update" folder when its size and
 * SHA-256 match the release, or downloads a fresh one, then waits for the user to press restart.
 * The manual "new version" dialog downloads into the same folder and then either hands off to the
 * installer and exits or opens the setup through the shell. Both flows keep a downloading flag, a
 * cancellation source and a closing-for-restart flag in fields, so closing a dialog cancels a
 * running download but never one whose installer has already taken over. Navigation maps menu tags
 * to page types behind sign-in and permission gates, and `_navigating` makes selection events
 * raised during its own frame navigations be ignored.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

/// <summary>外壳容器：左侧导航栏 + 右侧内容区，承载首页与各业务页。</summary>
public sealed partial class ShellPage : Page
{
    /// <summary>自动更新：下载（或复用已下载并校验通过的）安装包，完成后等待用户点「立即重启」。</summary>
    private async Task DownloadAutoUpdateAsync()
    {
        // The release is copied to a local because closing the dialog runs ResetAutoUpdateState,
        // which nulls the field while this download may still be running.
        var release = _autoUpdateRelease;
        if (release is null || _autoUpdateDownloading) return;

        // The cancellation source is published in a field so OnAutoUpdateDialogClosing can cancel
        // this run.
        _autoUpdateDownloading = true;
        var cancellation = new CancellationTokenSource();
        _autoUpdateCancellation = cancellation;
        // This is the same temp folder the manual update flow downloads into.
        var directory = Path.Combine(Path.GetTempPath(), "aivideo-update");
        try
        {
            App.ViewModel.StatusBar = "正在自动更新到 " + release.Version + "…";
            // A path comes back only when a file with the release's exact byte size already
            // exists.
            var cached = FindCachedSetup(release, directory);
            if (cached is not null)
            {
                AutoUpdStatus.Text = "正在校验已下载的安装包…";
                // Verification fails whenever the release carries no SHA-256, so in that case a
                // cached file is deleted and downloaded again.
                if (await VerifyCachedSetupAsync(cached, release, cancellation.Token))
                {
                    Services.Logger.Write($"自动更新：复用已下载的 {release.Version} 安装包（{cached}）。");
                    MarkAutoUpdateReady(cached);
                    return;
                }
                Services.Logger.Write("自动更新：缓存的 " + release.Version + " 安装包校验失败，删除后重新下载。");
                // A failed delete is ignored, and the download below still runs.
                try { File.Delete(cached); }
                catch { }
            }

            Services.Logger.Write($"自动更新：开始下载 {release.Version}（{release.SizeDisplay}）。");
            // Progress<double> is built here on the UI thread, so its callback is posted back to
            // the UI thread and can touch the controls.
            var progress = new Progress<double>(value => ApplyAutoUpdateProgress(value, release));
            var setup = await Services.Updates.DownloadAsync(release, directory, progress, cancellation.Token);
            // This re-check covers a cancel that arrives just as the download completes, so the
            // cancelled branch runs instead of the ready state.
            cancellation.Token.ThrowIfCancellationRequested();
            Services.Logger.Write("自动更新：" + release.Version + " 下载并校验完成，等待用户点「立即重启」。");
            MarkAutoUpdateReady(setup);
        }
        catch (OperationCanceledException)
        {
            Services.Logger.Write("自动更新下载已取消。");
            AutoUpdStatus.Text = "已取消下载。";
            // On both cancel and failure the primary button becomes "Retry"; a click then finds no
            // setup path and starts this method again.
            AutoUpdateDialog.PrimaryButtonText = "重试";
            AutoUpdateDialog.IsPrimaryButtonEnabled = true;
            AutoUpdateDialog.CloseButtonText = "稍后";
            App.ViewModel.StatusBar = "已取消自动更新。";
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"自动更新失败：{ex}");
            App.ViewModel.StatusBar = "自动更新失败：" + ex.Message;
            AutoUpdStatus.Text = "更新失败：" + ex.Message;
            AutoUpdateDialog.PrimaryButtonText = "重试";
            AutoUpdateDialog.IsPrimaryButtonEnabled = true;
            AutoUpdateDialog.CloseButtonText = "稍后";
            AutoUpdProgress.IsIndeterminate = false;
        }
        finally
        {
            _autoUpdateDownloading = false;
            // The shared field is cleared only if it still refers to this run's source, and the
            // source is disposed on every exit path.
            if (ReferenceEquals(_autoUpdateCancellation, cancellation)) _autoUpdateCancellation = null;
            cancellation.Dispose();
        }
    }

    private void ApplyAutoUpdateProgress(double value, ClientRelease release)
    {
        // Progress reports are posted asynchronously and can land after the finally block has
        // cleared the flag; such late reports are dropped so they cannot overwrite the final
        // status.
        if (!_autoUpdateDownloading) return;
        // A negative value is treated as an unknown size, and the bar switches to indeterminate.
        if (value < 0)
        {
            AutoUpdProgress.IsIndeterminate = true;
            AutoUpdStatus.Text = "正在下载…";
            return;
        }
        // Example: a value of 0.5 with SizeBytes 104857600 shows "50%（50.0 / 100.0 MB）". When
        // SizeBytes is 0, only the percentage is shown.
        var fraction = Math.Clamp(value, 0d, 1d);
        AutoUpdProgress.IsIndeterminate = false;
        AutoUpdProgress.Value = fraction * 100;
        AutoUpdStatus.Text = release.SizeBytes > 0
            ? $"正在下载… {fraction * 100:F0}%（{fraction * release.SizeBytes / 1024d / 1024d:F1} / {release.SizeBytes / 1024d / 1024d:F1} MB）"
            : $"正在下载… {fraction * 100:F0}%";
    }

    private void MarkAutoUpdateReady(string setup)
    {
        // This path is what OnAutoUpdateDialogPrimary launches; that handler treats a null or
        // missing file as "download again".
        _autoUpdateSetup = setup;
        AutoUpdProgress.Visibility = Visibility.Visible;
        AutoUpdProgress.IsIndeterminate = false;
        AutoUpdProgress.Value = 100;
        AutoUpdStatus.Text = "更新已下载并校验完成。点「立即重启」关闭客户端并完成安装。";
        AutoUpdExplain.Text = "点「立即重启」后客户端会自动关闭、安装并重新打开；点「稍后」可以继续使用当前版本，下次启动再装。";
        AutoUpdateDialog.PrimaryButtonText = "立即重启";
        AutoUpdateDialog.IsPrimaryButtonEnabled = true;
        AutoUpdateDialog.CloseButtonText = "稍后";
        // The field is read here, so if the state was already reset the version part is left
        // empty.
        App.ViewModel.StatusBar = "新版本 " + _autoUpdateRelease?.Version + " 已下载，点「立即重启」完成安装。";
    }

    /// <summary>临时目录里已有大小吻合的同版本安装包时返回其路径，否则返回 null。</summary>
    private static string? FindCachedSetup(ClientRelease release, string directory)
    {
        try
        {
            // The file name is the last segment of the download URL's path; for example, the path
            // "/dl/Setup.exe" gives "Setup.exe".
            var fileName = Path.GetFileName(new Uri(release.DownloadUrl).AbsolutePath);
            // The fallback name is used when the URL path ends without a file name, such as a
            // trailing slash.
            if (string.IsNullOrWhiteSpace(fileName)) fileName = "AIVIDEO-Setup-" + release.Version + ".exe";
            var path = Path.Combine(directory, fileName);
            if (!File.Exists(path)) return null;
            // A release whose SizeBytes is 0 or negative never reuses a cached file. A malformed
            // URL throws, the catch handles it, and the result is null.
            return release.SizeBytes > 0 && new FileInfo(path).Length == release.SizeBytes ? path : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>校验缓存安装包的 SHA-256；发布信息没带校验值时无法确认，视为不通过（改为重新下载）。</summary>
    private static async Task<bool> VerifyCachedSetupAsync(string path, ClientRelease release, CancellationToken cancellationToken)
    {
        // Without a published hash the file cannot be confirmed, so false forces a fresh download.
        if (string.IsNullOrWhiteSpace(release.Sha256)) return false;
        // Hashing runs on the thread pool to keep the UI responsive. The token only prevents the
        // task from starting; it does not stop hashing already in progress.
        var hash = await Task.Run(() =>
        {
            using var stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }, cancellationToken);
        // Convert.ToHexString returns uppercase, so the comparison ignores case to accept a
        // lowercase published hash.
        return string.Equals(hash, release.Sha256, StringComparison.OrdinalIgnoreCase);
    }

    private void OnAutoUpdateDialogPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Every click cancels the default close, so the dialog leaves only through process exit or
        // its close button.
        args.Cancel = true;
        if (_autoUpdateDownloading) return;
        // A running generation task blocks the restart because the installer closes the client;
        // the dialog stays open with this message.
        if (ViewModel.IsRunning)
        {
            AutoUpdStatus.Text = "有任务正在运行。等任务结束后再点「立即重启」——升级会关闭客户端。";
            return;
        }
        // If there is no setup path, or the file has disappeared, the click restarts the download.
        // This is how "Retry" works after a cancel or failure.
        if (string.IsNullOrWhiteSpace(_autoUpdateSetup) || !File.Exists(_autoUpdateSetup))
        {
            if (_autoUpdateRelease is not null) _ = DownloadAutoUpdateAsync();
            return;
        }
        try
        {
            // The flag is set before launching so the closing handler neither cancels nor resets
            // anything while the process exits.
            _autoUpdateClosingForRestart = true;
            Services.Logger.Write("自动更新：用户点「立即重启」，启动安装 " + _autoUpdateSetup + " 并退出客户端。");
            Services.ApplyUpdateAndRestart(_autoUpdateSetup);
            Environment.Exit(0);
        }
        catch (Exception ex)
        {
            // Clearing the flag on failure lets later closes of the dialog cancel and reset as
            // usual.
            _autoUpdateClosingForRestart = false;
            Services.Logger.Write($"自动更新启动安装失败：{ex}");
            AutoUpdStatus.Text = "启动安装失败：" + ex.Message;
            AutoUpdateDialog.PrimaryButtonText = "重试";
            AutoUpdateDialog.IsPrimaryButtonEnabled = true;
        }
    }

    private void OnAutoUpdateDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // Once a restart is under way, closing must not touch the state.
        if (_autoUpdateClosingForRestart) return;
        if (_autoUpdateDownloading)
        {
            Services.Logger.Write("自动更新框已关闭，取消下载。");
            // Cancelling here makes DownloadAutoUpdateAsync take its OperationCanceledException
            // branch.
            _autoUpdateCancellation?.Cancel();
        }
        else if (!string.IsNullOrWhiteSpace(_autoUpdateSetup))
        {
            Services.Logger.Write("自动更新：用户选择稍后（" + _autoUpdateRelease?.Version + " 已下载，安装包保留）。");
        }
        // The reset runs on every close that is not a restart, including "later". A downloaded
        // file stays on disk, and FindCachedSetup can reuse it on a later run.
        ResetAutoUpdateState();
    }

    private void ResetAutoUpdateState()
    {
        // The retry loop and TryResumeAutoUpdate both stop when this flag is set; the reset clears
        // it.
        _autoUpdateRunning = false;
        _autoUpdateRelease = null;
        _autoUpdateSetup = null;
    }

    /// <summary>有待处理的自动更新时，每 5 秒尝试恢复一次，最多 60 次。</summary>
    private void ScheduleAutoUpdateRetry()
    {
        // Only one retry loop runs at a time; the finally block below releases the flag.
        if (_autoUpdateRetryScheduled) return;
        var dispatcher = DispatcherQueue;
        if (dispatcher is null) return;
        _autoUpdateRetryScheduled = true;
        // The loop waits on the thread pool and posts each attempt to the UI thread. It ends when
        // nothing is pending or an auto-update is running, after at most 60 × 5 s = 5 minutes.
        _ = Task.Run(async () =>
        {
            try
            {
                for (var i = 0; i < 60; i++)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                    if (_pendingAutoUpdate is null || _autoUpdateRunning) return;
                    dispatcher.TryEnqueue(TryResumeAutoUpdate);
                }
            }
            finally
            {
                _autoUpdateRetryScheduled = false;
            }
        });
    }

    private void TryResumeAutoUpdate()
    {
        var dispatcher = DispatcherQueue;
        // When called off the UI thread, the method re-posts itself to the dispatcher, because it
        // reads view-model and page state.
        if (dispatcher is not null && !dispatcher.HasThreadAccess)
        {
            dispatcher.TryEnqueue(TryResumeAutoUpdate);
            return;
        }
        // While a task is running, the pending release is kept, so the next retry tick tries
        // again.
        if (_pendingAutoUpdate is null || ViewModel.IsRunning || _autoUpdateRunning) return;
        var release = _pendingAutoUpdate;
        // The pending release is cleared before starting, so a later retry tick cannot start the
        // same release a second time.
        _pendingAutoUpdate = null;
        AutoUpdateAsync(release);
    }

    /// <summary>后台检测到新版本时弹出「发现新版本」对话框。</summary>
    private async void OnUpdateAvailable(UpdateCheckResult result)
    {
        // The exception is caught and logged here because an exception escaping an async void
        // handler reaches no caller.
        try { await ShowUpdateAsync(result); }
        catch (Exception ex) { Services.Logger.Write("显示更新提示失败：" + ex.Message); }
    }

    /// <summary>主界面 ViewModel。</summary>
    public AIVideoStudio.App.ViewModels.MainViewModel ViewModel { get; }

    /// <summary>显示发现的新版本。</summary>
    public async Task ShowUpdateAsync(UpdateCheckResult result)
    {
        if (!result.HasUpdate || result.Release is null) return;
        // A second prompt that arrives during a download is ignored, so the dialog's contents are
        // not replaced mid-download.
        if (_updateDownloading)
        {
            Services.Logger.Write("更新包正在下载，忽略重复的更新提示。");
            return;
        }
        // This release is the one OnUpdateDialogPrimary downloads when the user confirms.
        _pendingRelease = result.Release;
        UpdVersionLine.Text = $"当前版本 {AIVideoStudio.Core.Services.UpdateService.CurrentVersion} → 新版本 {result.Release.Version}（{result.Release.SizeDisplay}）";
        if (!string.IsNullOrWhiteSpace(result.Release.Notes))
        {
            UpdNotes.Text = result.Release.Notes;
            UpdNotesScroll.Visibility = Visibility.Visible;
        }
        else
        {
            UpdNotesScroll.Visibility = Visibility.Collapsed;
        }
        // 重置进度 / 状态（上一次可能停留在失败提示里）。
        UpdProgress.IsIndeterminate = false;
        UpdProgress.Value = 0;
        UpdProgress.Visibility = Visibility.Collapsed;
        UpdStatus.Visibility = Visibility.Collapsed;
        UpdateDialog.CloseButtonText = "稍后";
        // Installed copies can be updated in place; other copies only get the installer opened,
        // which matches the branch in OnUpdateDialogPrimary.
        UpdExplain.Text = Services.IsInstalledCopy
            ? "点「立即更新」会下载新版本、关闭客户端并在后台自动重装，装完自动重新打开。\n有任务正在生成时请先等它跑完 —— 升级会关掉客户端。"
            : "当前这份客户端不是用安装程序装的（开发/绿色副本），不能就地升级。\n点「立即更新」会下载安装包并打开安装向导，你可以选择装到别处。";
        await ShowDialogAsync(UpdateDialog);
    }

    /// <summary>「立即更新」：下载并安装当前显示的版本。
    /// 进度条 + 状态显示在「发现新版本」对话框里。
    /// 成功 → 安装程序接手、客户端退出；任何失败都只提示，客户端照常运行。</summary>
    private async void OnUpdateDialogPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // With no pending release, the click is not cancelled, so the dialog simply closes.
        if (_pendingRelease is null) return;
        args.Cancel = true;
        if (_updateDownloading)
        {
            Services.Logger.Write("更新正在下载，忽略重复的「立即更新」。");
            return;
        }
        var release = _pendingRelease;
        Services.Logger.Write($"开始下载更新 {release.Version}（{release.SizeDisplay}）。");

        _updateDownloading = true;
        // The flag is reset so a previous handed-off run does not suppress cancellation for this
        // one.
        _updateDialogClosingForUpdate = false;
        var cancellation = new CancellationTokenSource();
        _updateDownloadCancellation = cancellation;
        // During the download only the close button stays active, and it is relabelled so that
        // closing means cancelling.
        UpdateDialog.IsPrimaryButtonEnabled = false;
        UpdateDialog.IsSecondaryButtonEnabled = false;
        UpdateDialog.CloseButtonText = "取消下载";
        UpdProgress.Visibility = Visibility.Visible;
        UpdProgress.IsIndeterminate = true;
        UpdProgress.Value = 0;
        UpdStatus.Visibility = Visibility.Visible;
        UpdStatus.Text = "正在连接下载服务器…";

        try
        {
            var scratch = Path.Combine(Path.GetTempPath(), "aivideo-update");
            // This repeats the ApplyAutoUpdateProgress formatting for this dialog's controls,
            // without a check for late reports.
            var progress = new Progress<double>(value =>
            {
                if (value < 0)
                {
                    UpdProgress.IsIndeterminate = true;
                    UpdStatus.Text = "正在下载…";
                    return;
                }
                var fraction = Math.Clamp(value, 0d, 1d);
                UpdProgress.IsIndeterminate = false;
                UpdProgress.Value = fraction * 100;
                UpdStatus.Text = release.SizeBytes > 0
                    ? $"正在下载… {fraction * 100:F0}%（{fraction * release.SizeBytes / 1024d / 1024d:F1} / {release.SizeBytes / 1024d / 1024d:F1} MB）"
                    : $"正在下载… {fraction * 100:F0}%";
            });
            var setup = await Services.Updates.DownloadAsync(release, scratch, progress, cancellation.Token);
            // A cancel that arrives as the download returns still leads to the cancelled message
            // rather than to installing.
            cancellation.Token.ThrowIfCancellationRequested();
            if (Services.IsInstalledCopy)
            {
                UpdStatus.Text = "下载并校验完成，正在重装…";
                // The flag is set before the hand-off so the closing handler does not cancel
                // anything while the process exits.
                _updateDialogClosingForUpdate = true;
                Services.ApplyUpdateAndRestart(setup);
                Services.Logger.Write("安装程序已启动，退出客户端以释放安装文件。");
                Environment.Exit(0);
                return;
            }
            // 不是通过安装程序安装的客户端（开发调试、绿色拷贝）：不能就地升级，
            // 只打开安装包让用户手动安装。
            UpdStatus.Text = "下载并校验完成，正在打开安装向导…";
            // UseShellExecute opens the setup file through its shell association; the dialog is
            // then hidden with the flag set, so the close does not cancel anything.
            Process.Start(new ProcessStartInfo(setup) { UseShellExecute = true });
            _updateDialogClosingForUpdate = true;
            sender.Hide();
        }
        catch (OperationCanceledException)
        {
            Services.Logger.Write("更新下载已取消。");
            // The cancel comes from OnUpdateDialogClosing when the dialog is closed mid-download.
            UpdStatus.Text = "已取消下载。";
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"更新失败：{ex}");
            UpdStatus.Text = "更新失败：" + ex.Message;
        }
        finally
        {
            // The finally block restores the idle dialog after every outcome except process exit,
            // so the primary button can start another attempt.
            _updateDownloading = false;
            _updateDownloadCancellation = null;
            cancellation.Dispose();
            UpdateDialog.IsPrimaryButtonEnabled = true;
            UpdateDialog.IsSecondaryButtonEnabled = true;
            UpdateDialog.CloseButtonText = "稍后";
            UpdProgress.IsIndeterminate = false;
        }
    }

    /// <summary>正在下载时对话框被关闭，就取消下载；安装程序已经接手时不取消。</summary>
    private void OnUpdateDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        if (!_updateDownloading || _updateDialogClosingForUpdate) return;
        Services.Logger.Write("更新对话框已关闭，取消下载。");
        _updateDownloadCancellation?.Cancel();
    }

    /// <summary>兜底：让用户能手动打开下载页。</summary>
    private void OnUpdateDialogOpenPage(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        try { Services.OpenDownloadPage(); }
        catch (Exception ex) { Services.Logger.Write("打开发布页失败：" + ex.Message); }
    }

    private void OnNavigationRequested(string tag)
    {
        // The guided help tag opens help directly instead of selecting a menu item.
        if (tag == "guided-help")
        {
            OpenGuidedHelp();
            return;
        }

        // Example: the tag "garment:a%20b" selects the garment library, then the 8-character
        // prefix is removed and "a b" is passed to OpenForRefinementAsync.
        if (tag.StartsWith("garment:", StringComparison.Ordinal))
        {
            SelectByTag("garments");
            // The garment is opened only if the frame now holds the garment library page;
            // otherwise the request is dropped.
            if (ContentFrame.Content is GarmentLibraryPage page)
                _ = page.OpenForRefinementAsync(Uri.UnescapeDataString(tag.Substring(8)));
            return;
        }

        SelectByTag(tag);
    }

    public void ShowTaskHistory()
    {
        // Only top-level menu items are searched, and First throws if none carries the "history"
        // tag.
        Nav.SelectedItem = Nav.MenuItems.OfType<NavigationViewItem>()
            .First(item => string.Equals(item.Tag as string, "history", StringComparison.Ordinal));
    }

    public void ShowPhotoWorkspace() => SelectByTag("shoot-photo");

    public void ShowBuyerShow() => SelectByTag("buyer-show");

    public void ShowStyleLibrary() => SelectByTag("styles");

    private async void OnContactButtonClick(object sender, RoutedEventArgs e)
    {
        await ShowContactDialogAsync();
    }

    /// <summary>打开客服二维码；先显示内置的默认二维码，再从后台拉取标题/副标题/二维码替换。</summary>
    private async Task ShowContactDialogAsync()
    {
        // This guard stops a second click from stacking another contact dialog.
        if (_contactDialogOpen) return;
        _contactDialogOpen = true;
        try
        {
            ContactDialog.Title = "联系我";
            ContactSubtitle.Text = "微信扫码添加客服";
            ContactStatus.Text = "正在加载二维码…";
            ContactQrLoading.IsActive = true;
            // The built-in QR code is shown first and stays on screen unless LoadContactQrAsync
            // replaces it.
            ContactQrImage.Source = new BitmapImage(new Uri("ms-appx:///Assets/contact/contact-qr.png"));

            // The dialog is started without awaiting, so the QR loads while it is visible; the
            // show task is awaited afterwards.
            var shown = ShowDialogAsync(ContactDialog);
            await LoadContactQrAsync();
            await shown;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("打开联系人二维码失败：" + ex.Message);
        }
        finally
        {
            _contactDialogOpen = false;
            ContactQrLoading.IsActive = false;
        }
    }

    /// <summary>从后台拉联系人信息 + 二维码，下载到缓存目录后显示。
    /// 任一步骤失败、没有上传二维码、下载返回空 → 都留着内置默认二维码。</summary>
    private async Task LoadContactQrAsync()
    {
        try
        {
            // One 12-second timeout covers the info request, the QR download and the file write
            // together.
            var contact = new CloudContactClient(Services.HttpClient, CloudBaseUrl);
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(12));
            var support = await contact.GetAsync(timeout.Token);
            if (support is null)
            {
                ContactStatus.Text = "显示内置二维码";
                return;
            }
            // Empty texts from the backend fall back to the built-in title and subtitle.
            ContactDialog.Title = string.IsNullOrWhiteSpace(support.Title) ? "联系我" : support.Title;
            ContactSubtitle.Text = string.IsNullOrWhiteSpace(support.Subtitle) ? "微信扫码添加客服" : support.Subtitle;
            if (!support.HasQr || string.IsNullOrWhiteSpace(support.QrUrl))
            {
                ContactStatus.Text = "显示内置二维码";
                return;
            }

            var bytes = await contact.DownloadQrAsync(support.QrUrl, timeout.Token);
            if (bytes is null || bytes.Length == 0)
            {
                ContactStatus.Text = "显示内置二维码";
                return;
            }
            // The file is named from the first 16 hex characters of the image's SHA-256,
            // lowercased. The same image maps to the same file and is written once, and a changed
            // image gets a new name.
            var digest = Convert.ToHexString(SHA256.HashData(bytes))[..16].ToLowerInvariant();
            var directory = Path.Combine(AppPaths.RootDirectory, "contact");
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, $"qr-{digest}.png");
            if (!File.Exists(path)) await File.WriteAllBytesAsync(path, bytes, timeout.Token);
            ContactQrImage.Source = new BitmapImage(new Uri(path));
            ContactStatus.Text = support.UsingDefault ? "使用后台默认二维码" : "二维码已从后台更新";
        }
        catch (OperationCanceledException)
        {
            ContactStatus.Text = "显示内置二维码";
        }
        catch (Exception ex)
        {
            Services.Logger.Write("联系人二维码加载失败：" + ex.Message);
            ContactStatus.Text = "显示内置二维码";
        }
        finally { ContactQrLoading.IsActive = false; }
    }

    private void OnNavItemInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
    {
        if (args.InvokedItemContainer is NavigationViewItem { Tag: string tag })
        {
            // The workspace mode flags are set whenever one of these items is invoked, in addition
            // to the same sync in OnNavSelectionChanged.
            if (tag is "shoot-video" or "shoot-photo" or "shoot-long-video")
            {
                ViewModel.Composer.IsImageMode = tag == "shoot-photo";
                ViewModel.Composer.IsLongVideoWorkspace = tag == "shoot-long-video";
            }
            if (tag is "styling-center" or "styles")
            {
                // 已停在风格库时重新点菜单，也要带上分区参数重新导航。
                if (ContentFrame.CurrentSourcePageType == typeof(StyleLibraryPage))
                {
                    // With `_navigating` set, OnNavSelectionChanged ignores any selection event
                    // raised by this navigation.
                    _navigating = true;
                    try { ContentFrame.Navigate(typeof(StyleLibraryPage), tag); }
                    finally { _navigating = false; }
                }
            }
        }
    }

    private void OnNavSelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // Selections raised by this page's own navigations, and items without a string tag, are
        // ignored.
        if (_navigating || args.SelectedItem is not NavigationViewItem { Tag: string tag }) return;

        // Every page needs sign-in. The selection is dropped, and the sign-in prompt appears only
        // after the guide has loaded.
        if (!AIVideoStudio.Core.Services.CloudIdentity.IsSignedIn(Services.Settings))
        {
            // Startup selection may arrive before the accepted-agreement gate finishes. Never preempt legal gating.
            if (_guideLoaded) RequireClientSignIn();
            return;
        }

        // The refresh is not awaited, so the Qianchuan check below uses the access value already
        // held.
        _ = RefreshQianchuanAccessAsync();
        // A tag the account may not use redirects to the composer instead of opening its page.
        if (tag == "print-center" && !AIVideoStudio.Core.Services.CloudAdmin.CanUsePrintCenter(Services.Settings))
        {
            SelectByTag("composer");
            return;
        }
        if (tag == "qianchuan-material"
            && !AIVideoStudio.App.Platform.QianchuanAccess.Allowed)
        {
            SelectByTag("composer");
            return;
        }

        // Unlisted tags, including "composer" and the three "shoot-" tags, fall through to
        // ComposerPage.
        var target = tag switch
        {
            "studio" => typeof(StudioPage),
            "ootd-video" => typeof(OotdPage),
            "buyer-show" => typeof(PhotoBatchPage),
            "buyer-show-templates" => typeof(BuyerShowPage),
            "batch" => typeof(BatchPage),
            "garments" => typeof(GarmentLibraryPage),
            "detail-production" => typeof(DetailProductionPage),
            "auto-listing" => typeof(AutoListingPage),
            "qianchuan-material" => typeof(QianchuanMaterialPage),
            "print-center" => typeof(PrintCenterPage),
            "models" => typeof(ModelLibraryPage),
            "styles" => typeof(StyleLibraryPage),     // 兼容旧导航项
            "styling-center" => typeof(StyleLibraryPage),
            "history" => typeof(HistoryPage),
            "douyin" => typeof(DouyinPage),
            "settings" => typeof(SettingsPage),
            "subaccounts" => typeof(SubaccountsPage),
            "owner-tasks" => typeof(SubaccountsPage),
            _ => typeof(ComposerPage),
        };
        // 拍摄/长视频工作区共用 ComposerPage,靠 composer.IsImageMode / IsLongVideoWorkspace 区分;左侧菜单入口在此同步。
        if (tag is "shoot-video" or "shoot-photo" or "shoot-long-video")
        {
            ViewModel.Composer.IsImageMode = tag == "shoot-photo";
            ViewModel.Composer.IsLongVideoWorkspace = tag == "shoot-long-video";
        }
        // 「生图」工作区固定为图片模式。
        if (tag == "studio") ViewModel.Composer.IsImageMode = true;
        // 这些入口即使已停在目标页也重新导航；其余入口只在目标页变化或内容为空时导航。
        bool reactivateTarget = tag is "owner-tasks" or "subaccounts" or "qianchuan-material"
            || tag is "styling-center" or "styles";
        // Other tags navigate only when the page type differs or the frame is empty; re-selecting
        // the current page keeps its existing state.
        if (reactivateTarget || ContentFrame.CurrentSourcePageType != target || ContentFrame.Content == null)
        {
            _navigating = true;
            try
            {
                Services.Logger.Write("页面导航：" + tag + " → " + target.Name);
                // Only these tags are passed as the navigation parameter, so the target page can
                // tell its section apart; for example, "shoot-photo" opens ComposerPage with
                // "shoot-photo", while "history" passes null.
                ContentFrame.Navigate(target, tag is "owner-tasks" or "shoot-video" or "shoot-photo" or "shoot-long-video"
                    or "styling-center" or "styles" ? tag : null);
            }
            finally { _navigating = false; }
        }
    }

    private void OnOpenGuide(object sender, RoutedEventArgs e) => OpenGuidedHelp();

    private async void OnOpenReconciliation(object sender, RoutedEventArgs e)
    {
        // Reconciliation is available only to the main account; for any other account the handler
        // returns without showing anything.
        if (!AIVideoStudio.Core.Services.CloudIdentity.IsUsingMainAccount(Services.Settings)) return;
        RecAccountLine.Text = ViewModel.AccountEmailText + " · " + ViewModel.AccountSubaccountText;
        RecSummaryLine.Text = string.Empty;
        RecStatusLine.Text = string.Empty;
        // The dialog opens first with blank lines, and the data loads while it is visible; a load
        // error is only logged.
        var shown = ShowDialogAsync(ReconciliationDialog);
        try { await ViewModel.ResetAndLoadReconciliationAsync(); RecSummaryLine.Text = ViewModel.ReconciliationSummary; }
        catch (Exception ex) { Services.Logger.Write($"对账明细打开时出错：{ex}"); }
        await shown;
    }

    private async void OnReconciliationRefresh(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        args.Cancel = true;   // 刷新不关窗口
        // After a reload, the summary line is refreshed from the view model.
        try { await ViewModel.ReloadReconciliationAsync(); RecSummaryLine.Text = ViewModel.ReconciliationSummary; }
        catch (Exception ex) { Services.Logger.Write($"对账明细刷新出错：{ex}"); }
    }

    private void OnRefreshAccount(object sender, RoutedEventArgs e) => ViewModel.RefreshAccountCommand.Execute(null);

    /// <summary>账户菜单：子账号管理（仅主账号可用）。</summary>
    private async void OnManageSubaccounts(object sender, RoutedEventArgs e)
    {
        // The check is repeated here because the handler may be reached while a subaccount is
        // active.
        if (!AIVideoStudio.Core.Services.CloudIdentity.IsUsingMainAccount(Services.Settings)) return;
        ContentFrame.Navigate(typeof(SubaccountsPage));
        Nav.SelectedItem = SubaccountsNavItem;
        // Over the page, the admin dialog: create, rename, quota, Qianchuan, sign-in, enable, delete.
        ClearSubaccountAdminInputs();
        // The admin data is reloaded before the dialog opens, so it shows current values.
        await AdmReloadAsync();
        await ShowDialogAsync(SubaccountAdminDialog);
    }
}
