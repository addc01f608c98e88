using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;

namespace AIVideoStudio.App.Pages;

/// <summary>口播配置页。</summary>
public sealed partial class ComposerPage : Page
{
    private sealed partial class TalkingReplicaDialog
    {
#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
        internal void OnXamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
        {
            // The content size is clamped to 280–920 wide and 240–640 high; a 1000 px wide root
            // gives 852 px, which is under 760 only when the root is narrower than 908 px.
            content.Width = Math.Max(280d, Math.Min(920d, sender.Size.Width - 148d));
            content.Height = Math.Max(240d, Math.Min(640d, sender.Size.Height - 220d));
            var narrow = content.Width < 760d;
            // The grid is rebuilt only when the layout crosses the narrow/wide boundary, not on
            // every resize.
            if (narrow == compact)
            {
                return;
            }
            compact = narrow;
            workspace.ColumnDefinitions.Clear();
            workspace.RowDefinitions.Clear();
            // Narrow layout stacks the right pane under a single star column; wide layout puts it
            // beside a 260 px left column.
            workspace.ColumnDefinitions.Add(new ColumnDefinition { Width = compact ? new GridLength(1d, GridUnitType.Star) : new GridLength(260d) });
            if (!compact)
            {
                workspace.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
            }
            workspace.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            if (compact)
            {
                workspace.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            Grid.SetColumn(right, compact ? 0 : 1);
            Grid.SetRow(right, compact ? 1 : 0);
        }

        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
            => returned.TrySetResult();
#endif

        internal string WorkflowId() => WorkflowText(current, "workflowId");

        internal int Revision() => WorkflowField(current, "revision").GetInt32();

        /// <summary>
        /// Falls back to the quote the page was opened with until the workflow carries its own
        /// quote object.
        /// </summary>
        internal JsonElement Quote()
            => WorkflowField(current, "quote").ValueKind != JsonValueKind.Object ? initialQuote : WorkflowField(current, "quote");

        internal string Price(string key)
            => WorkflowJsonNumbers.TryGetInt32Safe(WorkflowField(Quote(), key), out var cent) ? $"¥{cent / 100m:0.00}" : "待报价";

        internal int PriceCent(string key)
        {
            if (!WorkflowJsonNumbers.TryGetInt32Safe(WorkflowField(Quote(), key), out var cent))
            {
                throw new InvalidOperationException("费用尚未加载，请刷新后再试。");
            }
            return cent;
        }

        internal string SelectedVoiceId()
            => voices.SelectedItem is ComboBoxItem { Tag: JsonElement voice } ? WorkflowText(voice, "voiceId") : "";

        /// <summary>
        /// Both the local input signature and the one stored in the workflow constraints must match
        /// the signature captured on opening. With no workflow yet, only the local one is compared.
        /// </summary>
        internal bool MatchesInput()
            => MaterialSignature() == inputSignature
               && (WorkflowId().Length == 0 || WorkflowText(WorkflowField(current, "constraints"), "clientInputSignature") == inputSignature);

        internal bool UsesOriginalAudio() => source.SelectedIndex == 0;

        internal bool ReadyToGenerate()
            => VideoWorkflowSpeech.Replica(current)
               && VideoWorkflowPresentation.CanGenerate(current)
               && WorkflowField(current, "executionPlan").ValueKind == JsonValueKind.Object
               && VideoWorkflowSpeech.Original(current) == UsesOriginalAudio()
               && (UsesOriginalAudio() || VideoWorkflowSpeech.Ready(current, editor.Text, SelectedVoiceId()))
               && MatchesInput();

        /// <summary>
        /// Empty when generation is not ready; otherwise e.g. "abc|7|1990" for workflow abc,
        /// revision 7 and a video price of 1990 cents.
        /// </summary>
        internal string ConfirmationKey()
            => !ReadyToGenerate() ? "" : WorkflowId() + "|" + WorkflowText(current, "revision") + "|" + WorkflowText(Quote(), "videoCent");

        internal void Refresh()
        {
            if (lifetime.IsCancellationRequested)
            {
                return;
            }
            var analyzed = WorkflowText(current, "selectedRecommendationId").Length > 0;
            var videoState = WorkflowText(WorkflowField(current, "video"), "state");
            var editable = videoState is "" or "not_started";
            var ready = ReadyToGenerate();
            // A change to the workflow, revision or video price changes the key and clears the
            // tick, so the user must confirm the price that is shown now. An empty key (not ready)
            // also counts as a change.
            if (confirmationKey != ConfirmationKey())
            {
                confirmationKey = ConfirmationKey();
                confirm.IsChecked = false;
            }
            source.IsEnabled = available && !busy && !uncertain && editable;
            right.Visibility = UsesOriginalAudio() ? Visibility.Collapsed : Visibility.Visible;
            // The column widths are adjusted only in wide layout; with original audio the right
            // column gets zero width so the left one fills the row.
            if (!compact && workspace.ColumnDefinitions.Count == 2)
            {
                workspace.ColumnDefinitions[0].Width = UsesOriginalAudio() ? new GridLength(1d, GridUnitType.Star) : new GridLength(260d);
                workspace.ColumnDefinitions[1].Width = UsesOriginalAudio() ? new GridLength(0d) : new GridLength(1d, GridUnitType.Star);
            }
            sourceHelp.Text = UsesOriginalAudio() ? "保留原视频的讲话、音乐和声音，不生成配音。" : "先解析原片讲话内容，再修改文案、选择音色并试听测时。";
            analyze.IsEnabled = available && !busy && !uncertain
                && (WorkflowId().Length == 0 || VideoWorkflowPresentation.CanRetryAnalysis(current) || WorkflowText(current, "state") == "draft")
                && MatchesInput() && File.Exists(page.ViewModel.Video.Path)
                && WorkflowField(Quote(), "analysisCent").ValueKind == JsonValueKind.Number;
            analyze.Visibility = analyzed ? Visibility.Collapsed : Visibility.Visible;
            analyze.Content = "解析参考讲解 · " + Price("analysisCent");
            editor.IsEnabled = analyzed && editable && !busy && !uncertain;
            voices.IsEnabled = !busy && !uncertain && editable;
            measure.IsEnabled = analyzed && editable && !busy && !uncertain && editor.Text.Trim().Length > 0 && SelectedVoiceId().Length > 0 && MatchesInput();
            measure.Content = ready ? "已测时 · 直接复用音轨" : "试听并测时 · " + Price("audioCent");
            var measured = WorkflowField(WorkflowField(current, "speechTiming"), "measuredSeconds");
            var reference = WorkflowField(WorkflowField(current, "speechTiming"), "referenceSeconds");
            var unchanged = editor.Text == WorkflowText(WorkflowField(current, "narration"), "text")
                && SelectedVoiceId() == WorkflowText(WorkflowField(current, "narration"), "voiceId");
            timing.Text = WorkflowJsonNumbers.TryGetDoubleSafe(measured, out var speech) && WorkflowJsonNumbers.TryGetDoubleSafe(reference, out var target) && unchanged
                ? $"配音 {speech:0.00} 秒 / 参考 {target:0.00} 秒" + (ready ? " · 时长合格" : $" · 超出 {Math.Max(0d, speech - target):0.00} 秒，请缩短文案")
                : "配音待测时 · 修改文案或音色后需重新试听";
            if (ready && UsesOriginalAudio())
            {
                quoteText.Text = $"最终视频 {WorkflowText(current, "durationSeconds")} 秒 · {Price("videoCent")}\n使用原视频音轨 · 配音费 ¥0.00";
            }
            else if (ready)
            {
                quoteText.Text = $"最终视频 {WorkflowText(current, "durationSeconds")} 秒 · {Price("videoCent")}\n当前配音已付费，生成时复用，不再收取配音费。";
            }
            else
            {
                quoteText.Text = QuoteBlockedHint(UsesOriginalAudio(), unchanged, measured, reference);
            }
            quoteText.Foreground = (Brush)Application.Current.Resources[!ready && !UsesOriginalAudio() ? "WarningOnGlassBrush" : "TextPrimaryOnGlassBrush"];
            ToolTipService.SetToolTip(quoteText, quoteText.Text);
            ToolTipService.SetToolTip(confirm, quoteText.Text);
            confirm.IsEnabled = ready && !busy && !uncertain;
            confirm.Content = ready ? "确认视频费用 " + Price("videoCent") : "确认最终视频报价";
            apply.IsEnabled = ready && !busy && !uncertain && confirm.IsChecked == true;
            recover.IsEnabled = !busy;
            history.IsEnabled = !busy;
            reload.IsEnabled = !busy;
            reload.Visibility = !available || (!UsesOriginalAudio() && voices.Items.Count <= 0) || WorkflowField(Quote(), "videoCent").ValueKind != JsonValueKind.Number
                ? Visibility.Visible
                : Visibility.Collapsed;
            voices.PlaceholderText = busy ? "正在读取音色…" : available ? "请先保存可用音色，再重新加载" : "后台连接完成后加载音色";
            if (back != null)
            {
                back.IsEnabled = !busy;
            }
            listen.Visibility = loadedAudio.Length > 0 && unchanged ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void Render(JsonElement value)
        {
            if (lifetime.IsCancellationRequested)
            {
                return;
            }
            // Selection and text changes made here would otherwise fire the change handlers and
            // clear the confirmation or start a source switch.
            rendering = true;
            if (VideoWorkflowSpeech.Replica(value))
            {
                source.SelectedIndex = VideoWorkflowSpeech.Original(value) ? 0 : 1;
            }
            current = value;
            uncertain = false;
            editor.Text = WorkflowText(WorkflowField(value, "narration"), "text");
            var storedVoice = WorkflowText(WorkflowField(value, "narration"), "voiceId");
            if (storedVoice.Length > 0)
            {
                voices.SelectedItem = voices.Items.OfType<ComboBoxItem>()
                    .FirstOrDefault(x => WorkflowText((JsonElement)x.Tag, "voiceId") == storedVoice);
            }
            var referenceScript = WorkflowField(WorkflowField(value, "sourceAnalysis"), "referenceScript");
            var spoken = WorkflowText(referenceScript, "transcript");
            if (referenceScript.ValueKind == JsonValueKind.Object)
            {
                transcript.Text = string.IsNullOrWhiteSpace(spoken) ? "未识别到可辨认的讲话内容。" : spoken;
                // The transcript panel expands automatically once per workflow and analysis job,
                // so a refresh does not reopen a panel the user collapsed.
                var analysisKey = WorkflowText(value, "workflowId") + "|" + WorkflowText(WorkflowField(value, "review"), "jobId");
                if (displayedTranscriptAnalysis != analysisKey)
                {
                    transcriptPanel.IsExpanded = true;
                    displayedTranscriptAnalysis = analysisKey;
                }
            }
            else
            {
                transcript.Text = "解析后显示原片讲话内容。";
                transcriptPanel.IsExpanded = false;
                displayedTranscriptAnalysis = null;
            }
            var audio = WorkflowField(value, "audio");
            status.Text = WorkflowText(audio, "reason");
            if (VideoWorkflowPresentation.IsAnalysisFailure(value))
            {
                status.Text = VideoWorkflowPresentation.AnalysisFailureText(value);
            }
            else if (status.Text.Length == 0)
            {
                status.Text = VideoWorkflowPresentation.AnalysisCorrectionText(value);
            }
            loadedAudio = WorkflowText(audio, "resultUrl");
            // A mismatch message replaces any analysis or audio status because the configuration
            // belongs to other source material.
            if (!MatchesInput())
            {
                status.Text = "这份配置对应其他素材，请回主窗口恢复原素材后再使用。";
            }
            rendering = false;
            Refresh();
        }

        internal async Task RunAsync(Func<Task> operation)
        {
            if (busy || lifetime.IsCancellationRequested)
            {
                return;
            }
            if (!IsSameAccount())
            {
                status.Text = "账号已变化，请重新打开口播设置。";
                return;
            }
            busy = true;
            Refresh();
            try
            {
                await operation();
                // The account is checked again after the operation because it may change while the
                // request is awaited; throwing sends the message through the same status path as
                // other failures.
                if (!IsSameAccount())
                {
                    throw new InvalidOperationException("账号已变化，请重新打开设置。");
                }
            }
            catch (Exception ex)
            {
                if (!lifetime.IsCancellationRequested)
                {
                    // A cancelled request may still have completed on the server, so the user is
                    // told to refresh existing jobs instead of retrying, which could charge again.
                    status.Text = ex is OperationCanceledException ? "请求结果待确认，请刷新已有任务，避免重复付费。" : ex.Message;
                    Services.Logger.Write("口播配置操作未完成：" + ex.GetType().Name + " " + ex.Message);
                }
            }
            finally
            {
                busy = false;
                Refresh();
            }
        }

#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
        internal Task RunAnalysisAsync(Func<Task> operation)
            => RunAsync(() => analysisProgress.RunAsync(operation));
#endif

        internal async Task<JsonElement> SendAsync(string path, object body, HttpMethod method = null)
        {
            // Throws if the session has ended and refuses to send once the signed-in account has
            // changed.
            lifetime.Token.ThrowIfCancellationRequested();
            if (!IsSameAccount())
            {
                throw new InvalidOperationException("账号已变化，请重新打开设置。");
            }
            // Marked before the request leaves: if it throws or is cancelled, the server may still
            // have applied it, so controls stay locked until a Render from a server response
            // clears the flag.
            uncertain = true;
            return await client.SendAsync(method ?? HttpMethod.Post, Uri.EscapeDataString(WorkflowId()) + (path.Length > 0 ? "/" + path : ""), body, lifetime.Token);
        }

#if false // second copy: the talking replica dialog that is built is GenerateTalkingReplica (ComposerPage.TalkingReplicaDialog.cs)
        internal async Task SaveNarrationAsync()
        {
            if (!MatchesInput())
            {
                throw new InvalidOperationException("主窗口素材已变化，请重新打开口播设置。");
            }
            if (voices.SelectedItem is not ComboBoxItem { Tag: JsonElement voice })
            {
                throw new InvalidOperationException("请先选择音色。");
            }
            // The stored narration fields are copied and only the edited ones are overwritten, so
            // fields this page does not edit are sent back unchanged.
            var narration = WorkflowField(current, "narration").EnumerateObject()
                .ToDictionary(x => x.Name, x => (object)x.Value.Clone());
            narration["text"] = editor.Text;
            narration["providerId"] = WorkflowText(voice, "providerId");
            narration["voiceId"] = WorkflowText(voice, "voiceId");
            narration["voiceKind"] = WorkflowText(voice, "voiceKind");
            narration["deliveryMode"] = "native";
            narration["originalAudio"] = "replace";
            narration["startSeconds"] = 0;
            narration["durationSeconds"] = WorkflowField(current, "durationSeconds").GetInt32();
            // Sent as PATCH with the expected revision; Render then shows the server's result.
            Render(await SendAsync("", new { expectedRevision = Revision(), narration }, HttpMethod.Patch));
        }

        internal void OnEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            if (rendering)
            {
                return;
            }
            if (editor.Text != WorkflowText(WorkflowField(current, "narration"), "text"))
            {
                confirm.IsChecked = false;
            }
            Refresh();
        }

        internal void OnVoiceChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rendering)
            {
                return;
            }
            if (SelectedVoiceId() != WorkflowText(WorkflowField(current, "narration"), "voiceId"))
            {
                confirm.IsChecked = false;
            }
            Refresh();
        }

        internal async void OnSourceChanged(object sender, SelectionChangedEventArgs e)
        {
            // Created before the rendering check, but only used on the path that sends the switch.
            var change = new TargetSwitch { owner = this };
            if (rendering)
            {
                return;
            }
            confirm.IsChecked = false;
            if (WorkflowId().Length == 0)
            {
                Refresh();
                return;
            }
            change.target = UsesOriginalAudio() ? "original" : "custom";
            await RunAsync(change.ApplyAsync);
            // After a settled response, the selector is reset to the source the server recorded,
            // which undoes the user's pick if the switch was not applied.
            if (!uncertain && VideoWorkflowSpeech.Replica(current))
            {
                rendering = true;
                source.SelectedIndex = VideoWorkflowSpeech.Original(current) ? 0 : 1;
                rendering = false;
                Refresh();
            }
        }

        internal void OnConfirmChecked(object sender, RoutedEventArgs e) => Refresh();

        internal void OnConfirmUnchecked(object sender, RoutedEventArgs e) => Refresh();

        internal async void OnMeasureClick(object sender, RoutedEventArgs e)
        {
            await RunAsync(async () =>
            {
                // Nothing is sent when a matching measured track already exists, so pressing the
                // button again never pays for synthesis twice.
                if (ReadyToGenerate())
                {
                    status.Text = "当前文案和音色已有合格音轨，可直接播放，不重复合成收费。";
                    return;
                }
                // The price is read before saving so that a missing quote throws before any
                // request is sent; expectedCent carries the price the user was shown.
                var price = PriceCent("audioCent");
                await SaveNarrationAsync();
                status.Text = "正在合成所选音色并测量实际时长…";
                // The idempotency key is built from the workflow id and the revision returned by
                // the save just above, so retrying the same request for the same revision repeats
                // the key rather than starting a second paid synthesis.
                var result = await SendAsync("audio", new { expectedRevision = Revision(), expectedCent = price, idempotencyKey = WorkflowId() + "-speech-" + Revision() });
                Render(result);
            });
        }

        internal async void OnListenClick(object sender, RoutedEventArgs e)
        {
            await RunAsync(async () =>
            {
                if (!Uri.TryCreate(loadedAudio, UriKind.Absolute, out var audio))
                {
                    return;
                }
                var folder = Path.Combine(AppPaths.JobsDirectory, "talking-preview");
                Directory.CreateDirectory(folder);
                var output = Path.Combine(folder, WorkflowId() + "-" + Revision() + ".mp3");
                // The cached file is named by workflow id and revision, so a new revision
                // downloads again and the same revision replays from disk.
                if (!File.Exists(output))
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, audio);
                    var api = new Uri(endpoint.TrimEnd('/') + "/");
                    // The bearer token is attached only when the audio URL has the same scheme and
                    // authority as the endpoint and its path lies under the endpoint path, so it
                    // is never sent to another host.
                    if (audio.Scheme == api.Scheme && audio.Authority == api.Authority && audio.AbsolutePath.StartsWith(api.AbsolutePath, StringComparison.Ordinal))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", login);
                    }
                    using var response = await Services.HttpClient.SendAsync(request, lifetime.Token);
                    response.EnsureSuccessStatusCode();
                    var bytes = await response.Content.ReadAsByteArrayAsync(lifetime.Token);
                    await File.WriteAllBytesAsync(output, bytes, lifetime.Token);
                }
                speechPlayer.Source = MediaSource.CreateFromUri(new Uri(output));
                speechPlayer.Play();
            });
        }

        internal async Task LoadHistoryAsync()
        {
            var response = await client.SendAsync(HttpMethod.Get, "", null, lifetime.Token);
            // Suppresses OnHistoryChanged while the list is cleared and refilled.
            rendering = true;
            history.Items.Clear();
            var items = WorkflowField(response, "items");
            if (items.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in items.EnumerateArray()
                    .Where(x => VideoWorkflowSpeech.Replica(x))
                    .Where(x => WorkflowText(WorkflowField(x, "video"), "state") == "not_started"))
                {
                    history.Items.Add(new ComboBoxItem
                    {
                        Content = WorkflowText(WorkflowField(item, "constraints"), "title") + " · " + WorkflowText(item, "workflowId").Substring(0, 8),
                        Tag = WorkflowText(item, "workflowId")
                    });
                }
            }
            rendering = false;
        }

        internal async void OnRecoverClick(object sender, RoutedEventArgs e)
        {
            await RunAsync(async () =>
            {
                if (WorkflowId().Length > 0)
                {
                    // With a workflow open, recover reloads it from the server; without one, the
                    // existing setups are listed instead, and nothing new is created.
                    Render(await client.SendAsync(HttpMethod.Post, Uri.EscapeDataString(WorkflowId()) + "/recover", new { }, lifetime.Token));
                }
                else
                {
                    await LoadHistoryAsync();
                    // Listing history is a read, so any pending uncertainty from an earlier
                    // request is cleared.
                    uncertain = false;
                    status.Text = "请选择已有配置继续，不会新建分析或配音。";
                }
            });
        }

        internal async void OnHistoryChanged(object sender, SelectionChangedEventArgs e)
        {
            var open = new WorkflowLoad { owner = this };
            if (rendering)
            {
                return;
            }
            if (history.SelectedItem is ComboBoxItem item)
            {
                open.id = item.Tag as string;
                if (open.id != null)
                {
                    await RunAsync(open.LoadAsync);
                }
            }
        }

        /// <summary>
        /// Single() throws unless the progress panel holds exactly one ProgressBar.
        /// </summary>
        internal bool AnalysisWaiting()
            => analysisProgress.Visibility == Visibility.Visible
               && analysisProgress.Children.OfType<ProgressBar>().Single().IsIndeterminate;

        internal bool AnalysisIdle()
            => analysisProgress.Visibility == Visibility.Collapsed
               && !analysisProgress.Children.OfType<ProgressBar>().Single().IsIndeterminate;
#endif
    }
}
