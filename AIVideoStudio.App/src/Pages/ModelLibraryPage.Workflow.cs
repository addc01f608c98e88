using System;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    private sealed partial class PortraitPanel
    {
#if false // second copy: the panel's 保存 button is hooked to Save_Click (.PortraitPanelControls.cs)
        internal async void SavePortrait(object sender, RoutedEventArgs e)
        {
            if (working || !save.IsEnabled) return;
            working = true;
            Busy();
            message.Text = "正在保存六视图和单人头像…";
            try
            {
                page.CheckSession();
                var job = await client.SaveAsync(library, name.Text,
                    gender.SelectedIndex == 1 ? "MALE" : "FEMALE", page._portraitLifetime.Token);
                // The session is checked again after the await, because the account may have
                // switched while saving.
                page.CheckSession(); page.ShowPortraitState(job);
                // Index 2 switches the library to the source where the saved portrait appears,
                // before the refresh.
                page.LibrarySource.SelectedIndex = 2;
                await page.RefreshSafe();
                message.Text = "已保存：六视图用于生成/引用，单人头像用于模特库展示。";
            }
            catch (Exception ex) { message.Text = $"保存失败：{ex.Message}（六视图可能已保存，可点保存重试，不会再次制作或收费）"; }
            finally { working = false; Busy(); }
        }
#endif

#if false // second copy: the page's 停止等待 button (PortraitWait) runs StopPortraitWaitAsync (.axaml.cs)
        internal async void AbandonPanelAsync(object sender, RoutedEventArgs e)
        {
            // Only a pending job can be abandoned, and never while another action is running.
            if (working || page._portraitJob?.IsPending != true) return;
            var confirmation = new ContentDialog
            {
                XamlRoot = page.XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                Title = "停止等待 AI 模特",
                Content = "停止等待只结束本机的等待，不会取消云端任务。\n\n"
+ "· 如果云端之后完成，结果可能不会自动回来；\n· 现在重新制作会再次收取 50 分；\n"
+ "· 如果一直无响应，云端会在约 45 分钟后判超时；50 分还停留在预授权时会自动作废、不扣费。\n\n"
+ "确定停止等待吗？",
                PrimaryButtonText = "停止等待", CloseButtonText = "继续等待",
                DefaultButton = ContentDialogButton.Close
            };
            // A failure to show the dialog is only logged; without confirmation the wait is never
            // stopped.
            try
            {
                if (await confirmation.ShowAsync() != ContentDialogResult.Primary) return;
            }
            catch (Exception ex)
            {
                Services.Logger.Write("停止等待确认框打开失败：" + ex.Message);
                return;
            }
            working = true; Busy(); message.Text = "正在停止等待…";
            try
            {
                page.CheckSession();
                var job = await client.AbandonAsync();
                page.CheckSession(); page.ShowPortraitState(job);
                message.Text = "已停止等待，可以重新制作。原任务如果之后完成，结果可能不会自动回来；重新制作会再次收取50分。";
            }
            catch (Exception ex) { message.Text = $"停止等待失败：{ex.Message}"; }
            finally { working = false; Busy(); }
        }
#endif

        internal async Task ViewResultAsync()
        {
            try
            {
                if (panelLifetime.IsCancellationRequested || panelSession != Session)
                    throw new InvalidOperationException("页面或账号已切换，请关闭后重新打开制作面板。");
                page.CheckSession();
                var job = page._portraitJob;
                if (job?.Status != "SUCCEEDED") return;
                var path = resultPath;
                if (path == null)
                {
                    // Only one download at a time; another click while it loads does nothing.
                    if (working || loadingResult) return;
                    loadingResult = true;
                    message.Text = "正在加载六视图原图（4K，约 7–11MB）…"; Busy();
                    try
                    {
                        path = resultPath = await client.PhotoAsync(job, panelLifetime.Token);
                    }
                    finally
                    {
                        loadingResult = false;
                        // After cancellation the panel may already be torn down, so Busy is not
                        // called.
                        if (!panelLifetime.IsCancellationRequested) Busy();
                    }
                    // The session or job may have changed during the download; the path is kept in
                    // resultPath, but the viewer opens only for the same job in the same session.
                    if (panelLifetime.IsCancellationRequested || panelSession != Session
                        || page._portraitJob?.JobId != job.JobId) return;
                }
                Controls.ImageViewer.ShowAsync(page.XamlRoot, path, null);
            }
            catch (Exception ex) { message.Text = "无法打开六视图原图：" + ex.Message; }
        }

#if false // second copy: a failed submit is picked up again by RecoverSubmissionAsync (.PortraitPanelControls.cs)
        internal async Task RestorePortrait()
        {
            if (page._portraitLifetime.IsCancellationRequested || panelSession != Session) return;
            try
            {
                var job = await client.ReadAsync(page._portraitLifetime.Token);
                // Only a still-pending job is restored; finished or missing jobs leave the panel
                // as it is.
                if (job?.IsPending != true || panelSession != Session) return;
                page.ShowPortraitState(job);
                // A new tracking loop starts only if none is running, so polling is never
                // duplicated.
                if (page._portraitTracking == null || page._portraitTracking.IsCompleted)
                    page._portraitTracking = page.TrackPortrait(client, panelSession, page._portraitLifetime.Token);
            }
            catch (Exception ex) { Services.Logger.Write($"模特制作提交记录恢复：{ex.Message}"); }
        }
#endif
    }

    private sealed class WorkspaceOpening
    {
        public CancellationToken openCancellation;
        public ModelLibraryPage page;
        public string openSession;
        public CancellationTokenSource openLifetime;
        public CloudModelLibraryClient library;

#if false // second copy: OpenDigitalHumanStudioAsync (.cs) checks openCancellation and the studio's session inline
        internal void ThrowIfStale()
        {
            openCancellation.ThrowIfCancellationRequested();
            // Any change of page, session, lifetime or client since opening began makes this
            // opening stale.
            if (!page.IsLoaded || openSession != Session || page._session != openSession
                || page._lifetime != openLifetime || page._client != library)
                throw new OperationCanceledException("页面或账号已切换，已停止打开数字人工作区。", openCancellation);
        }
#endif
    }

    private sealed class WorkspaceReturn
    {
        public string studioSession;
        public WorkspaceOpening opening;

        internal async Task ShowSavedAsync()
        {
            if (studioSession != Session) return;
            opening.page.LibrarySource.SelectedIndex = 2;
            await opening.page.RefreshSafe();
        }

        internal void ShowProgress(ModelPortraitJob job)
        {
            if (studioSession == Session) opening.page.ShowPortraitState(job);
        }

        internal async void ReturnToLibrary()
        {
            var page = opening.page;
            // The library view is put back before any session check, so the user always leaves the
            // workspace.
            if (page._libraryContent != null) page.Content = page._libraryContent;
            // Portrait state is restored only in the same session; after a switch only the list is
            // refreshed.
            if (studioSession == Session)
            {
                await page.RefreshSafe();
                await page.RestorePortrait();
            }
            else await page.RefreshSafe();
        }
    }

#if false // second copy of the digital human's original viewer: PreviewDigitalHumanAsync (.PreviewPickers.cs) builds it
    private sealed class PreviewState
    {
        public bool closed;
        public CancellationTokenSource previewLifetime;
        public ModelLibraryPage page;
        public string previewSession;
        public CloudModelLibraryClient library;
        public int revision;
        public ComboBox selector;
        public CancellationTokenSource loadLifetime;
        public string resultPath;
        public int loadedRevision;
        public int loadedKind;
        public Image photo;
        public Button photoButton;
        public ProgressBar progress;
        public Button retry;
        public TextBlock message;
        public ModelLibraryCard card;
        public DispatcherQueueHandler pageChangedHandler;

        internal bool PreviewValid() => !closed && !previewLifetime.IsCancellationRequested && page.IsLoaded
            && previewSession == Session && page._session == previewSession && page._client == library;

        internal bool ValidFor(int request, int chosen) => PreviewValid() && request == revision && selector.SelectedIndex == chosen;

        internal void ResetShown(string text)
        {
            // Bumping revision invalidates any in-flight Show, so its results are discarded
            // instead of overwriting the cleared state.
            revision++;
            loadLifetime?.Cancel();
            resultPath = null; loadedKind = loadedRevision = -1;
            photo.Source = null; photoButton.IsEnabled = false;
            // The selector and retry stay disabled, so this reset is final until the dialog is
            // reopened.
            progress.Visibility = Visibility.Collapsed; selector.IsEnabled = false; retry.IsEnabled = false;
            message.Text = text;
        }

        internal void QueueStaleCheck()
        {
            page.DispatcherQueue.TryEnqueue(() =>
            {
                // This runs on the UI thread, after the session switch has been applied, before
                // the preview is compared against Session.
                if (!closed && previewSession != Session) ResetShown("账号或云端已切换，原图预览已清空。请关闭后重新打开。");
            });
        }

        internal void MarkStaleAfterSwitch() { if (!closed && previewSession != Session) ResetShown("账号或云端已切换，原图预览已清空。请关闭后重新打开。"); }

        internal async Task Show()
        {
            if (!PreviewValid() || library == null) return;
            int chosen = selector.SelectedIndex == 1 ? 1 : 0;
            // The incremented revision is the request's identity; any later Show, ResetShown or
            // close bumps it, so ValidFor rejects this request's late results.
            int request = ++revision;
            loadLifetime?.Cancel();
            loadLifetime?.Dispose();
            // Linked to previewLifetime so closing the dialog also cancels an in-flight load; the
            // previous load source is cancelled and disposed first.
            loadLifetime = CancellationTokenSource.CreateLinkedTokenSource(previewLifetime.Token);
            var ct = loadLifetime.Token;
            string label = chosen == 1 ? "头肩六视图" : "全身三视图";
            resultPath = null; loadedRevision = loadedKind = -1;
            photo.Source = null; photoButton.IsEnabled = false; retry.IsEnabled = false;
            progress.Visibility = Visibility.Visible; message.Text = $"正在加载{label}原图…";
            try
            {
                string path = chosen == 1 ? await library.HeadPhotoAsync(card.Model, ct) : await library.PhotoAsync(card.Model, ct);
                ct.ThrowIfCancellationRequested();
                if (!ValidFor(request, chosen)) return;
                // The bitmap is decoded at 1400 for the preview, while resultPath keeps the
                // full-size file for OpenPhoto.
                var bitmap = await AIVideoStudio.App.Platform.LocalBitmap.LoadAsync(path, 1400, ct);
                ct.ThrowIfCancellationRequested();
                if (!ValidFor(request, chosen)) return;
                // loadedKind and loadedRevision are set only here, after both checks pass, so
                // OpenPhoto opens only a file that matches the current selection and request.
                photo.Source = bitmap; resultPath = path; loadedKind = chosen; loadedRevision = request;
                photoButton.IsEnabled = true;
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(photo, $"{label}原图");
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(photoButton, $"打开{label}原图，可用系统看图程序放大");
                ToolTipService.SetToolTip(photoButton, $"打开{label}原图并放大查看");
                message.Text = $"{label}原图已加载并通过校验。点击图片，用系统看图程序打开并放大查看。";
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                if (ValidFor(request, chosen)) message.Text = $"{label}加载失败：" + ex.Message + " 可重新加载当前原图，不会制作或收费。";
            }
            finally
            {
                // Only the request that is still current hides progress and re-enables retry; a
                // superseded one must not disturb the newer load's UI.
                if (ValidFor(request, chosen)) { progress.Visibility = Visibility.Collapsed; retry.IsEnabled = true; }
            }
        }

        internal void OpenPhoto(object sender, RoutedEventArgs e)
        {
            try
            {
                // All four checks are needed: a stale path from the other view or an older
                // revision must not be opened after a switch.
                if (!PreviewValid() || loadedRevision != revision || loadedKind != selector.SelectedIndex || resultPath == null)
                    throw new InvalidOperationException("当前原图尚未载入，或页面、账号已切换。请重新加载后查看。");
                AIVideoStudio.App.Platform.ShellFileLauncher.Open(resultPath);
            }
            catch (Exception ex) { if (!closed) message.Text = "无法打开原图：" + ex.Message; }
        }

        internal async void SelectorChanged(object sender, SelectionChangedEventArgs e) { await Show(); }

        internal async void RetryClicked(object sender, RoutedEventArgs e) { await Show(); }

        internal async void DialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs e) { await Show(); }

        internal void DialogClosed(ContentDialog sender, ContentDialogClosedEventArgs e)
        {
            // closed is set before cancelling so handlers that run afterwards skip writing to the
            // dialog.
            closed = true;
            revision++; loadLifetime?.Cancel(); previewLifetime.Cancel(); photo.Source = null; resultPath = null;
        }

        internal void QueuePageChanged()
        {
            // The handler is created once and reused, so repeated page changes enqueue the same
            // delegate.
            page.DispatcherQueue.TryEnqueue(pageChangedHandler ??= new DispatcherQueueHandler(PageChanged));
        }

        internal void PageChanged()
        {
            if (!closed) ResetShown("页面已变化，原图预览已停止。请关闭后重新打开。");
        }
    }
#endif
}
