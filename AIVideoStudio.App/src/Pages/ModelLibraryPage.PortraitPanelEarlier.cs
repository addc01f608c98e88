using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page
{
#if false // second copy of the AI-portrait panel (six views and a head shot), whose controls no file builds; ShowPortraitStudioAsync (.PortraitStudio.cs) builds PortraitPanel
    private sealed partial class PortraitPanelState
    {
        internal void Refresh()
        {
            bool current = panelSession == Session;
            bool hasResult = previewPath != null || resultPath != null;
            openOutput.IsEnabled = current && !panelLifetime.IsCancellationRequested && !loadingResult && page._portraitJob?.Status == "SUCCEEDED";
            openAvatar.IsEnabled = current && !panelLifetime.IsCancellationRequested && avatarPath != null;
            bool pending = page._portraitJob?.IsPending ?? false;
            bool finished = page._portraitJob != null && !pending;
            var job = page._portraitJob;
            long waited = 0;
            // Waiting time only counts for pending jobs. A missing CreatedAt (zero or less) is
            // taken as now, so waited stays 0 and the stop button is not offered on age alone.
            if (job is { IsPending: true })
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                waited = now - (job.CreatedAt <= 0 ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : job.CreatedAt);
            }
            // Stopping the wait is offered after 600 seconds pending, or sooner once the job
            // reports an error. Example: created at 1000, now 1650, waited = 650, so the button
            // shows.
            bool canStop = pending && (waited >= 600 || !string.IsNullOrWhiteSpace(page._portraitJob?.Error));
            stopWait.Visibility = canStop ? Visibility.Visible : Visibility.Collapsed;
            stopWait.IsEnabled = current && !working && !loadingResult;
            generate.Content = finished ? "重新制作 · 再次收取50分" : "开始制作 · 50分";
            // Index 1 of mode submits "new"; any other index submits "preserve" and then needs the
            // authorization box checked.
            generate.IsEnabled = current && !working && !loadingResult && !pending && chosen != null
                && (mode.SelectedIndex == 1 || authorized.IsChecked == true);
            // Inputs are locked while a job is pending so the settings on screen match the job
            // already charged.
            bool editable = current && !working && !loadingResult && !pending;
            appearance.IsEnabled = authorized.IsEnabled = editable;
            mode.IsEnabled = editable;
            pick.IsEnabled = editable;
            pick.Content = finished && chosen == null ? "重新选择照片（用于重新制作）" : "选择一张照片";
            bool unsavedResult = current && !working && !loadingResult
                && page._portraitJob?.Status == "SUCCEEDED" && !page._portraitJob.Saved;
            save.IsEnabled = unsavedResult && hasResult && !string.IsNullOrWhiteSpace(name.Text);
            // Name and gender stay editable while loading, unlike save, so the user can type
            // before the result arrives; they lock once the model is saved.
            bool naming = current && !working && page._portraitJob?.Saved != true;
            gender.IsEnabled = naming;
            name.IsEnabled = naming;
            retryOutput.IsEnabled = current && !panelLifetime.IsCancellationRequested && !working && !loadingResult && page._portraitJob?.Status == "SUCCEEDED";
            progressBox.Visibility = working || pending || loadingResult ? Visibility.Visible : Visibility.Collapsed;
            UpdateProgress();
            resultRow.Visibility = hasResult ? Visibility.Visible : Visibility.Collapsed;
            placeholder.Visibility = hasResult ? Visibility.Collapsed : Visibility.Visible;
            postBar.Visibility = hasResult ? Visibility.Visible : Visibility.Collapsed;
            sourcePlaceholder.Visibility = source.Source == null ? Visibility.Visible : Visibility.Collapsed;
            if (source.Source == null && page._portraitJob != null)
            {
                if (string.IsNullOrWhiteSpace(page._portraitJob.SourcePath))
                    sourcePlaceholderText.Text = "已保存/恢复\n原照片未保留";
                else if (File.Exists(page._portraitJob.SourcePath))
                    sourcePlaceholderText.Text = "上次照片未能载入\n请点右侧重新选择";
                else
                    sourcePlaceholderText.Text = "原照片路径不可用\n请重新选择";
            }
            else
                sourcePlaceholderText.Text = "还没有选择照片\n点右侧按钮选择";
            output.Visibility = hasResult ? Visibility.Visible : Visibility.Collapsed;
            avatarOutput.Visibility = avatarPath == null ? Visibility.Collapsed : Visibility.Visible;
            if (avatarPath != null)
                avatarStatus.Text = "已裁剪 · 模特库展示用";
            else
                avatarStatus.Text = loadingResult ? "正在裁剪单人头像…" : "单人头像未载入";
            // After an account switch every image is cleared and the panel only tells the user to
            // close it, since results belong to the old session.
            if (!current)
            {
                output.Source = null;
                avatarOutput.Source = null;
                retryOutput.Visibility = Visibility.Collapsed;
                message.Text = "账号已切换，请关闭面板后刷新模特库。";
            }
        }

        internal void ShowJob(ModelPortraitJob job)
        {
            if (panelLifetime.IsCancellationRequested)
                return;
            if (job != null)
            {
                message.Text = PortraitMessage(job);
                if (job.Status == "FAILED" && chosen == null)
                    message.Text += " 原照片未保留：请点“选择一张照片”重新选同一张照片，再点“重新制作”（再次收取50分）。";
                // Loading starts once per job id, so repeated status updates for the same
                // succeeded job do not restart downloads.
                if (job.Status == "SUCCEEDED" && shownJob != job.JobId)
                {
                    shownJob = job.JobId;
                    _ = LoadResultAsync(job);
                }
                // progressStarted is set only on the first pending update and kept through later
                // polls.
                if (job.IsPending && !progressStarted.HasValue)
                    progressStarted = DateTimeOffset.UtcNow;
                // Pending or failed jobs have no valid output, so any earlier result is cleared to
                // avoid showing it as this job's.
                if (job.IsPending || job.Status == "FAILED")
                {
                    resultPath = null;
                    previewPath = null;
                    avatarPath = null;
                    retryOutput.Visibility = Visibility.Collapsed;
                    output.Source = null;
                    avatarOutput.Source = null;
                }
            }
            Refresh();
        }

        /// <summary>
        /// The working flag doubles as a reentrancy guard: a second click while the picker is open
        /// is ignored.
        /// </summary>
        internal async void OnSourcePart(object sender, RoutedEventArgs e)
        {
            if (working)
                return;
            working = true;
            Refresh();
            try
            {
                var picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);
                // The session is checked after the picker returns because the account may have
                // changed while the dialog was open.
                page.CheckSession();
                if (picked.Paths.Count > 0)
                {
                    chosen = picked.Paths[0];
                    // A new photo needs fresh consent, so authorization is reset on every pick.
                    authorized.IsChecked = false;
                    var image = source;
                    var bitmap = await LocalBitmap.LoadAsync(chosen, 640);
                    image.Source = bitmap;
                    sourceNote.Visibility = Visibility.Collapsed;
                    // Results from an earlier job no longer match the new photo and are cleared;
                    // shownJob is reset so that job's result could load again later.
                    resultPath = null;
                    previewPath = null;
                    avatarPath = null;
                    shownJob = null;
                    output.Source = null;
                    avatarOutput.Source = null;
                    retryOutput.Visibility = Visibility.Collapsed;
                    placeholder.Visibility = Visibility.Visible;
                }
                else if (picked.Problems.Count > 0)
                    message.Text = string.Join("\n", picked.Problems);
            }
            catch (Exception ex)
            {
                message.Text = ex.Message;
            }
            finally
            {
                working = false;
                Refresh();
            }
        }

        internal async void OnGenerate(object sender, RoutedEventArgs e)
        {
            // Re-checks generate.IsEnabled because the click can arrive after Refresh has since
            // disabled the button.
            if (working || !generate.IsEnabled || chosen == null)
                return;
            working = true;
            // Set before submitting so the progress display covers the submit itself.
            progressStarted = DateTimeOffset.UtcNow;
            Refresh();
            message.Text = "正在提交制作任务…";
            try
            {
                page.CheckSession();
                // Passes whether a job already exists so the request is treated as a remake, which
                // the button text says is charged again.
                var startedJob = await client.BeginAsync(chosen, mode.SelectedIndex == 1 ? "new" : "preserve", authorized.IsChecked == true, page._portraitJob != null, page._portraitLifetime.Token, appearance.Text);
                page.CheckSession();
                shownJob = null;
                resultPath = null;
                previewPath = null;
                avatarPath = null;
                page.ShowPortraitState(startedJob);
                // A tracking loop is started only if none is running, so one job is never polled
                // twice.
                if (startedJob.IsPending && (page._portraitTracking == null || page._portraitTracking.IsCompleted))
                    page._portraitTracking = page.TrackPortrait(client, panelSession, page._portraitLifetime.Token);
            }
            catch (OperationCanceledException)
            {
                message.Text = "提交结果将通过原任务恢复查询。";
                await ResumeTrackingAsync();
            }
            catch (Exception ex)
            {
                message.Text = ex.Message;
                await ResumeTrackingAsync();
            }
            finally
            {
                working = false;
                Refresh();
            }
        }

        internal void OnChanged(object sender, SelectionChangedEventArgs e) => Refresh();

        internal void OnToggleChanged(object sender, RoutedEventArgs e) => Refresh();

        internal void OnCheckChanged(object sender, RoutedEventArgs e) => Refresh();

        internal void OnNameChanged(object sender, TextChangedEventArgs e) => Refresh();

        internal async void OnRetryOutput(object sender, RoutedEventArgs e)
        {
            // Reloads only the current succeeded job; shownJob is set first so ShowJob does not
            // start a second parallel load.
            if (!retryOutput.IsEnabled || page._portraitJob is not { Status: "SUCCEEDED" } job)
                return;
            shownJob = job.JobId;
            await LoadResultAsync(job);
        }

        internal void OnPreviewDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs args)
        {
            args.Handled = true;
            _ = OpenPreviewAsync();
        }

        internal void OnRefreshOutput(object sender, RoutedEventArgs e) => _ = OpenPreviewAsync();

        internal void OnAvatarPreviewDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs args)
        {
            try
            {
                args.Handled = true;
                // The head-shot viewer opens only for the session that produced it.
                if (panelLifetime.IsCancellationRequested || panelSession != Session)
                    throw new InvalidOperationException("页面或账号已切换，请关闭后重新打开制作面板。");
                page.CheckSession();
                if (avatarPath is not null)
                    _ = ImageViewer.ShowAsync(page.XamlRoot, avatarPath!, null);
            }
            catch (Exception exception)
            {
                message.Text = $"无法打开单人头像：{exception.Message}";
            }
        }

        internal void OnOpenAvatarFolder(object sender, RoutedEventArgs e)
        {
            try
            {
                if (panelLifetime.IsCancellationRequested || panelSession != Session)
                    throw new InvalidOperationException("页面或账号已切换，请关闭后重新打开制作面板。");
                page.CheckSession();
                if (avatarPath is not null)
                    _ = ImageViewer.ShowAsync(page.XamlRoot, avatarPath!, null);
            }
            catch (Exception exception)
            {
                message.Text = $"无法打开单人头像：{exception.Message}";
            }
        }

        /// <summary>
        /// Loads a succeeded job's output in order: six-view preview, falling back to the plain
        /// photo, then the cropped head shot. Stale() is checked after every await because the
        /// panel may close, the account may switch, or a newer job may replace this one while a
        /// download runs; writing results then would show another job's images.
        /// </summary>
        internal async Task LoadResultAsync(ModelPortraitJob job)
        {
            bool Stale() => panelLifetime.IsCancellationRequested || panelSession != Session || page._portraitJob?.JobId != job.JobId;

            // Only one load runs at a time; a second call while loading is dropped rather than
            // queued.
            if (loadingResult || Stale())
                return;
            loadingResult = true;
            retryOutput.Visibility = Visibility.Collapsed;
            resultPath = null;
            previewPath = null;
            avatarPath = null;
            output.Source = null;
            avatarOutput.Source = null;
            output.Visibility = Visibility.Collapsed;
            avatarOutput.Visibility = Visibility.Collapsed;
            message.Text = "制作完成，正在加载六视图预览和单人头像…";
            Refresh();
            try
            {
                string preview = null;
                // A failed preview is logged and not fatal: the plain photo is shown instead.
                // Cancellation is excluded so closing the panel still ends the whole load.
                try
                {
                    preview = await client.PreviewAsync(job, panelLifetime.Token);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    Services.Logger.Write("六视图预览加载失败，回退原图：" + exception.Message);
                }
                if (Stale())
                    return;

                string shownPath;
                if (preview != null)
                {
                    previewPath = shownPath = preview;
                }
                else
                {
                    shownPath = await client.PhotoAsync(job, panelLifetime.Token);
                    if (Stale())
                        return;
                    resultPath = shownPath;
                }

                var bitmap = await LocalBitmap.LoadAsync(shownPath, 960, panelLifetime.Token);
                if (Stale())
                    return;
                output.Source = bitmap;
                output.Visibility = Visibility.Visible;

                // The head shot is optional for display: its failure leaves the main result
                // visible and offers the reload button instead of failing the whole load.
                try
                {
                    string croppedPath = await client.AvatarAsync(job, panelLifetime.Token);
                    if (Stale())
                        return;
                    var cropped = await LocalBitmap.LoadAsync(croppedPath, 440, panelLifetime.Token);
                    if (Stale())
                        return;
                    avatarPath = croppedPath;
                    avatarOutput.Source = cropped;
                    avatarOutput.Visibility = Visibility.Visible;
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    avatarPath = null;
                    avatarStatus.Text = $"单人头像未载入：{exception.Message}";
                    retryOutput.Visibility = Visibility.Visible;
                }

                // Name and gender are filled from the job after loading, replacing anything typed
                // meanwhile. Gender "MALE" maps to index 1; anything else maps to 0.
                name.Text = job.Name;
                gender.SelectedIndex = job.Gender == "MALE" ? 1 : 0;
                message.Text = job.Saved
                    ? "模特已保存到我的模特。"
                    : "确认六视图和单人头像后，填写名字和性别，保存即可在生成任务中选用。";
                Refresh();
            }
            catch (OperationCanceledException) when (panelLifetime.IsCancellationRequested)
            {
            }
            catch (Exception exception)
            {
                if (Stale())
                    return;
                // Clearing shownJob lets a later ShowJob for the same job start the load again;
                // the message tells the user a reload neither remakes nor charges.
                shownJob = null;
                retryOutput.Visibility = Visibility.Visible;
                message.Text = $"制作结果已保留，尚未载入：{exception.Message} 点击“重新加载结果”重试，不会再次制作或收费。";
            }
            finally
            {
                // Always cleared, even on an early stale return, or every later load would be
                // refused by the loadingResult guard.
                loadingResult = false;
                if (!panelLifetime.IsCancellationRequested)
                    Refresh();
            }
        }

        /// <summary>
        /// Puts back the last photo only when none was picked meanwhile, and re-checks after the
        /// load since the user may pick one during it.
        /// </summary>
        internal async Task RestoreSourceAsync(string path)
        {
            if (chosen != null || string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return;
            try
            {
                var bitmap = await LocalBitmap.LoadAsync(path, 640, panelLifetime.Token);
                if (panelLifetime.IsCancellationRequested || panelSession != Session || chosen != null)
                    return;
                chosen = path;
                source.Source = bitmap;
                sourceNote.Visibility = Visibility.Collapsed;
                Refresh();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                if (!panelLifetime.IsCancellationRequested && panelSession == Session)
                    message.Text = $"上次照片无法载入：{exception.Message} 请点“选择一张照片”重新选择。";
            }
        }
    }
#endif
}
