/*
 * Handles the history page's confirmation dialog, bulk removal of local history records, per-job
 * debug-pack export and lazy loading of workflow history previews. Confirmation is guarded by the
 * _historyActionBusy flag, so only one dialog runs at a time. Deletion filters and de-duplicates
 * jobs, asks for confirmation, then checks that the page owner is unchanged before removing
 * anything. Export runs when its dialog opens and again on each regenerate, writing the file on a
 * background thread. Each preview object ties one button, image and caption to a material,
 * downloads it through a page-wide gate, and holds an open request made while a download is
 * running.
 */
using System.Text.Json;
using AIVideoStudio.App.Converters;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Platform.Windows;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    /// <summary>
    /// Returns true only when the accept button is pressed. It returns false without showing a
    /// dialog if a confirmation is already running, and false if showing the dialog throws, in
    /// which case the error goes to the status bar.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> ConfirmHistoryAsync(string title, string content, string accept)
    {
        if (_historyActionBusy) return false;
        _historyActionBusy = true;
        UpdateSelectedActions();
        try
        {
            // Close is the default button, so pressing Enter dismisses the dialog instead of
            // accepting it.
            var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = title, Content = content, PrimaryButtonText = accept, CloseButtonText = "取消", DefaultButton = ContentDialogButton.Close };
            return await dialog.ShowAsync() == ContentDialogResult.Primary;
        }
        catch (Exception ex)
        {
            ViewModel.StatusBar = "操作暂时无法打开，请关闭当前提示后重试：" + ex.Message;
            return false;
        }
        finally
        {
            // Clearing the flag in finally releases it even when ShowAsync throws.
            _historyActionBusy = false;
            UpdateSelectedActions();
        }
    }

    private async System.Threading.Tasks.Task DeleteHistoryAsync(IEnumerable<JobItemViewModel> source)
    {
        // The owner is captured before the await so it can be compared with OwnerNow() afterwards.
        // If the owner changed while the dialog was open, nothing is removed.
        var owner = _owner;
        // Updates the list only: source assets and generated output files are never part of history deletion.
        var jobs = source.Where(ViewModel.CanRemoveHistory).DistinctBy(j => j.Id).ToArray();
        if (jobs.Length == 0) return;
        if (!await ConfirmHistoryAsync($"删除 {jobs.Length} 条记录", "只移除本机历史记录，素材和生成文件保留，不删除云端任务。正在执行的任务会跳过；尚未开始的排队任务会取消。", "删除记录") || OwnerNow() != owner) return;
        int removed = 0;
        // CanRemoveHistory is checked again after the dialog closes. An item that no longer
        // qualifies is skipped and not counted in removed.
        try { foreach (var item in jobs) if (ViewModel.CanRemoveHistory(item)) { ViewModel.Remove(item); removed++; } }
        catch (Exception ex)
        {
            Services.Logger.Write("删除任务记录失败：" + ex);
            // On failure, the items already removed stay removed and the count reports them. Like
            // the success path, this resets _fingerprint and re-renders.
            ViewModel.StatusBar = $"已删除 {removed} 条，剩余记录未删除，请重试：{ex.Message}";
            _fingerprint = "";
            RenderList();
            return;
        }
        ViewModel.StatusBar = $"已删除 {removed} 条本机记录，文件仍保留。";
        _fingerprint = "";
        RenderList();
    }

    private async void ExportDiagnostics_Click(object sender, RoutedEventArgs e)
    {
        // Runs only when exactly one job is selected and the clicked button's Tag holds that job.
        if (ViewModel.SelectedJobs.Count != 1 || sender is not Button { Tag: JobItemViewModel job } button) return;
        var owner = _owner;
        string root = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        ViewModel.StatusBar = "正在生成调试包…";
        var status = new TextBlock { Text = "正在生成调试包，请稍候。调试包会自动脱敏，压缩后保存到桌面；你可以手动把它发送给管理员协助定位。", TextWrapping = TextWrapping.Wrap };
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "一键导出调试包",
            Content = status,
            PrimaryButtonText = "重新生成",
            IsPrimaryButtonEnabled = false,
            CloseButtonText = "关闭"
        };
        // The pack is made as the dialog opens (its first text says so), and again with 重新生成.
        async Task ExportAsync()
        {
            // Regenerate stays disabled while an export runs, and finally re-enables it.
            dialog.IsPrimaryButtonEnabled = false;
            try
            {
                // If the page was unloaded or its owner changed, the dialog closes without
                // exporting. The same check repeats after the background work.
                if (!IsLoaded || owner != OwnerNow()) { dialog.Hide(); return; }
                status.Text = "正在生成调试包…";
                string snapshot = TaskDiagnostics.Snapshot(job.Record);
                // The cloud account token is passed to Export in the secrets array.
                string[] secrets = [Services.Settings.CloudAccountToken ?? ""];
                string version = typeof(App).Assembly.GetName().Version?.ToString() ?? "unknown";
                // The snapshot is taken on the UI thread, and only the file export runs on the
                // thread pool.
                var path = await System.Threading.Tasks.Task.Run(() =>
                    TaskDiagnostics.Export(root, job.Id, snapshot, Services.Logger.FilePath, version, secrets));
                if (!IsLoaded || owner != OwnerNow()) { dialog.Hide(); return; }
                status.Text = "已导出：" + path;
                ViewModel.StatusBar = "调试包已导出，可手动发送给管理员：" + path;
                RevealFile(path);
            }
            catch (Exception ex) { status.Text = "导出失败，可重试：" + ex.Message; }
            finally { dialog.IsPrimaryButtonEnabled = true; }
        }
        dialog.Opened += async (_, _) => await ExportAsync();
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            // Cancelling keeps the dialog open after Regenerate. The deferral holds the click
            // until the export finishes.
            args.Cancel = true;
            var deferral = args.GetDeferral();
            await ExportAsync();
            deferral.Complete();
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Per-material preview state. IsCurrent stays true while lifetime is uncancelled and the
    /// page's workflow session still equals the one captured in session.
    /// </summary>
    private sealed class WorkflowHistoryPreview
    {
        public CancellationTokenSource? lifetime;
        public (string Endpoint, string Token) session;
        public bool busy, openWhenLoaded;
        public Button button = null!;
        public CancellationTokenSource? loading;
        public HistoryPage page = null!;
        public WorkflowHistoryMaterialClient client = null!;
        public WorkflowHistoryMaterial material = null!;
        public string? path;
        public Image image = null!;
        public TextBlock caption = null!;
        public bool IsCurrent() { return !lifetime!.IsCancellationRequested && WorkflowHistorySession() == session; }

        public async Task LoadAsync(bool open)
        {
            if (!IsCurrent()) return;
            // A call made during a load starts no second download. An open request is stored in
            // openWhenLoaded and acted on in finally.
            if (busy) { if (open) openWhenLoaded = true; return; }
            busy = true; button.IsEnabled = false;
            // The linked source is cancelled either by CancelLoading or by cancelling lifetime.
            loading = CancellationTokenSource.CreateLinkedTokenSource(lifetime!.Token);
            var token = loading.Token;
            try
            {
                // The page-wide gate limits concurrent downloads across all previews, and it is
                // released even when the download fails.
                await page._workflowPreviewGate.WaitAsync(token);
                try { path = await client.DownloadAsync(material, token); }
                finally { page._workflowPreviewGate.Release(); }
                if (!IsCurrent() || token.IsCancellationRequested) return;
                // Only non-video materials get a thumbnail. Videos get a play marker in the
                // caption instead.
                if (!material.IsVideo)
                {
                    var preview = await ImagePreviewFactory.LoadAsync(path!, 320, token);
                    if (!IsCurrent() || token.IsCancellationRequested) return;
                    if (!preview.Succeeded) throw new InvalidOperationException("图片预览未完成");
                    image.Source = PathToImageConverter.ThumbnailSource(preview);
                }
                caption.Text = (material.IsVideo ? "▶ " : "") + material.Caption;
                if (open) page.Launch(path!);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { }
            catch { if (IsCurrent()) caption.Text = material.Caption + " · 载入失败，点击重试"; }
            finally
            {
                busy = false; loading?.Dispose(); loading = null;
                if (IsCurrent())
                {
                    button.IsEnabled = true;
                    // A deferred open launches only if the downloaded file still exists.
                    if (openWhenLoaded)
                    {
                        openWhenLoaded = false;
                        if (path is not null && File.Exists(path)) page.Launch(path);
                    }
                }
            }
        }

        public void CancelLoading(object sender, RoutedEventArgs e) { loading?.Cancel(); }

        public async void LoadIfEmpty(object sender, RoutedEventArgs e)
        {
            // Fetches a missing image thumbnail without opening it.
            if (!material.IsVideo && image.Source is null) await LoadAsync(false);
        }

        public async void Open_Click(object sender, RoutedEventArgs e)
        {
            // An already downloaded file is opened directly. Otherwise the material is loaded,
            // then opened.
            if (path is not null && File.Exists(path) && IsCurrent()) { page.Launch(path); return; }
            await LoadAsync(true);
        }

        public async void Open_DoubleTapped(object sender, DoubleTappedRoutedEventArgs args)
        {
            // The event is marked handled before any await so the double-tap does not reach other
            // handlers.
            args.Handled = true;
            if (path is not null && File.Exists(path) && IsCurrent()) { page.Launch(path); return; }
            await LoadAsync(true);
        }
    }
}
