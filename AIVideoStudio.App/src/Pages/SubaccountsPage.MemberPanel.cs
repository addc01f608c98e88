using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI;
namespace AIVideoStudio.App.Pages;

/// <summary>Main-account panel for managing child accounts.</summary>
public sealed partial class SubaccountsPage : Page
{
    void QueuePoster(Image image, Func<CancellationToken, Task> load)
    {
        CancellationTokenSource? request = null;
        image.EffectiveViewportChanged += async (_, args) =>
        {
            var view = args.EffectiveViewport;
            // Visible only when the effective viewport overlaps the image's own bounds with a
            // non-empty area; rows scrolled off by virtualization report a viewport outside
            // 0..ActualWidth/ActualHeight and cancel their pending load.
            bool onScreen = image.IsLoaded && view.Width > 0 && view.Height > 0 && view.X + view.Width > 0 && view.Y + view.Height > 0 && view.X < image.ActualWidth && view.Y < image.ActualHeight;
            if (!onScreen) { request?.Cancel(); return; }
            // At most one load per image at a time, and none once a source is set, so repeated
            // viewport events while scrolling do not start duplicate decodes.
            if (image.Source != null || request != null) return;
            // Linked to the page-wide preview lifetime so leaving the page cancels every poster
            // load, not only off-screen ones.
            var current = CancellationTokenSource.CreateLinkedTokenSource(_previewLife.Token);
            request = current;
            try { await load(current.Token); }
            catch (OperationCanceledException) { }
            finally
            {
                // Clear the slot only if it still holds this request; the token source is disposed
                // either way after the load has ended.
                if (ReferenceEquals(request, current)) request = null;
                current.Dispose();
            }
        };
        // An unloaded (recycled) image drops its source so the next bound job does not show a
        // stale poster.
        image.Unloaded += (_, _) => { request?.Cancel(); image.Source = null; };
    }

    async Task LoadJobThumbnail(CloudManagedJob job, Image image, int generation, CancellationToken ct)
    {
        try
        {
            if (!_model.Authorized) return;
            var assets = job.Assets;
            // Per-account listings may omit assets, so the detail is fetched; the global task view
            // has no selected account to read details for.
            if (assets.Count == 0 && !_model.GlobalTasks && _model.Selected != null)
                assets = (await _model.ReadDetailAsync(job)).Assets;
            // Re-check after the await: the page may have been hidden or authorization lost while
            // the detail was read.
            if (ct.IsCancellationRequested || !_visible || !_model.Authorized) return;
            // Prefer a ready output asset; fall back to any ready asset so jobs without an output
            // still get a poster.
            if ((assets.FirstOrDefault(a => a.Status == "ready" && IsOutput(a)) ?? assets.FirstOrDefault(a => a.Status == "ready")) is { } asset)
                await LoadAssetThumbnail(asset, image, generation, ct);
        }
        catch { }
    }

    Task<string> CachedAsset(CloudJobAsset asset)
    {
        // Key combines id, url, kind and size so a changed asset under the same id is fetched
        // again rather than served from an older download.
        var key = $"{asset.Id}|{asset.Url}|{asset.Kind}|{asset.Bytes}";
        // Concurrent callers for the same asset share one in-flight task instead of downloading
        // twice.
        if (_downloads.TryGetValue(key, out var running)) return running;
        var ct = _previewLife.Token;
        var task = _model.ReadAssetAsync(asset, ct);
        _downloads[key] = task;
        return Finish();
        // Entries live only while the download runs; the reference check keeps a newer task stored
        // under the same key from being removed by an older one finishing.
        async Task<string> Finish()
        {
            try { return await task; }
            finally { if (_downloads.TryGetValue(key, out var current) && ReferenceEquals(current, task)) _downloads.Remove(key); }
        }
    }

    async Task LoadDuration(CloudJobAsset asset, TextBlock label, Border badge, int generation)
    {
        if (!_model.Authorized || IsImage(asset) || string.IsNullOrWhiteSpace(asset.Url)) return;
        // A recorded length above zero skips the probe entirely.
        if (asset.Seconds is { } recorded && recorded > 0) { ShowDuration(label, badge, recorded, generation); return; }
        try
        {
            // Intentionally ffprobe the tenant-authorized asset, not the browser preview. Web preview
            // metadata can expose only ten seconds for an MP4 whose duration box declares the full clip.
            var metadata = await Services.FfmpegService.ProbeAudioFormatAsync(
                _model.RequestAssetUrl(asset), _previewLife.Token);
            // Durations under half a second are treated as unusable and leave the badge hidden.
            if (_model.Authorized && metadata?.Duration is { } seconds && seconds.TotalSeconds >= 0.5)
                ShowDuration(label, badge, seconds.TotalSeconds, generation);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Debug.WriteLine($"[Subaccounts] duration probe failed id={asset.Id}: {ex.Message}"); }

        void ShowDuration(TextBlock text, Border chip, double value, int observed)
        {
            // Discards a result whose render generation has moved on, so a slow probe cannot write
            // into a row reused for another job.
            if (observed != _generation || !ReferenceEquals(label, text) || !ReferenceEquals(badge, chip)) return;
            var whole = (int)Math.Round(value);
            // Rounded to whole seconds; 59.6 shows "60" as "1:00", 125 shows "2:05", 42 shows
            // "42s".
            text.Text = whole >= 60 ? $"{whole / 60}:{whole % 60:00}" : $"{whole}s";
            chip.Visibility = Visibility.Visible;
        }
    }

    async Task LoadAssetThumbnail(CloudJobAsset asset, Image image, int generation, CancellationToken ct)
    {
        try
        {
            if (IsImage(asset)) { image.Source = new BitmapImage(new Uri(await CachedAsset(asset))); return; }
            // The thumbnail file is keyed only by asset id, so it is reused across sessions and
            // rows.
            var path = Path.Combine(AppPaths.TempDir, $"subaccount-job-{asset.Id}.jpg");
            // Cancellation has to cover the ffmpeg renderer: fast virtualized-row navigation would
            // otherwise queue hundreds of full-video decodes, keeping the main panel empty for minutes.
            if (!File.Exists(path) || new FileInfo(path).Length < 512)
                await Services.FfmpegService.CreateVideoThumbnailAsync(_model.RequestAssetUrl(asset), path, ct);
            ct.ThrowIfCancellationRequested();
            // Generation check drops results for a job list that was reloaded meanwhile.
            if (image.Source != null || generation != _model.WorkGeneration || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !File.Exists(path)) return;
            var bytes = await File.ReadAllBytesAsync(path, ct); ct.ThrowIfCancellationRequested();
            // Checked again after the file read, since another load may have filled the image
            // during the await.
            if (image.Source != null || generation != _model.WorkGeneration) return;
            // Decoding at 360 px wide keeps memory low for full-size frames in list rows.
            var bitmap = new BitmapImage { DecodePixelWidth = 360 };
            // The source is assigned before decoding finishes so the null check above sees this
            // image as taken.
            image.Source = bitmap; await bitmap.SetSourceAsync(new MemoryStream(bytes).AsRandomAccessStream());
        }
        catch (OperationCanceledException) { throw; }
        catch { image.Source = null; }
    }

    async Task OpenAsset(CloudJobAsset asset, bool preview)
    {
        try
        {
            // Extension follows the asset kind so the shell and preview pick a suitable handler;
            // unknown kinds are treated as video.
            var ext = asset.Kind.ToLowerInvariant() switch { "image" or "avatar" => ".png", "audio" => ".mp3", _ => ".mp4" };
            var path = Path.Combine(AppPaths.TempDir, $"subaccount-{asset.Id}{ext}");
            // An existing temp file is reused without checking whether it is complete.
            if (!File.Exists(path)) await _model.DownloadAssetAsync(asset, path);
            if (preview) { App.PreviewVideo.Source = null; App.PreviewWeb.Source = new Uri(path); App.PreviewWeb.Visibility = Visibility.Visible; NavigationHelper.NavigateTo(App.MainPage!, "PreviewPage"); }
            else Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex) { if (Content.XamlRoot != null) await new ContentDialog { Title = "成品文件无法打开", Content = ex.Message, XamlRoot = Content.XamlRoot, CloseButtonText = "关闭" }.ShowAsync(); }
    }

    /// <summary>
    /// The same message goes to both status lines; the task-view line is shown only while that view
    /// is active.
    /// </summary>
    void ShowFeedback(string message) { StatusText.Text = TaskStatusText.Text = message; StatusText.Visibility = Visibility.Visible; TaskStatusText.Visibility = _taskView ? Visibility.Visible : Visibility.Collapsed; }

#if false // second copy: the page's dialogs open through the fuller ShowDialogAsync (SubaccountsPage.DialogGate.cs)
    /// <summary>Shows a ContentDialog while marking the page as having a dialog open.</summary>
    async Task<ContentDialogResult> Dialog(ContentDialog dialog)
    { _dialogOpen = true; try { dialog.XamlRoot ??= XamlRoot; return await dialog.ShowAsync(); } finally { _dialogOpen = false; WasOpenedNow(); } }
#endif

    async void OnCreate(object sender, RoutedEventArgs e)
    {
        // Only one ContentDialog may be open per XamlRoot, so a second create is refused while any
        // dialog is up.
        if (!_model.Authorized || _dialogOpen) return;
        var form = new StackPanel { Spacing = 14, MinWidth = 380 };
        // The input controls are page fields reused across dialogs, which is why they are detached
        // again after the dialog closes.
        foreach (var input in new FrameworkElement[] { _createName, _createEmail, _createPassword, _createQuota, _createAmount }) form.Children.Add(input);
        var error = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Red }; form.Children.Add(error);
        var dialog = new ContentDialog { Title = "新建子账号", Content = form, PrimaryButtonText = "创建", CloseButtonText = "取消" };
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            // The deferral keeps the dialog open during the await; the button is disabled so a
            // double click does not create twice.
            var deferral = args.GetDeferral(); dialog.IsPrimaryButtonEnabled = false;
            try
            {
                await _model.CreateAsync(_createName.Text, _createEmail.Text, _createPassword.Password, _createQuota.SelectedIndex == 1, _createAmount.Text);
                // Any message other than the success text keeps the dialog open and shows that
                // message as the error.
                args.Cancel = _model.Message != "已更新"; error.Text = args.Cancel ? _model.Message : "";
                // Filters are cleared after success so the new account is not hidden by the
                // current search.
                if (!args.Cancel) { SearchBox.Text = ""; StateBox.SelectedIndex = 0; _createName.Text = _createEmail.Text = _createAmount.Text = ""; _createPassword.Password = ""; _createQuota.SelectedIndex = 0; }
            }
            finally { dialog.IsPrimaryButtonEnabled = true; deferral.Complete(); }
        };
        await ShowDialogAsync(dialog);
        // Releasing the shared inputs lets the next dialog add them without a second-parent error.
        form.Children.Clear();
        Render(true);
    }

    Task SearchAccounts()
    {
        _model.Search = SearchBox.Text;
        // Index 0 means no state filter.
        _model.State = StateBox.SelectedIndex == 1 ? "enabled" : StateBox.SelectedIndex == 2 ? "disabled" : "";
        return Refresh(() => _model.LoadAsync(1), true);
    }

    async void OnSearch(object sender, RoutedEventArgs e) => await SearchAccounts();
    async void OnSearchKey(object sender, KeyRoutedEventArgs e) { if (e.Key == VirtualKey.Enter) { e.Handled = true; await SearchAccounts(); } }
    async void OnMemberSearchKey(object sender, KeyRoutedEventArgs e) { if (e.Key == VirtualKey.Enter) { e.Handled = true; SearchBox.Text = MemberSearchBox.Text; await SearchAccounts(); } }
    /// <summary>
    /// Ignores changes made by rendering, page setup, or the create dialog resetting the box.
    /// </summary>
    async void OnStateChanged(object sender, SelectionChangedEventArgs e) { if (_ready && !_rendering && !_dialogOpen) await SearchAccounts(); }
    async void OnActiveView(object sender, RoutedEventArgs e) { _model.Deleted = false; _expandedId = null; _drawerOpen = false; await SearchAccounts(); }
    async void OnDeletedView(object sender, RoutedEventArgs e) { _model.Deleted = true; _expandedId = null; _drawerOpen = false; await SearchAccounts(); }
    async void OnPrevious(object sender, RoutedEventArgs e) => await Refresh(() => _model.LoadAsync(_model.Page - 1), true);
    async void OnNext(object sender, RoutedEventArgs e) => await Refresh(() => _model.LoadAsync(_model.Page + 1), true);
    void OnCloseDrawer(object sender, RoutedEventArgs e) { _drawerOpen = false; Render(false); }
    void OnBackToList(object sender, RoutedEventArgs e) { _taskView = false; _expandedId = null; Render(false); }
    void OnProfileTab(object sender, RoutedEventArgs e) { _drawerTab = "profile"; Render(false); }
    void OnQuotaTab(object sender, RoutedEventArgs e) { _drawerTab = "quota"; Render(false); }
    void OnDrawerTasksTab(object sender, RoutedEventArgs e) { _drawerTab = "tasks"; Render(false); }
    async void OnTaskProfile(object sender, RoutedEventArgs e) { if (_model.Selected is { } row) await ShowDrawer(row, "profile"); }
    async void OnTaskQuota(object sender, RoutedEventArgs e) { if (_model.Selected is { } row) await ShowDrawer(row, "quota"); }
    async void OnTaskAudit(object sender, RoutedEventArgs e) { if (_model.Selected is { } row) await ShowDrawer(row, "audit"); }
    async void OnOpenAllTasks(object sender, RoutedEventArgs e) { if (_model.Selected is { } row) await ShowTasks(row); }
    void OnQuotaModeChanged(object sender, RoutedEventArgs e) { if (!_rendering) UpdateQuotaPreview(); }
    void OnQuotaTextChanged(object sender, TextChangedEventArgs e) { if (!_rendering) UpdateQuotaPreview(); }

    async void OnProfile(object sender, RoutedEventArgs e)
    { await Refresh(() => _model.ProfileAsync(NameBox.Text, EmailBox.Text, MigrationPasswordBox.Password), false); if (_model.Message == "已更新") MigrationPasswordBox.Password = ""; }
    async void OnGarmentPermission(object sender, RoutedEventArgs e) => await Refresh(() => _model.GarmentPermissionAsync(GarmentManageSwitch.IsOn), true);

    // The handler stores the permission without a server round trip and refreshes its own hint text.
    void OnBuyerShowPermission(object sender, RoutedEventArgs e)
    {
        if (_model.Selected is not { } row) return;
        // Permissions are stored per main account, so without one logged in nothing is saved.
        var mainAccountId = Services.CloneCurrentSettings().CloudMainAccountId;
        if (mainAccountId == null)
        {
            BuyerShowManageHint.Text = "请用主账号登录后再设置买家秀模板权限。";
            return;
        }
        BuyerShowPermissions.SetCanManageAll(mainAccountId.Value, row.Data.Id, BuyerShowManageSwitch.IsOn);
        BuyerShowManageHint.Text = BuyerShowManageSwitch.IsOn
            ? "当前：可管理主账号下全部买家秀模板。"
            : "当前：只能管理自己创建的买家秀模板。";
    }
    async void OnQuota(object sender, RoutedEventArgs e) => await Refresh(() => _model.QuotaAsync(UnlimitedRadio.IsChecked == true, QuotaBox.Text), false);
    async void OnToggle(object sender, RoutedEventArgs e) => await Refresh(() => _model.ToggleAsync(), false);
    async void OnPassword(object sender, RoutedEventArgs e)
    {
        // Reset is offered only to accounts that already have a password.
        if (_model.Selected is not { } row || !row.Data.HasPassword) return;
        var password = new PasswordBox { Header = "新密码（至少 8 位）" }; var error = new TextBlock { Foreground = Red, TextWrapping = TextWrapping.Wrap };
        var panel = new StackPanel { Spacing = 14, MinWidth = 360 }; panel.Children.Add(new TextBlock { Text = "重置后旧密码无法登录。", Foreground = Muted }); panel.Children.Add(password); panel.Children.Add(error);
        var dialog = new ContentDialog { Title = $"重置「{row.Data.Name}」的密码？", Content = panel, PrimaryButtonText = "重置密码", CloseButtonText = "取消" };
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            var deferral = args.GetDeferral(); dialog.IsPrimaryButtonEnabled = false;
            try { await _model.PasswordAsync(password.Password); args.Cancel = _model.Message != "已更新"; error.Text = args.Cancel ? _model.Message : ""; }
            finally { dialog.IsPrimaryButtonEnabled = true; deferral.Complete(); }
        };
        await ShowDialogAsync(dialog); password.Password = ""; Render(false);
    }

    async void OnDelete(object sender, RoutedEventArgs e)
    {
        // Same dialog serves delete and restore depending on which list is shown; anything but the
        // primary button aborts.
        if (_model.Selected is not { } row || await ShowDialogAsync(new ContentDialog
        {
            Title = $"{(_model.Deleted ? "恢复" : "删除")}「{row.Data.Name}」？",
            Content = _model.Deleted ? "恢复后可使用原邮箱和密码登录。" : "删除后本人无法登录；任务与费用历史保留，之后可恢复。",
            PrimaryButtonText = _model.Deleted ? "恢复" : "删除", CloseButtonText = "取消"
        }) != ContentDialogResult.Primary) return;
        await Refresh(() => _model.DeleteOrRestoreAsync(), true);
    }

    Task SearchJobs()
    {
        _model.JobSearch = JobSearchBox.Text;
        // A missing Tag means no filter; both casts assume the boxes always have a selected
        // ComboBoxItem.
        _model.JobKind = ((ComboBoxItem)KindBox.SelectedItem).Tag as string ?? "";
        _model.JobStatus = ((ComboBoxItem)JobStateBox.SelectedItem).Tag as string ?? "";
        return Refresh(() => _model.LoadJobsAsync(1), false);
    }
    async void OnJobSearch(object sender, RoutedEventArgs e) => await SearchJobs();
    async void OnJobSearchKey(object sender, KeyRoutedEventArgs e) { if (e.Key == VirtualKey.Enter) { e.Handled = true; await SearchJobs(); } }
    async void OnJobFilterChanged(object sender, SelectionChangedEventArgs e) { if (_ready && !_rendering) await SearchJobs(); }
    async void OnJobPrevious(object sender, RoutedEventArgs e) => await Refresh(() => _model.LoadJobsAsync(_model.JobPage - 1), false);
    async void OnJobNext(object sender, RoutedEventArgs e) => await Refresh(() => _model.LoadJobsAsync(_model.JobPage + 1), false);
    /// <summary>
    /// A tag of 0 means no date limit; non-numeric tags are ignored.
    /// </summary>
    async void OnJobDays(object sender, RoutedEventArgs e) { if (sender is MenuFlyoutItem { Tag: string days } && int.TryParse(days, out var value)) { _model.JobDays = value; DateFilterText.Text = value == 0 ? "全部时间" : $"最近{value}天"; await SearchJobs(); } }
    void OnExtraFilters(object sender, RoutedEventArgs e) => ExtraFiltersPanel.Visibility = ExtraFiltersPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
}
