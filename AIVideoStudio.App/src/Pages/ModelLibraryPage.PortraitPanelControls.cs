using System;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page
{
    /// <summary>
    /// Per-panel state for the portrait maker. Every async continuation checks its
    /// token, session and job before touching widgets, so an old request cannot
    /// bleed into a rebuilt session.
    /// </summary>
    private sealed partial class PortraitPanel
    {
        internal void UpdateControls()
        {
            // Session is the page-wide account session; once it differs from the one this panel
            // was built for, every control stays disabled and the panel only shows the
            // switched-account notice.
            bool current = panelSession == Session;
            openOutput.IsEnabled = current && !panelLifetime.IsCancellationRequested && resultPath != null;
            bool pending = owner._portraitJob?.IsPending ?? false;
            bool finished = owner._portraitJob != null && !pending;
            // Once a job has finished, generating again submits a new paid job, which the button
            // text spells out.
            generate.Content = finished ? "重新制作 · 再次收取50分" : "开始制作 · 50分";
            // The authorization box is only required in mode 0 ("preserve"); mode 1 ("new") can be
            // submitted without it.
            generate.IsEnabled = current && !working && !loadingResult && !pending && chosen != null
                && (mode.SelectedIndex == 1 || authorized.IsChecked == true);
            bool editable = current && !working && !loadingResult && !pending;
            authorized.IsEnabled = editable;
            appearance.IsEnabled = editable;
            mode.IsEnabled = editable;
            pick.IsEnabled = editable;
            // Save needs a succeeded, unsaved job, a loaded local photo and a non-blank name; an
            // already saved job cannot be saved twice.
            save.IsEnabled = current && !working
                && owner._portraitJob?.Status == "SUCCEEDED" && !owner._portraitJob.Saved && resultPath != null
                && !string.IsNullOrWhiteSpace(name.Text);
            // Name and gender stay editable before any job exists and until the job is saved, then
            // lock.
            bool naming = current && !working && (owner._portraitJob == null || !owner._portraitJob.Saved);
            gender.IsEnabled = naming;
            name.IsEnabled = naming;
            retryOutput.IsEnabled = current && !panelLifetime.IsCancellationRequested && !working && !loadingResult
                && owner._portraitJob?.Status == "SUCCEEDED";
            progress.IsActive = working || pending || loadingResult;
            avatarOutput.Visibility = avatarPath == null ? Visibility.Collapsed : Visibility.Visible;
            if (avatarPath != null)
                avatarStatus.Text = "已裁剪 · 模特库展示用";
            else
                avatarStatus.Text = loadingResult ? "正在裁剪单人头像…" : "单人头像未载入";
            if (!current)
            {
                output.Source = null;
                avatarOutput.Source = null;
                details.Visibility = retryOutput.Visibility = Visibility.Collapsed;
                message.Text = "账号已切换，请关闭面板后刷新模特库。";
            }
        }

        internal async Task LoadResultAsync(ModelPortraitJob job)
        {
            // Stale when the panel is closing, the account session has changed, or another job has
            // replaced this one; every await below is followed by this check so a late photo
            // cannot land in a newer panel.
            bool Stale() => panelLifetime.IsCancellationRequested || panelSession != Session
                || owner._portraitJob?.JobId != job.JobId;

            // A second call while a load is running is dropped, so only one photo download per
            // panel is ever in flight.
            if (loadingResult || Stale())
                return;
            loadingResult = true;
            retryOutput.Visibility = Visibility.Collapsed;
            message.Text = "制作完成，正在加载原图…";
            UpdateControls();
            try
            {
                string path = await client.PhotoAsync(job, panelLifetime.Token);
                if (Stale())
                    return;
                BitmapImage bitmap = await LocalBitmap.LoadAsync(path, 960, panelLifetime.Token);
                if (Stale())
                    return;
                resultPath = path;
                output.Source = bitmap;
                output.Visibility = Visibility.Visible;
                details.Visibility = Visibility.Visible;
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
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    avatarPath = null;
                    avatarStatus.Text = $"单人头像未载入：{exception.Message}";
                    retryOutput.Visibility = Visibility.Visible;
                }
                name.Text = job.Name;
                gender.SelectedIndex = job.Gender == "MALE" ? 1 : 0;
                message.Text = job.Saved
                    ? "模特已保存到我的模特。"
                    : "制作完成。预览后填写名字和性别，保存即可在生成任务中选用。";
                UpdateControls();
            }
            catch (OperationCanceledException) when (panelLifetime.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                if (Stale())
                    return;
                // Clearing shownJob lets a later ShowJob with the same succeeded job start the
                // load again instead of skipping it as already shown.
                shownJob = null;
                retryOutput.Visibility = Visibility.Visible;
                message.Text = "制作结果已保留，原图尚未载入：" + ex.Message + " 点击“重新加载原图”重试，不会再次制作或收费。";
            }
            finally
            {
                loadingResult = false;
                if (!panelLifetime.IsCancellationRequested)
                    UpdateControls();
            }
        }

        internal void ShowJob(ModelPortraitJob? job)
        {
            if (panelLifetime.IsCancellationRequested)
                return;
            if (job != null)
            {
                message.Text = PortraitMessage(job);
                if (job.Status == "FAILED" && chosen == null)
                    message.Text += " 原照片未保留：请点“选择一张照片”重新选同一张照片，再点“重新制作”（再次收取50分）。";
                // shownJob keeps repeated status updates for one succeeded job from starting the
                // photo load more than once.
                if (job.Status == "SUCCEEDED" && shownJob != job.JobId)
                {
                    shownJob = job.JobId;
                    // Fire-and-forget on purpose: LoadResultAsync catches its own errors and
                    // rechecks staleness after each await.
                    _ = LoadResultAsync(job);
                }
                // A pending or failed job has no usable result, so the preview and save path from
                // an earlier job are dropped; a stale resultPath would otherwise re-enable Save
                // and Open.
                if (job.IsPending || job.Status == "FAILED")
                {
                    resultPath = null;
                    avatarPath = null;
                    details.Visibility = retryOutput.Visibility = Visibility.Collapsed;
                    output.Source = null;
                    avatarOutput.Source = null;
                }
            }
            UpdateControls();
        }

        internal async void RetryOutput_Click(object sender, RoutedEventArgs e)
        {
            // Guards against a click that arrives after UpdateControls has disabled the button.
            if (!retryOutput.IsEnabled)
                return;
            var job = owner._portraitJob;
            if (job == null || job.Status != "SUCCEEDED")
                return;
            // Marking the job as shown first stops a ShowJob during the reload from starting a
            // second load; the reload reuses the finished job and does not submit again.
            shownJob = job.JobId;
            await LoadResultAsync(job);
        }

        internal async void Pick_Click(object sender, RoutedEventArgs e)
        {
            if (working)
                return;
            working = true;
            UpdateControls();
            try
            {
                PickedFiles picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);
                // CheckSession runs after the picker returns because the account may have switched
                // while the dialog was open.
                owner.CheckSession();
                if (picked.Paths.Count > 0)
                {
                    chosen = picked.Paths[0];
                    // A new photo clears the authorization, so consent must be given again for
                    // each image.
                    authorized.IsChecked = false;
                    source.Source = await LocalBitmap.LoadAsync(chosen, 640, default);
                    sourceNote.Visibility = Visibility.Collapsed;
                }
                else if (picked.Problems.Count > 0)
                {
                    message.Text = string.Join("\n", picked.Problems);
                }
            }
            catch (Exception ex)
            {
                message.Text = ex.Message;
            }
            finally
            {
                working = false;
                UpdateControls();
            }
        }

        internal void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateControls();
        }

        internal void Authorized_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        internal void Authorized_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        internal void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControls();
        }

        internal async void Generate_Click(object sender, RoutedEventArgs e)
        {
            if (working || !generate.IsEnabled || chosen == null)
                return;
            working = true;
            UpdateControls();
            message.Text = "正在提交制作任务…";
            try
            {
                owner.CheckSession();
                ModelPortraitJob job = await client.BeginAsync(
                    chosen,
                    mode.SelectedIndex == 1 ? "new" : "preserve",
                    authorized.IsChecked == true,
                    owner._portraitJob != null,
                    panelLifetime.Token,
                    appearance.Text);
                owner.CheckSession();
                // Reset so the new job's result loads even if its id matches the one shown before.
                shownJob = null;
                owner.ShowPortraitState(job);
                // Only one tracking task runs at a time; a new one starts only when none exists or
                // the last has completed.
                if (job.IsPending && (owner._portraitTracking == null || owner._portraitTracking.IsCompleted))
                    owner._portraitTracking = owner.TrackPortrait(client, panelSession, owner._portraitLifetime.Token);
            }
            catch (OperationCanceledException)
            {
                message.Text = "提交结果将通过原任务恢复查询。";
                // A submit that was cancelled or failed may still have reached the server, so the
                // latest job is read back rather than assumed lost.
                await RecoverSubmissionAsync();
            }
            catch (Exception ex)
            {
                message.Text = ex.Message;
                await RecoverSubmissionAsync();
            }
            finally
            {
                working = false;
                UpdateControls();
            }
        }

        internal async Task RecoverSubmissionAsync()
        {
            // Uses the page-level portrait lifetime, not the panel's, so recovery still runs when
            // the panel token has been cancelled.
            if (owner._portraitLifetime.IsCancellationRequested || panelSession != Session)
                return;
            try
            {
                ModelPortraitJob? job = await client.ReadAsync(owner._portraitLifetime.Token);
                // Only a still-pending job is picked up; a null, finished or failed job, or a
                // session change during the read, leaves the panel as it is.
                if (job?.IsPending != true || panelSession != Session)
                    return;
                owner.ShowPortraitState(job);
                if (owner._portraitTracking == null || owner._portraitTracking.IsCompleted)
                    owner._portraitTracking = owner.TrackPortrait(client, panelSession, owner._portraitLifetime.Token);
            }
            catch (Exception ex)
            {
                // Recovery is best effort: failures are only logged, so the submit error already
                // shown stays on screen.
                Services.Logger.Write("模特制作提交记录恢复：" + ex.Message);
            }
        }

        internal async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (working || !save.IsEnabled)
                return;
            working = true;
            UpdateControls();
            message.Text = "正在保存模特…";
            try
            {
                owner.CheckSession();
                ModelPortraitJob job = await client.SaveAsync(
                    library, name.Text, gender.SelectedIndex == 1 ? "MALE" : "FEMALE", panelLifetime.Token);
                owner.CheckSession();
                owner.ShowPortraitState(job);
                // Switching the source to index 2 (我的模特) shows the saved model once the refresh
                // finishes.
                owner.LibrarySource.SelectedIndex = 2;
                await owner.RefreshSafe();
                message.Text = "模特已保存到我的模特，可在新建任务中选用。";
            }
            catch (Exception ex)
            {
                message.Text = $"保存失败：{ex.Message}（六视图可能已保存，可点保存重试，不会再次制作或收费）";
            }
            finally
            {
                working = false;
                UpdateControls();
            }
        }
    }

#if false // second copy of the AI-portrait panel (six views and a head shot), whose controls no file builds; ShowPortraitStudioAsync (.PortraitStudio.cs) builds PortraitPanel
    /// <summary>
    /// Per-Load/account-session state for the in-panel 制作模特 UI.
    /// Every async continuation checks its token and session before touching
    /// widgets, so an old request cannot bleed into a rebuilt session.
    /// </summary>
    private sealed partial class PortraitPanelState
    {
        public CancellationTokenSource panelLifetime = default!;
        public ModelLibraryPage page = default!;
        public string panelSession = default!;
        public string previewPath = default!;
        public string? resultPath;
        public Button openOutput = default!;
        public Button openAvatar = default!;
        public string? avatarPath;
        public Button stopWait = default!;
        public Button generate = default!;
        public bool working;
        public bool loadingResult;
        // Start/finish both land on the UI thread (timer tick, finally block), so no lock.
        public StackPanel progressBox = default!;
        public TextBlock progressText = default!;
        public DateTimeOffset? progressStarted;
        public string? chosen;
        public ComboBox mode = default!;
        public CheckBox authorized = default!;
        public Button pick = default!;
        public TextBox appearance = default!;
        public Button save = default!;
        public TextBox name = default!;
        public ComboBox gender = default!;
        public Button retryOutput = default!;
        public Grid resultRow = default!;
        public Border placeholder = default!;
        public Grid postBar = default!;
        public Border sourcePlaceholder = default!;
        public Image source = default!;
        public TextBlock sourcePlaceholderText = default!;
        public Image output = default!;
        public Image avatarOutput = default!;
        public TextBlock avatarStatus = default!;
        public TextBlock message = default!;
        public CloudModelPortraitClient client = default!;
        public string? shownJob;
        public TextBlock sourceNote = default!;
        public CloudModelLibraryClient library = default!;

        internal void UpdateProgress()
        {
            bool busy = working || (page._portraitJob?.IsPending ?? false) || loadingResult;
            progressBox.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            if (!busy) { progressText.Text = ""; return; }
            // The start time is taken on the first busy tick and kept; it is not cleared when busy
            // ends, so a later busy phase counts from the same start.
            var started = progressStarted ??= DateTimeOffset.UtcNow;
            // Clamped at zero in case the clock moves backwards; for example, a start 75.9 s ago
            // shows 75.
            var elapsed = Math.Max(0, (int)(DateTimeOffset.UtcNow - started).TotalSeconds);
            progressText.Text = loadingResult
                ? $"正在加载六视图预览和单人头像… 已用 {elapsed} 秒"
                : working
                    ? $"正在提交制作… 已用 {elapsed} 秒"
                    : $"正在生成 AI 模特… 已用 {elapsed} 秒（关闭弹窗也会继续）";
        }

        internal void ProgressTimer_Tick(object sender, object e)
        {
            UpdateProgress();
        }
    }
#endif
}
