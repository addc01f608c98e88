/*
 * Builds and runs a modal "my voices" dialog that lists the account's saved cloud voices and lets
 * the user pick, rename, delete, preview or create one, plus a small prompt that sends the user to
 * the buyer-show page when no photo batch exists. Creating a voice runs in order: pick a file, run
 * the file security inspection, extract a short audio sample locally, play it, confirm, and
 * upload. All dialog state lives in local variables captured by the handlers: the busy flag,
 * configured, closed, source, sample, previewCent and createUnknown. The busy flag keeps network
 * and extraction actions from overlapping. ApplyVoiceLibraryAvailability recomputes which controls
 * are enabled after each step. Closing the dialog cancels pending calls, releases the player and
 * deletes the temporary sample folder.
 */
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using Windows.Media.Playback;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Every value created here lives only for one opening of the dialog, so reopening starts with
    /// a fresh token source, cache folder and keys.
    /// </summary>
    private async Task ShowMyVoicesAsync()
    {
        var effective = Settings.CloudSubaccountToken;
        // A non-blank subaccount token takes precedence, and the account token is used otherwise.
        string effectiveCloudToken = string.IsNullOrWhiteSpace(effective) ? Settings.CloudAccountToken : effective;
        // The environment variable, when set, overrides the configured base URL.
        string effectiveBaseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Settings.CloudBaseUrl;
        // The token pair at opening time serves as an ownership stamp, and later actions compare
        // it with the current settings to detect an account switch.
        string owner = Settings.CloudSubaccountToken + "|" + Settings.CloudAccountToken;
        using var lifetime = new CancellationTokenSource();
        // The ?? "" passes an empty token when both settings are null.
        var client = new CloudVideoWorkflowClient(Services.HttpClient, effectiveBaseUrl, effectiveCloudToken ?? "");
        // Each opening gets its own folder named by a new GUID, so extracted samples from
        // different openings never collide; the outer finally deletes it.
        string cache = Path.Combine(AppPaths.JobsDirectory, "voice-preparation", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(cache);
        StackPanel panel = new()
        {
            Spacing = 12,
            Width = Math.Max(280, Math.Min(660, (((FrameworkElement)this).XamlRoot?.Size.Width ?? ((FrameworkElement)this).ActualWidth) - 110))
        };
        panel.Children.Add(Note("上传自己的清晰独白。推荐10–20秒，支持5–60秒。视频先在本地提取音轨，只上传音频。"));
        ComboBox list = new() { Header = "已保存的音色", HorizontalAlignment = HorizontalAlignment.Stretch };
        panel.Children.Add(list);
        TextBlock? state = Note("");
        panel.Children.Add(state);
        TextBox name = new() { Header = "音色名称", PlaceholderText = "例如：品牌主播", MaxLength = 40 };
        panel.Children.Add(name);
        StackPanel buttons = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        panel.Children.Add(buttons);
        Button refresh = new() { Content = "刷新" };
        Button use = new() { Content = "使用此音色" };
        Button rename = new() { Content = "保存名称" };
        Button delete = new() { Content = "删除音色" };
        foreach (Button button in new[] { refresh, use, rename, delete }) buttons.Children.Add(button);
        Button preview = new() { Content = "试听音色" };
        panel.Children.Add(preview);
        // The player is created before the try so that the outer finally can dispose it even when
        // building the dialog throws.
        MediaPlayer player = new() { AutoPlay = false };
        try
        {
            MediaPlayerElement media = new() { Height = 72, AreTransportControlsEnabled = true };
            media.SetMediaPlayer(player);
            panel.Children.Add(media);
            panel.Children.Add(Note("新增音色"));
            Button pick = new() { Content = "选择音频 / 视频", MinHeight = 36 };
            if (Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out object? style) && style is Style primary) pick.Style = primary;
            panel.Children.Add(pick);
            TextBlock fileLabel = Note("音频：WAV、MP3、M4A；视频：MP4、MOV、MKV、WebM");
            panel.Children.Add(fileLabel);
            StackPanel range = new() { Orientation = Orientation.Horizontal, Spacing = 12 };
            panel.Children.Add(range);
            NumberBox start = new() { Header = "起点（秒）", Minimum = 0, Value = 0, Width = 140, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
            NumberBox seconds = new() { Header = "时长（秒）", Minimum = 5, Maximum = 60, Value = 20, Width = 140, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
            range.Children.Add(start);
            range.Children.Add(seconds);
            Button prepare = new() { Content = "本地提取并试听", IsEnabled = false };
            panel.Children.Add(prepare);
            Button save = new() { Content = "上传音频并提炼保存", IsEnabled = false };
            panel.Children.Add(save);
            TextBlock serviceHint = Note("正在确认后台音色能力…");
            panel.Children.Add(serviceHint);
            TextBlock status = Note("");
            panel.Children.Add(status);
            ContentDialog dialog = new()
            {
                Title = "我的音色",
                Content = new ScrollViewer { Content = panel, MaxHeight = Math.Max(260, Math.Min(650, (((FrameworkElement)this).XamlRoot?.Size.Height ?? ((FrameworkElement)this).ActualHeight) - 180)) },
                XamlRoot = ((FrameworkElement)this).XamlRoot,
                CloseButtonText = "关闭",
                RequestedTheme = ElementTheme.Dark
            };
            // This overrides the dialog's resource so the wider panel fits.
            dialog.Resources["ContentDialogMaxWidth"] = (double)800;
            FileInfo? source = null, sample = null;
            // previewCent is set only after a sample was extracted and confirmed, and SaveAsync
            // refuses to run while it is null.
            int? previewCent = null;
            // configured turns true only after the first list load succeeds, and closed guards UI
            // updates that finish after the dialog is gone.
            bool busy = false, configured = false, closed = false, createUnknown = false;
            string unavailableReason = "正在确认后台音色能力…";
            // One create key is reused for every save attempt in this opening, and the cancel path
            // in SaveAsync uses it as well.
            string createKey = Guid.NewGuid().ToString("N");
            string previewKey = Guid.NewGuid().ToString("N");
            // Loads the server list and sets busy for its duration. It catches every exception
            // itself, records the reason in unavailableReason, and finally re-applies control
            // availability.
            async Task refreshList()
            {
                busy = true;
                state!.Text = "正在刷新服务端音色…";
                try
                {
                    // A null reply becomes an empty collection, so an empty library still counts
                    // as loaded.
                    ObservableCollection<VoiceLibraryItem> fresh = await client.ListVoicesAsync(lifetime.Token) ?? [];
                    list.ItemsSource = fresh;
                    if (fresh.Count > 0)
                    {
                        string? id = Settings.SelectedLongformVoiceId;
                        // The stored default voice is reselected when present; otherwise the first
                        // voice is chosen, e.g. with a stored id that is missing, fresh[0] becomes
                        // selected.
                        list.SelectedItem = fresh.FirstOrDefault(v => v.Id == id) ?? fresh[0];
                        state.Text = "";
                    }
                    else state.Text = "还没有保存音色。推荐先用10–20秒清晰独白；视频会先提取本地音轨。";
                }
                catch (VolcanoTtsVoiceLibraryUnavailableException exception)
                {
                    // Clearing ItemsSource makes ApplyVoiceLibraryAvailability treat the library
                    // as not ready.
                    list.ItemsSource = null;
                    unavailableReason = exception.UserMessage;
                    state.Text = exception.UserMessage;
                }
                catch (Exception exception)
                {
                    string reason = (exception.Message ?? "").Replace("\r", " ").Replace("\n", " ");
                    // Line breaks are flattened and long messages are cut to 32 characters plus an
                    // ellipsis; a 50-character message shows its first 32. ItemsSource is left as
                    // it was here.
                    unavailableReason = "音色列表暂时无法读取：" + (reason.Length > 32 ? reason[..32] + "…" : reason);
                    state.Text = unavailableReason;
                }
                busy = false;
                ApplyVoiceLibraryAvailability();
            }
            void ApplyVoiceLibraryAvailability()
            {
                // ready needs both a successful opening check and a loaded collection, and every
                // control in the loop follows it first.
                bool ready = configured && list.ItemsSource is ObservableCollection<VoiceLibraryItem>;
                foreach (Control control in new Control[] { refresh, use, rename, delete, preview, pick, start, seconds, save }) control.IsEnabled = ready;
                bool selected = list.SelectedItem is not null;
                // The per-voice actions additionally require a selection.
                use.IsEnabled = rename.IsEnabled = delete.IsEnabled = preview.IsEnabled = selected && ready;
                // Save needs an extracted sample, not just a picked file, because changing the
                // file or range clears sample.
                save.IsEnabled = ready && source is not null && sample is not null;
                serviceHint.Text = ready ? "" : unavailableReason;
            }
            async Task ConfirmAndPreparePreviewAsync()
            {
                // Extraction never runs without a file, while another action is busy, or before
                // the opening check succeeded.
                if (source is null || busy || !configured) return;
                busy = true;
                prepare.IsEnabled = false;
                save.IsEnabled = false;
                status.Text = "正在本地提取10–20秒音频，视频文件不会上传…";
                try
                {
                    // The security inspection runs on the source before any extraction happens.
                    FastCloudFileSecurity.StopIfUnsafe(await FastCloudFileSecurity.InspectAsync(source.FullName, lifetime.Token));
                    // Any older sample file is removed before a new one replaces the reference.
                    sample?.Delete();
                    sample = await VoiceSampleExtractor.PrepareSampleAsync(source, TimeSpan.FromSeconds(start.Value), (int)seconds.Value, cache, lifetime.Token);
                    await player.PlayItemAsync(FastMediaPlayer.Create(sample.FullName), TimeSpan.Zero);
                    status.Text = "请确认这段是清晰、独立的自己的声音，再上传并保存。";
                    // This is the sample size in MiB times 10, rounded half away from zero: a 2.5
                    // MiB sample gives 25. The value is later passed to CreateVoiceAsync.
                    previewCent = (int)Math.Round((sample.Length / 1048576.0) * 0.1 * 100, MidpointRounding.AwayFromZero);
                    // The range text adds start and length, e.g. start 3 and length 15 show 3–18;
                    // lengths under 10 seconds get the short-sample wording.
                    string text = "上传「" + source.Name + "」第 " + start.Value.ToString("0.#") + "–" + ((double)start.Value + (double)seconds.Value).ToString("0.#") + " 秒提取的" + (seconds.Value < 10 ? "短音色样本" : "10–20秒清晰独白") + "。只上传音频。";
                    // Declining is turned into OperationCanceledException so it shares the cleanup
                    // path with cancellation of lifetime.
                    if (MessageBox.Show(text, "确认上传音色", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) throw new OperationCanceledException();
                    save.IsEnabled = true;
                    status.Text = "已生成本地音色样本。试听后可直接上传保存；如截点不合适可重新选择范围。";
                }
                catch (OperationCanceledException)
                {
                    // A declined or cancelled sample is deleted and previewCent is cleared, which
                    // keeps save disabled.
                    sample?.Delete();
                    sample = null;
                    previewCent = null;
                    status.Text = "未生成音色样本。";
                }
                catch (Exception exception)
                {
                    // Messages from rejected files, bad arguments and access errors are shown
                    // as-is; any other failure gets a generic hint about clear, non-silent,
                    // supported media.
                    status.Text = exception is FastCloudFileRejectedException || exception is ArgumentException || exception is UnauthorizedAccessException ? exception.Message : "提取失败，请换一段清晰说话、非纯静音且格式受支持的媒体。";
                }
                finally
                {
                    busy = false;
                    // prepare is re-enabled here because ApplyVoiceLibraryAvailability does not
                    // manage it.
                    prepare.IsEnabled = source is not null && configured;
                }
            }
            // Uploads the confirmed sample under the trimmed name; sample ?? source falls back to
            // the picked file when no sample reference exists.
            async Task SaveAsync()
            {
                if (source is null || busy || previewCent is null) return;
                string text = (name.Text ?? "").Trim();
                // The length limit matches the name box's MaxLength of 40, but it is checked after
                // trimming.
                if (text.Length == 0 || text.Length > 40) { status.Text = "请输入1–40个字符的音色名称。"; return; }
                busy = true;
                status.Text = "正在上传样本并提炼可复用特征，完成后扣一次提炼费…";
                try
                {
                    VoiceLibraryItem saved = await client.CreateVoiceAsync(createKey, sample ?? source, VoiceSource.Clone, text, previewCent.Value, "批量长视频配音色（可复用复刻，不克隆视频）", lifetime.Token);
                    // If the dialog was cancelled or closed, or the account changed while the
                    // upload ran, the new voice is deleted without awaiting, and nothing is added
                    // to a list that belongs to another context.
                    if (lifetime.IsCancellationRequested || owner != Settings.CloudSubaccountToken + "|" + Settings.CloudAccountToken || !dialog.IsLoaded)
                    {
                        _ = client.DeleteVoiceAsync(saved.Id, CancellationToken.None);
                        return;
                    }
                    // The saved voice is appended to the loaded collection, or to a new one if
                    // none loaded. It then becomes both the selected item and the stored default.
                    var refreshed = (list.ItemsSource as ObservableCollection<VoiceLibraryItem>) ?? [];
                    refreshed.Add(saved);
                    list.ItemsSource = refreshed;
                    list.SelectedItem = saved;
                    Settings.SelectedLongformVoiceId = saved.Id;
                    ViewModel.SelectOwnVoice(saved.Id, saved.Name);
                    status.Text = "音色已保存。";
                }
                catch (Exception exception)
                {
                    // When createUnknown is set, the server-side result of a failed create is
                    // treated as uncertain: the create is cancelled by its key, and the user is
                    // told to reopen and check instead of retrying.
                    if (createUnknown)
                    {
                        _ = client.CancelCreateVoiceAsync(createKey);
                        status.Text = "上传结果确认中断。为避免重复音色和重复扣费，请重开此页检查音色是否已保存。";
                    }
                    else
                    {
                        // Cloud-unavailable errors show their UserMessage, friendly errors show
                        // their Message, and everything else gets a generic note about expiry,
                        // quota and network.
                        string message = exception is CloudVideoUnavailableException e ? e.UserMessage : exception is IntelliTts.FriendlyUserException f ? f.Message : "保存失败。请检查到期时间、配额和网络。";
                        status.Text = message;
                    }
                }
                finally
                {
                    busy = false;
                    // Runs on every exit, including the early return after an account switch.
                    ApplyVoiceLibraryAvailability();
                }
            }
            // The name box starts from the selected voice's name, so a rename edits it.
            ((Selector)list).SelectionChanged += delegate { if (list.SelectedItem is VoiceLibraryItem item) name.Text = item.Name; ApplyVoiceLibraryAvailability(); };
            // The list is the account's the dialog opened under; once the account changed, no action is taken on it.
            bool AccountSwitched()
            {
                // Comparing with the current settings concatenation makes a change of either token
                // count as a switch.
                if (owner == Settings.CloudSubaccountToken + "|" + Settings.CloudAccountToken) return false;
                status.Text = "账号已切换，请重新打开我的音色。";
                return true;
            }
            ((ButtonBase)refresh).Click += delegate { if (!AccountSwitched()) _ = refreshList(); };
            ((ButtonBase)use).Click += delegate
            {
                if (list.SelectedItem is VoiceLibraryItem item && !AccountSwitched())
                {
                    // Stores the default voice and updates the view model in one step, so both
                    // agree.
                    Settings.SelectedLongformVoiceId = item.Id;
                    ViewModel.SelectOwnVoice(item.Id, item.Name);
                    state.Text = "已设为默认配音音色。";
                }
            };
            ((ButtonBase)rename).Click += async delegate
            {
                // The guard order matters: AccountSwitched is checked last and writes its own
                // status message.
                if (list.SelectedItem is not VoiceLibraryItem item || busy || AccountSwitched()) return;
                string text = (name.Text ?? "").Trim();
                if (text.Length == 0 || text.Length > 40) { state.Text = "请输入1–40个字符的音色名称。"; return; }
                busy = true;
                state.Text = "正在保存名称…";
                // After renaming, the list is reloaded so the new name shows; refreshList clears
                // busy itself, and the lines below clear it again on every path.
                try { await client.RenameVoiceAsync(item.Id, text, lifetime.Token); await RefreshFromReopenCacheAsync(); await refreshList(); state.Text = "名称已保存。"; }
                catch (Exception exception) when (exception is CloudVideoUnavailableException or IntelliTts.FriendlyUserException) { state.Text = exception.Message; }
                catch { state.Text = "保存名称失败，请检查网络后重试。"; }
                busy = false;
                ApplyVoiceLibraryAvailability();
            };
            ((ButtonBase)delete).Click += async delegate
            {
                if (list.SelectedItem is not VoiceLibraryItem item || busy || AccountSwitched()) return;
                MessageBoxResult decision = MessageBox.Show("删除后将不能再用于视频配音和批量长视频。已保存的历史视频不会因此删除。是否继续？", "删除音色", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (decision != MessageBoxResult.OK) return;
                busy = true;
                // The stored default is cleared before the request, so it stays cleared even if
                // the delete fails.
                if (Settings.SelectedLongformVoiceId == item.Id) Settings.SelectedLongformVoiceId = "";
                status.Text = "正在删除…";
                try { await client.DeleteVoiceAsync(item.Id, lifetime.Token); await RefreshFromReopenCacheAsync(); await refreshList(); status.Text = "已删除。"; }
                catch (Exception exception) when (exception is CloudVideoUnavailableException or IntelliTts.FriendlyUserException) { status.Text = exception.Message; }
                catch (Exception exception) when (exception is InvalidOperationException or HttpRequestException or TaskCanceledException or OperationCanceledException or TimeoutException)
                {
                    // Because the default id is now empty, refreshList selects the first voice;
                    // the retry message appears only when that selection still has the deleted id.
                    try { await refreshList(); status.Text = list.SelectedItem is VoiceLibraryItem remains && remains.Id == item.Id ? "删除结果未确认，请再试。" : "删除结果未确认，列表已刷新。"; }
                    catch { state.Text = BusyErrorText.Format(exception); status.Text = "删除结果未确认，请再试。"; }
                }
                catch { status.Text = "删除失败，请稍后重试。"; }
                busy = false;
                ApplyVoiceLibraryAvailability();
            };
            ((ButtonBase)preview).Click += async delegate
            {
                if (list.SelectedItem is not VoiceLibraryItem item || busy || AccountSwitched()) return;
                busy = true;
                state.Text = "正在播放…";
                // The preview URI is requested with the per-opening preview key and streamed
                // through the shared player.
                try { await player.PlayItemAsync(PlaybackSource.CreateFromUri(await client.VoicePreviewUriAsync(item.Id, previewKey, lifetime.Token)), TimeSpan.Zero); state.Text = "试听中。"; }
                catch (Exception exception) when (exception is CloudVideoUnavailableException or IntelliTts.FriendlyUserException) { state.Text = exception.Message; }
                catch { state.Text = "试听失败。"; }
                busy = false;
                ApplyVoiceLibraryAvailability();
            };
            ((ButtonBase)pick).Click += async delegate
            {
                // No new file can be picked while extraction or a network call is running.
                if (busy) return;
                FileInfo? selected = DocumentPicker.PickFile("选择音色音频或视频", ".wav", ".mp3", ".m4a", ".ogg", ".oga", ".flac", ".aac", ".amr", ".mp4", ".mov", ".mkv", ".webm");
                if (selected is null) return;
                // Picking a new file drops the old sample and previewCent, so an earlier
                // extraction can never be uploaded under the new file.
                source = selected;
                sample?.Delete();
                sample = null;
                previewCent = null;
                fileLabel.Text = selected.Name;
                // The suggested name is the file name without extension, cut to at most 40 characters.
                var stem = Path.GetFileNameWithoutExtension(selected.Name);
                name.Text = stem[..Math.Min(40, stem.Length)];
                // The hint depends on whether the opening check succeeded.
                status.Text = configured ? "资料已选择。请先确认起点和长度，保存前先在本地提取试听。" : "资料已选择。请先在「买家秀」完成 AI 自动筛选；下载文件前会自动检查文件安全。";
                ApplyVoiceLibraryAvailability();
                // Extraction starts right away; it returns at once if the library is not
                // configured.
                await ConfirmAndPreparePreviewAsync();
            };
            start.ValueChanged += delegate
            {
                // While busy, range changes are ignored, so a sample being extracted is not
                // deleted mid-run.
                if (busy) return;
                // A changed start point no longer matches the sample, so it is discarded and save
                // is disabled until extraction runs again.
                sample?.Delete();
                sample = null;
                previewCent = null;
                ApplyVoiceLibraryAvailability();
            };
            seconds.ValueChanged += delegate
            {
                if (busy) return;
                // The same reasoning applies to the length box.
                sample?.Delete();
                sample = null;
                previewCent = null;
                ApplyVoiceLibraryAvailability();
            };
            ((ButtonBase)prepare).Click += async delegate { await ConfirmAndPreparePreviewAsync(); };
            ((ButtonBase)save).Click += async delegate { await SaveAsync(); };
            // The opening check runs once when the dialog appears, and busy blocks actions until
            // it finishes.
            dialog.Opened += async delegate
            {
                busy = true;
                try
                {
                    foreach (CloudOnlineModelInfo model in await client.GetModelsAsync(lifetime.Token))
                    {
                        // Only the first model that passes this compatibility check is used, and
                        // the loop stops there.
                        if (View.VoiceReferenceUploadCompatibility.IsReadyForCurrentUploadProof(model.VoiceReferenceUploadAudit["status"], model.VoiceReferenceUploadAudit["quality_id"], model.VoiceReferenceUploadAudit["regression_fingerprint"], model.VoiceReferenceUploadAudit["agent_result_id"], model.VoiceReferenceUploadAudit["audit_responded_at_utc"], model.VoiceReferenceUploadAudit["audit_responder_id"], model.VoiceReferenceUploadAudit["evidence_fingerprint"], model.VoiceReferenceUploadAudit["evidence_manifest_fingerprint"], model.VoiceReferenceUploadAudit["audited_game_version"], model.VoiceReferenceUploadAudit["audited_snapshot_fingerprint"], model.VoiceReferenceUploadAudit["audit_content_fingerprint"], in_: true))
                        {
                            // The comparison binds before ?:, so createUnknown is true only when
                            // the reuse capability entry exists and holds a non-blank string.
                            createUnknown = !string.IsNullOrWhiteSpace(model.SupportedVoiceFeatures?.TryGetValue(CloudVideoWorkflowClient.VolcanoTtsVoiceReuseCapability, out object? value) == true ? value as string : "");
                            break;
                        }
                    }
                    await refreshList();
                    // configured follows the outcome of refreshList, which swallows its own
                    // errors, so a failed list load leaves configured false.
                    configured = list.ItemsSource is ObservableCollection<VoiceLibraryItem>;
                }
                catch (VolcanoTtsVoiceLibraryUnavailableException exception)
                {
                    // These handlers cover failures before the list load, such as the model query.
                    unavailableReason = exception.UserMessage;
                    state.Text = exception.UserMessage;
                    configured = false;
                }
                catch
                {
                    unavailableReason = "暂时无法连接服务端，请稍后重新打开。";
                    state.Text = unavailableReason;
                    configured = false;
                }
                busy = false;
                // Availability is re-applied because refreshList applied it while configured was
                // still false; this is skipped if the dialog closed meanwhile.
                if (!closed) ApplyVoiceLibraryAvailability();
            };
            // Before the opening check completes, configured is false, so every managed control
            // starts disabled.
            ApplyVoiceLibraryAvailability();
            try
            {
                await dialog.ShowAsync();
            }
            finally
            {
                // Setting closed and cancelling lifetime makes pending handlers stop or skip their
                // UI updates.
                closed = true;
                lifetime.Cancel();
                // The current source is detached from the player before being disposed, and the
                // element is unbound from the player.
                IMediaPlaybackSource? released = player.Source;
                if (player.CanPause) player.Pause();
                player.Source = null;
                media.SetMediaPlayer(null);
                (released as IDisposable)?.Dispose();
                // Cleanup errors from the sample folder are ignored so closing never throws; other
                // exception types still propagate.
                try { Directory.Delete(cache, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
        finally
        {
            // Disposed last, after the element has been unbound in the inner finally.
            player.Dispose();
        }
    }

    /// <summary>
    /// Shows a two-button prompt and navigates only when the primary button is chosen.
    /// </summary>
    private async Task BatchNeedsBuyerShowAsync()
    {
        var dialog = new ContentDialog
        {
            Title = "还没有照片批次",
            Content = new TextBlock { Text = "先去「买家秀」存一批参考照片（1–12 张），再回来引入。", TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = "去买家秀",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = ((FrameworkElement)this).XamlRoot
        };
        StyleBatchDialog(dialog, 440);
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // When no shell is found, the prompt simply closes with no navigation.
            var shell = FindShell();
            if (shell is not null) shell.ShowBuyerShow();
        }
    }
}
