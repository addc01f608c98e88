using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http;
using Windows.Media.Playback;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class AccessoryCloudState
    {
        internal async Task LoadPublicAsync()
        {
            if (!publicLoaded)
            {
                status.Text = "正在加载公共搭配库…";
                List<PublicStyle> publics = await client.PublicListAsync(session.lifetime.Token);
                // Called after the await, before the shared lists are rebuilt.
                session.EnsureCurrent();
                publicAll.Clear(); publicLookup.Clear();
                // Styles with null Companions contribute nothing instead of throwing.
                foreach (PublicStyle p in publics) foreach (PublicStyleCompanion c in p.Companions ?? Array.Empty<PublicStyleCompanion>())
                {
                    // Companions without a name or category are skipped.
                    if (string.IsNullOrWhiteSpace(c.Name) || string.IsNullOrWhiteSpace(c.Category)) continue;
                    // Keys join the public style id and item id, so the same item id in two styles
                    // stays distinct; repeats within one style keep the first.
                    string key = "pub:" + p.PublicId + ":" + c.ItemId;
                    if (publicLookup.ContainsKey(key)) continue;
                    // The listed item carries the prefixed key as ItemId, while the lookup keeps
                    // an unprefixed copy with the raw item id.
                    StyleLibraryItem item = new StyleLibraryItem(c.ItemId, c.Name, c.Category, p.PublicId, p.Name, "", c.Sha256, c.Mime, true, c.NameEnglish) { ItemId = key };
                    publicLookup[key] = (p.PublicId, new StyleLibraryItem(c.ItemId, c.Name, c.Category, p.PublicId, p.Name, "", c.Sha256, c.Mime, true, c.NameEnglish));
                    publicAll.Add(item);
                }
                // The library is loaded once; later calls reuse publicAll.
                publicLoaded = true;
            }
            session.EnsureCurrent();
            picker = CarrySelection(publicAll);
            FillCategories(publicAll);
            ApplyFilter();
            status.Text = publicAll.Count == 0 ? "公共搭配库里还没有可用的搭配品（公共风格需要先提取搭配品）。" : $"公共搭配库 {publicAll.Count} 件。";
        }
        internal async Task LoadSavedReportingErrorsAsync()
        {
            try { await LoadSavedAsync(); }
            catch (OperationCanceledException) { }
            catch (Exception ex) { status.Text = "加载失败：" + ex.Message; }
        }
        internal bool IsPicked(StyleLibraryItem i) => picker.SelectedIds.Contains(i.ItemId);
    }
#if false // second copy: the plan editor's save and close are CaptureEditedRecommendationAsync's (ComposerPage.AccessoryRemoval.cs)
    private sealed class PlanEditorState
    {
        public TaskCompletionSource<bool> completed;
        public Button save;
        public TextBox[] boxes;
        public System.Threading.CancellationToken token;
        public TextChangedEventHandler textChangedHandler;
        public PlanEditorState()
        {
        }
        internal void OnSaveClick(object a, RoutedEventArgs b) => completed.TrySetResult(true);
        /// <summary>
        /// Closing is always blocked; the result is false and the caller closes the dialog.
        /// </summary>
        internal void OnClosing(ContentDialog a, ContentDialogClosingEventArgs args) { args.Cancel = true; completed.TrySetResult(false); }
        /// <summary>
        /// Save is enabled only when every box has non-blank text.
        /// </summary>
        internal void UpdateSaveEnabled() => save.IsEnabled = boxes.All(box => !string.IsNullOrWhiteSpace(box.Text));
        internal void OnBoxTextChanged(object a, TextChangedEventArgs b) => UpdateSaveEnabled();
        /// <summary>
        /// Cancels with the stored token so awaiting code sees an OperationCanceledException.
        /// </summary>
        internal void CancelEdit() => completed.TrySetCanceled(token);
    }
#endif
#if false // second copy: the my-voices dialog that is built is ShowMyVoicesAsync (ComposerPage.MyVoicesDialog.cs)
    private sealed partial class MyVoicesState
    {
        public string owner;
        public ComboBox list;
        public bool closed;
        public TextBox name;
        public Button refresh;
        public Button pick;
        public NumberBox start;
        public NumberBox seconds;
        public bool busy;
        public Button use;
        public Button rename;
        public Button delete;
        public Button prepare;
        public string source;
        public Button save;
        public bool configured;
        public LocalVoiceSample sample;
        public bool createUnknown;
        public TextBlock serviceHint;
        public string unavailableReason;
        public Button preview;
        public int? previewCent;
        public TextBlock state;
        public MediaPlayer player;
        public TextBlock status;
        public CloudVideoWorkflowClient client;
        public System.Threading.CancellationTokenSource lifetime;
        public ComposerPage page;
        public string previewKey;
        public string cache;
        public string createKey;
        public TextBlock fileLabel;
        public ContentDialog dialog;
        public StackPanel panel;
        public Func<Task> refreshWork;
        public Func<Task> renameWork;
        public Func<Task> deleteWork;
        public Func<Task> previewWork;
        public Func<Task> pickWork;
        public Func<Task> prepareWork;
        public Func<Task> saveWork;
        public Func<Task> openWork;
        public MyVoicesState()
        {
        }
        /// <summary>
        /// The owner string joins the subaccount and account tokens with "|"; a change to either
        /// counts as a different account.
        /// </summary>
        internal bool IsSameAccount() => owner == Services.Settings.CloudSubaccountToken + "|" + Services.Settings.CloudAccountToken;
        internal JsonElement SelectedVoice() => list.SelectedItem is ComboBoxItem { Tag: JsonElement voice } ? voice : default;
        internal void UpdateControls()
        {
            // Controls are not touched after the dialog has closed.
            if (closed) return;
            JsonElement current = SelectedVoice();
            bool ready = ComposerPage.WorkflowText(current, "state") == "ready";
            foreach (Control c in new Control[] { list, name, refresh, pick, start, seconds }) c.IsEnabled = !busy;
            use.IsEnabled = !busy && ready;
            rename.IsEnabled = !busy && current.ValueKind == JsonValueKind.Object;
            delete.IsEnabled = !busy && current.ValueKind == JsonValueKind.Object;
            prepare.IsEnabled = !busy && source != null;
            // Saving needs the service configured, a prepared sample and no create whose outcome
            // is unknown.
            save.IsEnabled = !busy && configured && sample != null && !createUnknown;
            serviceHint.Text = configured ? "" : unavailableReason;
            serviceHint.Visibility = configured ? Visibility.Collapsed : Visibility.Visible;
            ToolTipService.SetToolTip(save, configured ? "上传本地提取的音频并保存音色" : unavailableReason);
            // Missing fields read as an empty string, so an absent previewUrl means no preview is
            // ready.
            bool previewReady = ComposerPage.WorkflowText(current,"previewUrl").Length > 0;
            string previewState = ComposerPage.WorkflowText(ComposerPage.WorkflowField(current, "preview"), "state");
            // Preview is allowed when a generated file already exists, or when a price is known
            // and no earlier preview request is still submitting, pending or unresolved, so a
            // second paid request is not sent while one may be in flight.
            preview.IsEnabled = !busy && ready && (previewReady || previewCent.HasValue && previewState is not "result_unknown" and not "submitting" and not "pending");
            // Price is in cents; 150 shows as ¥1.50.
            preview.Content = previewReady ? "播放已生成的试听" : previewCent is { } c1 ? $"生成试听 · ¥{(decimal)c1 / 100:0.00}" : "试听暂不可用";
            string stateText = ComposerPage.WorkflowText(current, "state") switch { "ready" => "可使用", "creating" => "正在提炼", "result_unknown" => "结果待核对，请刷新", "delete_unknown" => "删除结果待核对，请刷新", "deleted" => "已删除", _ => "暂不可用" };
            state.Text = current.ValueKind == JsonValueKind.Object ? stateText + "  " + ComposerPage.WorkflowText(current, "reason") : "还没有保存音色";
        }
        internal void PlayLocal(string local)
        {
            // The old source is disposed only after the new one is assigned, so the player never
            // holds a disposed source.
            var old = player.Source;
            if (player.CanPause) player.Pause();
            player.Source = Windows.Media.Core.MediaSource.CreateFromUri(new Uri(local));
            (old as IDisposable)?.Dispose();
            player.Play();
        }
        internal async Task RunAsync(Func<Task> work)
        {
            // Only one operation runs at a time; clicks while busy or after close are dropped.
            if (busy || closed) return;
            if (!IsSameAccount()) { status.Text = "账号已切换，请重新打开我的音色。"; return; }
            busy = true; UpdateControls();
            // The account is checked again after the work, because it can change while a request
            // is awaiting; a switch is then reported as an error instead of leaving the result
            // looking valid.
            try { await work(); if (!IsSameAccount()) throw new InvalidOperationException("账号已切换，请重新打开我的音色。"); }
            catch (OperationCanceledException) { if (!closed) status.Text = "请求未确认，请刷新列表核对结果。"; }
            catch (Exception ex) { if (!closed) status.Text = ex.Message; }
            finally { busy = false; UpdateControls(); }
        }
        internal bool IsSelectedOwnVoice(ComboBoxItem x) => ComposerPage.WorkflowText((JsonElement)x.Tag, "voiceId") == page.ViewModel.SelectedOwnVoiceId;
        /// <summary>
        /// A new previewKey per selection gives each voice its own clientRequestId for paid
        /// previews, while repeated clicks on the same voice reuse the key.
        /// </summary>
        internal void OnVoiceSelectionChanged(object a, SelectionChangedEventArgs b) { JsonElement c = SelectedVoice(); name.Text = ComposerPage.WorkflowText(c, "label"); previewKey = Guid.NewGuid().ToString("N"); UpdateControls(); }
        /// <summary>
        /// The work delegate is cached on first use, so later clicks pass the same Func to RunAsync.
        /// </summary>
        internal async void OnRefreshClick(object a, RoutedEventArgs b) => await RunAsync(refreshWork ??= async () =>
        {
            string id = ComposerPage.WorkflowText(SelectedVoice(), "id");
            // A GET on the selected voice comes before the list reload, for a non-empty id only.
            if (id.Length > 0) await client.SendAsync(HttpMethod.Get, "my-voices/" + id, null, lifetime.Token);
            await ReloadVoicesAsync(id);
        });
        internal void OnUseClick(object a, RoutedEventArgs b)
        {
            if (!IsSameAccount()) return;
            var v = SelectedVoice(); page.ViewModel.SelectOwnVoice(ComposerPage.WorkflowText(v, "voiceId"), ComposerPage.WorkflowText(v, "label"));
            status.Text = "已选择，将用于原创设置中的人物讲解或旁白。";
        }
        internal async void OnRenameClick(object a, RoutedEventArgs b) => await RunAsync(renameWork ??= async () =>
        {
            string id = ComposerPage.WorkflowText(SelectedVoice(), "id");
            await client.SendAsync(HttpMethod.Patch, "my-voices/" + id, new { name = name.Text.Trim() }, lifetime.Token);
            await ReloadVoicesAsync(id);
        });
        internal async void OnDeleteClick(object a, RoutedEventArgs b) => await RunAsync(deleteWork ??= async () =>
        {
            JsonElement v = SelectedVoice(); string id = ComposerPage.WorkflowText(v, "id");
            await client.SendAsync(HttpMethod.Delete, "my-voices/" + id, null, lifetime.Token);
            // Clears the page's choice if it pointed at the deleted voice, so a removed voice is
            // not kept for narration.
            if (page.ViewModel.SelectedOwnVoiceId == ComposerPage.WorkflowText(v, "voiceId")) page.ViewModel.SelectOwnVoice(null, null);
            await ReloadVoicesAsync();
            status.Text = "删除请求已处理；未确认的记录会保留在列表中。";
        });
        internal async void OnPreviewClick(object a, RoutedEventArgs b) => await RunAsync(previewWork ??= async () =>
        {
            JsonElement v = SelectedVoice(); string id = ComposerPage.WorkflowText(v, "id"), url = ComposerPage.WorkflowText(v, "previewUrl");
            if (url.Length == 0)
            {
                // The price shown on the button is sent back as the approved amount, so the charge
                // is tied to what the user saw.
                v = await client.SendAsync(HttpMethod.Post, "my-voices/" + id + "/preview", new { approvedPriceCent = previewCent, clientRequestId = previewKey, demoText = "你好，这是我的专属音色，很高兴为你介绍今天的新品。" }, lifetime.Token);
                url = ComposerPage.WorkflowText(v, "previewUrl");
            }
            // With no URL yet, the list is reloaded so the preview state shown matches the server.
            if (url.Length == 0) { await ReloadVoicesAsync(id); status.Text = "试听结果尚未完成，请刷新核对。"; return; }
            var local = Path.Combine(cache, Guid.NewGuid().ToString("N") + ".mp3");
            await client.DownloadVoicePreviewAsync(url, local, lifetime.Token);
            // Playback is skipped if the dialog closed or the account switched during the
            // download.
            if (!closed && IsSameAccount()) { PlayLocal(local); await ReloadVoicesAsync(id); }
        });
        internal async void OnPickClick(object a, RoutedEventArgs b) => await RunAsync(pickWork ??= async () =>
        {
            var auto = await FilePickerHelpers.PickAudioCheckedAsync(App.MainWindowHandle);
            if (auto.Paths.Count == 0) { if (auto.Problems.Count > 0) status.Text = string.Join(" ", auto.Problems); return; }
            // A new source drops the prepared sample and the unresolved-create flag, and gets a
            // fresh createKey, so it counts as a new creation.
            source = auto.Paths[0]; sample = null; createUnknown = false; createKey = Guid.NewGuid().ToString("N");
            // The suggested name is the file name without extension, cut to at most 40 characters;
            // a 55-character name keeps its first 40.
            string file = Path.GetFileName(source); fileLabel.Text = file; name.Text = Path.GetFileNameWithoutExtension(file)[..Math.Min(40, Path.GetFileNameWithoutExtension(file).Length)];
            status.Text = "请截取只有本人说话的一段。";
        });
        /// <summary>
        /// Changing the start or length makes the prepared sample stale, so it must be extracted
        /// again before saving.
        /// </summary>
        internal void OnStartChanged(NumberBox a, NumberBoxValueChangedEventArgs b) { sample = null; UpdateControls(); }
        internal void OnSecondsChanged(NumberBox a, NumberBoxValueChangedEventArgs b) { sample = null; UpdateControls(); }
        internal async void OnPrepareClick(object a, RoutedEventArgs b) => await RunAsync(prepareWork ??= async () =>
        {
            status.Text = "正在本地提取音轨…";
            // Extraction runs locally on the picked file from start.Value for seconds.Value
            // seconds.
            sample = await LocalVoiceSample.PrepareAsync(source, cache, start.Value, seconds.Value, lifetime.Token);
            if (!closed) { PlayLocal(sample.Path); status.Text = $"本地样本 {sample.DurationSeconds:0.0} 秒。确认清晰后上传并保存。"; }
        });
        internal async void OnSaveClick(object a, RoutedEventArgs b) => await RunAsync(saveWork ??= async () =>
        {
            if (string.IsNullOrWhiteSpace(name.Text)) throw new InvalidOperationException("请填写音色名称。");
            JsonElement sampleResult = await client.UploadVoiceSampleAsync(sample.Path, lifetime.Token);
            // Set before the create call so that, if the request fails or is cancelled after the
            // sample upload, saving stays disabled until a new file is picked; resending could
            // otherwise create a second voice.
            createUnknown = true;
            // createKey is fixed per picked file, so a retried create for the same source carries
            // the same clientRequestId.
            JsonElement created = await client.SendAsync(HttpMethod.Post, "my-voices", new { sampleId = ComposerPage.WorkflowText(sampleResult, "sampleId"), name = name.Text.Trim(), clientRequestId = createKey }, lifetime.Token);
            await ReloadVoicesAsync(ComposerPage.WorkflowText(created, "id")); sample = null; status.Text = "已提交音色提炼。就绪后可选择使用或生成试听。";
        });
        internal async void OnDialogOpened(ContentDialog a, ContentDialogOpenedEventArgs b)
        {
            await RunAsync(openWork ??= () => ReloadVoicesAsync());
            if (ComposerPage.OriginalWorkflowProbeEnabled && Environment.GetEnvironmentVariable("AIVIDEO_OWN_VOICE_PROBE") == "1")
                await page.CaptureOwnVoiceProbeAsync(dialog, panel);
        }
    }
#endif
}
