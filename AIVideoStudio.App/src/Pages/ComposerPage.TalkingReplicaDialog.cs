/*
 * Builds and runs the talking-replica dialog on the composer page. It lays out a reference-video
 * preview, an audio-source choice, a script editor and a voice list, plus a fixed footer with the
 * quote, a confirmation box and the apply button. It shows the dialog either on its own or inside
 * a shared dialog, whose content it swaps in and later restores. Button handlers call the cloud
 * workflow client to analyse the source, synthesise and measure speech, recover earlier speech and
 * requote it. Locals captured by these handlers and local functions hold the shared state: the
 * current quote, the measured length, the confirmation key and the flags that gate apply. Any edit
 * to the script, voice or source clears that state, and a draft file keyed by an input signature
 * keeps the script between sessions.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Timers;
using System.Security.Cryptography;
using Windows.Media.Playback;
using Windows.Media.Core;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Shows the dialog and returns once it closes. With a shared dialog, it returns once the back
    /// button, a close or a successful apply completes the returned task.
    /// </summary>
    public async Task GenerateTalkingReplica(ContentDialog? sharedDialog = null)
    {
        // Runs before any control is built, so an exception from it ends the call without showing
        // anything.
        ViewModel.EnsureSingleVideoConfigurationAllowed();
        // Prefers the sub-account token when it is not blank. Login may still be null, and the
        // client below then gets an empty string.
        var login = string.IsNullOrWhiteSpace(Services.Settings.CloudSubaccountToken) ? Services.Settings.CloudAccountToken : Services.Settings.CloudSubaccountToken;
        // When set, the environment variable overrides the base URL from settings.
        var endpoint = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
        using var lifetime = new CancellationTokenSource();
        var workflow = new CloudVideoWorkflowClient(Services.HttpClient, endpoint, login ?? "");
        // Fingerprint of the inputs that define this configuration. PersistDraft stores it, and
        // LoadInitialState only restores a draft whose stored signature equals it, so a changed
        // video, material, policy, script, model or orientation starts without a draft.
        var inputSignature = CloudWorkflowSignature(new { source = ViewModel.Video.Path, material = ViewModel.Driver.Path, policy = WorkflowMaterialPolicyJson(), script = WorkflowScriptJson(), model = (ViewModel.SelectedExecutionBackend?.Value ?? "").Trim(), verticalVideo = ViewModel.IsVerticalVideo });
        // Clamps the content width to 280–920, taken from the available width minus 148. A
        // 1000-wide root gives 852; a 900-wide one gives 752 and so the compact layout; a 300-wide
        // one gives 280.
        double width = Math.Max(280, Math.Min(920, (XamlRoot?.Size.Width ?? ActualWidth) - 148));
        bool compact = width < 760;
        var root = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Stretch, RequestedTheme = ElementTheme.Dark };
        root.Children.Add(WorkflowText("选择玩法后，素材归集在下方可折叠区域；左侧视频用于试听，不参与拖拽排序。", 14));
        // Disposed when the method ends, after the finally block has paused it and cleared its
        // source.
        using var referencePlayer = new MediaPlayer { AutoPlay = false };
        var referencePreview = new MediaPlayerElement { AreTransportControlsEnabled = true, AutoPlay = false, Stretch = Stretch.Uniform };
        referencePreview.SetMediaPlayer(referencePlayer);
        // A missing source file leaves the preview empty rather than failing.
        if (File.Exists(ViewModel.Video.Path)) referencePlayer.Source = MediaSource.CreateFromUri(FileUri(ViewModel.Video.Path));
        var materialPreview = new Expander { Header = "人物、商品与参考视频", Content = WorkflowMaterialsPreview(referencePreview, compact: true), HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };
        var workspace = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 24, RowSpacing = 16 };
        // The wide layout has a fixed 260 column on the left and the rest on the right, in one
        // row. The compact layout has one stretched column and a second row for the right panel.
        workspace.ColumnDefinitions.Add(new ColumnDefinition { Width = compact ? new GridLength(1, GridUnitType.Star) : new GridLength(260) });
        if (!compact) workspace.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        workspace.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        if (compact) workspace.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var left = new StackPanel { Spacing = 10 };
        var right = new StackPanel { Spacing = 12 };
        workspace.Children.Add(left); workspace.Children.Add(right);
        // In the compact layout the right panel sits below the left one, in column 0 and row 1.
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(right, compact ? 0 : 1); Microsoft.UI.Xaml.Controls.Grid.SetRow(right, compact ? 1 : 0);
        root.Children.Add(workspace);
        left.Children.Add(WorkflowText("下方可切换真人解析、数字人、虎耶模仿，也可以上传/替换素材。", 16));
        var source = new ComboBox { Name = "TalkingReplicaAudioSource", HorizontalAlignment = HorizontalAlignment.Stretch };
        source.Items.Add("使用原音频"); source.Items.Add("自定义音色"); source.SelectedIndex = 0; left.Children.Add(source);
        var sourceHelp = WorkflowText("使用原音频会保留原片对白对应的副人物；自定义音色改用下方的复刻音色。", 14); left.Children.Add(sourceHelp);
        var analyze = new Button { Content = "加载解析报价…", HorizontalAlignment = HorizontalAlignment.Stretch, MinHeight = 40 }; left.Children.Add(analyze);
        var transcript = WorkflowText("", 14); var transcriptPanel = new Expander { Name = "TalkingReplicaTranscript", Header = "识别到的原文", Content = transcript, HorizontalAlignment = HorizontalAlignment.Stretch }; left.Children.Add(transcriptPanel);
        root.Children.Add(materialPreview);
        right.Children.Add(WorkflowText("修改改写后的口播后必须重新加载报价和合成时长。", 16));
        right.Children.Add(WorkflowText("请确认品牌、产品和关键利益点没有被改错。", 12));
        var editor = new TextBox { Header = "口播文案", PlaceholderText = "解析原片后修改讲话内容，也可以自行填写。", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 120, MaxHeight = 220, MaxLength = 10000, HorizontalAlignment = HorizontalAlignment.Stretch }; right.Children.Add(editor);
        var voices = new ComboBox { Header = "口播音色", PlaceholderText = "加载音色…", HorizontalAlignment = HorizontalAlignment.Stretch }; right.Children.Add(voices);
        var measure = new Button { Content = "试听并测时", MinHeight = 40, HorizontalAlignment = HorizontalAlignment.Stretch }; right.Children.Add(measure);
        var timing = WorkflowText("", 14); right.Children.Add(timing);
        using var speechPlayer = new MediaPlayer { AutoPlay = false };
        var listen = new Button { Content = "播放已合成口播", Visibility = Visibility.Collapsed, MinHeight = 36 }; right.Children.Add(listen);
        var quoteText = WorkflowText("", 16); root.Children.Add(quoteText);
        // Stays disabled until RenderQuote finds a quote object in current.
        var confirm = new CheckBox { Content = "确认最终视频报价", IsEnabled = false }; root.Children.Add(confirm);
        var apply = new Button { Name = "TalkingApply", Content = "确认引用到视频", IsEnabled = false, MinWidth = 160, MinHeight = 44, HorizontalAlignment = HorizontalAlignment.Right };
        // Inserting at fixed indexes orders the top of the page. Status goes under the help text,
        // and reload, inserted at the same index after the progress, ends up above it.
        var status = WorkflowText("", 14); root.Children.Insert(1, status);
        var analysisProgress = new VideoAnalysisProgress("正在解析原片结构并对应替换素材，请稍候…"); root.Children.Insert(2, analysisProgress);
        var reload = new Button { Content = "重新加载报价和音色", MinHeight = 36, HorizontalAlignment = HorizontalAlignment.Left }; root.Children.Insert(2, reload);
        var history = new ComboBox { Header = "未完成的复刻讲解", HorizontalAlignment = HorizontalAlignment.Stretch }; var recover = new Button { Content = "刷新已有音频 / 任务", MinHeight = 36 };
        var historyActions = new StackPanel { Spacing = 8 };
        historyActions.Children.Add(history);
        historyActions.Children.Add(recover);
        root.Children.Add(new Expander { Header = "继续已有配置", Content = historyActions, HorizontalAlignment = HorizontalAlignment.Stretch });
        // The primary style is applied only when the application resources define it as a Style.
        if (Application.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var primaryButtonStyle)
            && primaryButtonStyle is Style primaryStyle)
        {
            foreach (var primaryButton in new[] { analyze, measure, apply }) primaryButton.Style = primaryStyle;
        }
        var postSynthesisConfirmationItems = new StackPanel { Spacing = 8, RequestedTheme = ElementTheme.Dark };
        // Moves the quote text and confirmation box out of the scrolling content into the fixed
        // footer, so they stay visible next to cancel and apply.
        foreach (Microsoft.UI.Xaml.UIElement item in new Microsoft.UI.Xaml.UIElement[] { quoteText, confirm })
        {
            root.Children.Remove(item); postSynthesisConfirmationItems.Children.Add(item);
        }
        var cancel = new Button { Name = "TalkingCancel", Content = "取消", MinWidth = 120, MinHeight = 44, Padding = new Thickness(24, 10, 24, 10), HorizontalAlignment = HorizontalAlignment.Left };
        var footerActions = new Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 16 };
        footerActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        footerActions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        footerActions.Children.Add(cancel);
        footerActions.Children.Add(apply);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(apply, 1);
        postSynthesisConfirmationItems.Children.Add(footerActions);
        var scroll = new ScrollViewer { Content = root, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Disabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, HorizontalContentAlignment = HorizontalAlignment.Stretch };
        // Height is clamped to 240–640, taken from the available height minus 220; for example 900
        // gives 680 and so 640. XamlRootChanged recomputes both sizes with the same bounds.
        var content = new Microsoft.UI.Xaml.Controls.Grid
        {
            RowSpacing = 14,
            Width = width,
            Height = Math.Max(240, Math.Min(640, (XamlRoot?.Size.Height ?? ActualHeight) - 220)),
            RequestedTheme = ElementTheme.Dark
        };
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        content.Children.Add(scroll);
        content.Children.Add(postSynthesisConfirmationItems);
        Microsoft.UI.Xaml.Controls.Grid.SetRow(postSynthesisConfirmationItems, 1);
        // A shared dialog is reused. Its content, title, close text and maximum width are saved
        // below and put back in the finally block.
        var dialog = sharedDialog ?? new ContentDialog
        {
            Title = "复刻讲解",
            XamlRoot = XamlRoot,
            CloseButtonText = "关闭",
            RequestedTheme = ElementTheme.Dark
        };
        var originalDialogContent = dialog.Content;
        var originalDialogTitle = dialog.Title;
        var originalCloseButtonText = dialog.CloseButtonText;
        object? originalMaximumWidth = null;
        // Stays null when the shared dialog has no such resource, and null is then what the
        // finally block writes back.
        if (sharedDialog is not null) dialog.Resources.TryGetValue("ContentDialogMaxWidth", out originalMaximumWidth);
        // Completed by the back button, by DialogClosed and by a successful shared apply;
        // TrySetResult tolerates more than one of these firing. Asynchronous continuations keep
        // the awaiting method from resuming inside those handlers.
        var returned = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Button? back = null;
        if (sharedDialog is not null)
        {
            back = new Button { Content = "返回玩法选择", HorizontalAlignment = HorizontalAlignment.Left };
            back.Click += (_, _) => { dialog.Hide(); returned.TrySetResult(); };
            root.Children.Insert(0, back);
        }
        dialog.Content = content;
        dialog.Title = "复刻讲解";
        // Hides the built-in close button; the footer's cancel button hides the dialog instead.
        dialog.CloseButtonText = "";
        // Widens the dialog so it can hold content up to 920 wide.
        dialog.Resources["ContentDialogMaxWidth"] = 1100d;
        cancel.Click += (_, _) => dialog.Hide();
        // Captured so the finally block unsubscribes the same root it subscribed.
        var xamlRoot = XamlRoot;
        if (xamlRoot is not null) xamlRoot.Changed += XamlRootChanged;
        dialog.Closed += DialogClosed;
        // Both start as default, whose ValueKind is Undefined. Current holds the quote of the
        // measured speech and stays undefined until measure, reload or a recovery sets it;
        // initialQuote keeps the first rendered quote for comparison.
        JsonElement current = default, initialQuote = default;
        double measuredSeconds = 0; // the speech's own length as the last 试听并测时 measured it
        // Busy is set while measuring, and rendering mutes the change handlers during programmatic
        // edits. Available marks a usable synthesised track, and uncertain marks the script as
        // changed or unreadable since the last analysis.
        var busy = false;
        var rendering = false;
        var available = false;
        var uncertain = false;
        // A fresh key names a new draft file. LoadInitialState replaces it with a matching draft's
        // key, so later saves overwrite that file.
        var draftKey = Guid.NewGuid().ToString("N");
        string? analysisOption = null, confirmationKey = "";
        string loadedAudio = "";
        TalkingTranscriptAnalysis? displayedTranscriptAnalysis = null;
        // Every script edit invalidates the measured speech. The quote, confirmation key, listen
        // button and apply button are cleared and uncertain is set, so the next analysis also
        // unloads the old audio. The rendering flag lets code that fills the editor skip all of
        // this.
        editor.TextChanged += (_, _) => { if (rendering) return; uncertain = true; available = false; current = default; confirm.IsEnabled = false; confirmationKey = ""; confirm.IsChecked = false; listen.Visibility = Visibility.Collapsed; apply.IsEnabled = false; timing.Text = ""; PersistDraft(); };
        // A different voice invalidates the measured speech just as a script edit does. It also
        // refreshes the help text, which names the selected voice when the custom source is
        // chosen.
        voices.SelectionChanged += (_, _) => { if (rendering) return; uncertain = true; available = false; current = default; confirm.IsEnabled = false; confirmationKey = ""; confirm.IsChecked = false; listen.Visibility = Visibility.Collapsed; apply.IsEnabled = false; timing.Text = ""; UpdateSourceHelp(); PersistDraft(); };
        // Switching between original audio and custom voice clears the same state, since synthesis
        // sends this choice as original or custom.
        source.SelectionChanged += (_, _) => { if (rendering) return; uncertain = true; available = false; current = default; confirm.IsEnabled = false; confirmationKey = ""; confirm.IsChecked = false; listen.Visibility = Visibility.Collapsed; apply.IsEnabled = false; timing.Text = ""; UpdateSourceHelp(); PersistDraft(); };
        // Toggling confirmation saves the draft and recomputes the confirmation key from the quote
        // shown now.
        confirm.Checked += (_, _) => { PersistDraft(); UpdateMaterialReview(); };
        confirm.Unchecked += (_, _) => { PersistDraft(); UpdateMaterialReview(); };
        // The analysis offers its voices with the one chosen in the main window (my voices) selected first.
        analyze.Click += async (_, _) => { analyze.IsEnabled = false; analyze.Content = "解析中…"; analysisProgress.Start(); try { if (uncertain) { Play(speechPlayer, null); await LoadAudio(speechPlayer, "", ""); loadedAudio = ""; SetDisposableResult(listen, null); } var x = await workflow.AnalyzeAsync(ViewModel.Video.Path, Template.Id, ViewModel.Driver.Path, WorkflowMaterialPolicyJson(), ViewModel.Driver.Name, WorkflowScriptJson(), ViewModel.ApplicableExecutionModels.Where(model => !model.NativeVideoReplacement).Select(model => model.Value), ViewModel.IsVerticalVideo, ViewModel.SelectedExecutionBackend?.DataIdentity ?? "", ViewModel.ManualMaterialOptimization ? VideoReplacementPlanningMode.Manual : VideoReplacementPlanningMode.Automatic); if (!referencePreview.MediaPlayer.Source.Equals(MediaSource.CreateFromUri(FileUri(ViewModel.Video.Path)))) { referencePreview.MediaPlayer.Pause(); referencePreview.MediaPlayer.Source = MediaSource.CreateFromUri(FileUri(ViewModel.Video.Path)); } analysisOption = x.Option; if (x.Quote.ValueKind is not JsonValueKind.Null and not JsonValueKind.Undefined) RenderQuote(x.Quote); foreach (var voice in x.Voices) voices.Items.Add(new ComboBoxItem { Content = $"{voice.Name}{(voice.AlreadyCloned ? " · 当前视频已复刻" : "")}", Tag = voice }); if (voices.Items.Count == 0) voices.Items.Add(new ComboBoxItem { Content = "没有可用音色", Tag = null }); voices.SelectedItem = voices.Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.Tag?.ToString() is { Length: > 0 } id && id == ViewModel.SelectedOwnVoiceId) ?? voices.Items[0]; transcript.Text = TalkingTranscriptText(x.Transcript, unreadable: x.TranscriptUnreadable, reason: x.TranscriptFailure); displayedTranscriptAnalysis = x; uncertain = x.TranscriptUnreadable; if (!x.TranscriptUnreadable) { editor.Text = TalkingTextRules.ReplaceWeChat(x.InitialScript.Display); RenderQuote(x.Quote); } available = !x.EstimatedFallback; status.Text = x.EstimatedFallback ? "当前比例固定估价服务不可用，不能确认视频报价。" : x.FallbackReason; timing.Text = ""; listen.Visibility = Visibility.Collapsed; PersistDraft(); UpdateMaterialReview(); } catch (OperationCanceledException) { return; } finally { analyze.Content = "加载解析报价…"; analyze.IsEnabled = true; if (analyze.XamlRoot is not null) analysisProgress.Stop(); } };
        // What the last 试听并测时 measured: its text, voice, sound source and quote; any change clears the quote.
        var measuredFor = "";
        // Joins the script, voice tag, source index and the current quote's fingerprint with
        // newlines. Measure compares the result with measuredFor to decide whether its last track
        // still fits, so a change in any of the four forces a new synthesis.
        string MeasureInput() => $"{editor.Text}\n{(voices.SelectedItem as ComboBoxItem)?.Tag}\n{source.SelectedIndex}\n{ComposedSpeech.Fingerprint(current)}";
        // Reuses the last track when nothing changed: with a positive measured length, a matching
        // MeasureInput and the audio file still present, it reports that and makes no service
        // call. Otherwise it stops playback, clears the listen result, and needs a tagged voice
        // and non-blank text; those early returns still re-enable the controls in finally. The
        // returned quote is cloned into current so it outlives the result, and confirmation is
        // reset. MeasuredFor is taken after current is set, so it includes the new quote's
        // fingerprint.
        measure.Click += async (_, _) => { if (available && measuredSeconds > 0 && measuredFor == MeasureInput() && File.Exists(listen.Tag?.ToString())) { status.Text = "当前文案和音色已有合格音轨，可直接播放，不重复合成收费。"; return; } busy = true; analyze.IsEnabled = false; voices.IsEnabled = false; measure.IsEnabled = false; measure.Content = "制作中…"; analysisProgress.Start(); Play(speechPlayer, null); try { await LoadAudio(speechPlayer, "", ""); loadedAudio = ""; SetDisposableResult(listen, null); var model = voices.SelectedItem as ComboBoxItem; if (model?.Tag is null) { timing.Text = "请先加载解析报价；若没有可用音色，请先在计划管理中添加音色。"; return; } if (editor.Text.Trim().Length == 0) { timing.Text = "请输入口播文案。"; return; } available = false; timing.Text = ""; var result = await workflow.SynthesizeSpeechAsync(ViewModel.Video.Path, Template.Id, editor.Text, model.Tag.ToString()!, ViewModel.Driver.Path, WorkflowMaterialPolicyJson(), ViewModel.Driver.Name, WorkflowScriptJson(), ViewModel.ApplicableExecutionModels.Where(value => !value.NativeVideoReplacement).Select(value => value.Value), ViewModel.IsVerticalVideo, selectedAudioSource: source.SelectedIndex == 0 ? "original" : "custom", executionBackend: ViewModel.SelectedExecutionBackend?.DataIdentity ?? "", planningMode: ViewModel.ManualMaterialOptimization ? VideoReplacementPlanningMode.Manual : VideoReplacementPlanningMode.Automatic); current = result.Quote.Clone(); confirm.IsEnabled = false; confirmationKey = ""; confirm.IsChecked = false; RenderQuote(result.Quote); measuredSeconds = result.Seconds; measuredFor = MeasureInput(); available = true; await LoadAudio(speechPlayer, result.AudioPath, result.SecondaryAudioPath); loadedAudio = "\u0001" + result.AudioPath + "\u0002" + result.SecondaryAudioPath; SetDisposableResult(listen, result.AudioPath); listen.Visibility = Visibility.Visible; timing.Text = result.DurationWithinLimit ? $"" : $"测得 {result.Seconds:0.…s}，超出{ (result.ExceedsMinimumLimit ? "区间" : "上限") }"; PersistDraft(); UpdateMaterialReview(); } catch (OperationCanceledException) { return; } catch (Exception ex) { status.Text = ex.Message; } finally { busy = false; analyze.IsEnabled = true; voices.IsEnabled = true; measure.IsEnabled = true; measure.Content = "试听并测时"; if (analyze.XamlRoot is not null) analysisProgress.Stop(); } };
        // Plays the file stored in the listen button's tag, which measure and PersistAndLoad set;
        // a missing file only shows a message.
        listen.Click += async (_, _) => { if (!File.Exists(listen.Tag?.ToString())) { timing.Text = "没有可播放的合成音频。"; return; } listen.IsEnabled = false; analysisProgress.Start(); try { await LoadAudio(speechPlayer, listen.Tag.ToString()!, ""); Play(speechPlayer, listen.Tag.ToString()!); } catch (Exception ex) { timing.Text = ex.Message; } finally { listen.IsEnabled = true; if (listen.XamlRoot is not null) analysisProgress.Stop(); } };
        // Confirming runs in a fixed order: stop and unload the speech, take the speech from
        // EnsureFreshSpeech, check it is the listen button's file, then compare lengths before
        // requoting. The measured seconds must exceed the file's read duration by more than 0.05
        // s. A 12.0 s file passes with 12.1 s and fails with 12.03 s; speech loaded by
        // PersistAndLoad has 0 measured seconds, so it fails until measured again. The requote
        // must keep the confirmed quote's fingerprint, otherwise the click throws instead of
        // applying a changed price.
        apply.Click += async (_, _) => { apply.IsEnabled = false; PersistDraft(); Play(speechPlayer, null); await LoadAudio(speechPlayer, "", ""); loadedAudio = ""; apply.Content = "添加中…"; analysisProgress.Start(); try { var material = ViewModel.Driver.Path; var speech = await EnsureFreshSpeech(workflow, material, label: "确认引用前"); if (!File.Exists(listen.Tag?.ToString()) || (string)listen.Tag != speech.AudioPath) throw new InvalidOperationException("讲解视频和报价不一致，请重新点击“试听并测时”。"); using var audioMetadata = new SourceMetadataReader().Read(speech.AudioPath); var audioSeconds = audioMetadata.Duration?.TotalSeconds ?? 0; if (speech.Seconds <= audioSeconds + 0.05) throw new InvalidOperationException($"已合成口播时长 {speech.Seconds:0.#}s 未覆盖去掉原口播空隙后的可嵌入视频区间 {audioSeconds:0.#}s，不能保留最终视频；请补充或改短文案后重新测时。"); var quote = await workflow.RequoteComposedSpeechAsync(ViewModel.Video.Path, speech, material, WorkflowMaterialPolicyJson(), WorkflowScriptJson(), ViewModel.ApplicableExecutionModels.Where(model => !model.NativeVideoReplacement).Select(model => model.Value), ViewModel.IsVerticalVideo, selectedAudioSource: source.SelectedIndex == 0 ? "original" : "custom", executionBackend: ViewModel.SelectedExecutionBackend?.DataIdentity ?? ""); if (quote.Fingerprint != speech.QuoteFingerprint) throw new InvalidOperationException("新报价不允许隐式重新添加，请确认并创建单独任务后再应用。"); quote.ScriptText = speech.Script; quote.TemplateId = Template.Id; quote.SourceVideoPath = ViewModel.Video.Path; quote.SelectedVoiceId = speech.SpeakerId; quote.SelectedModelName = quote.ResolvedModelName; quote.SelectedExecutionBackend = speech.ExecutionBackend; quote.Inputs = new Dictionary<string, string?> { ["source"] = ViewModel.Video.Path, ["script"] = speech.Script, ["accuracy"] = null, ["material"] = material, ["materialName"] = TalkingMaterialInputName(workflow, material), ["materialPolicy"] = WorkflowMaterialPolicyJson(), ["workflowScript"] = WorkflowScriptJson(), ["voice"] = speech.SpeakerId, ["preparedAudio"] = speech.AudioPath, ["secondaryPreparedAudio"] = "", ["audioSource"] = speech.AudioSource, ["origin"] = "口播" };
                // Both audit entries share one network-quality snapshot. After the snapshot and
                // quote reach the view model, the draft file is deleted; a shared dialog then
                // returns to its caller, while a standalone one hides. An immutable-asset failure
                // locks analysis, measuring, voice choice, the editor and the back button. A
                // cancellation or a user-facing failure keeps the draft and shows a message, and
                // any other error is logged and rethrown. Finally recomputes apply readiness from
                // the state left behind.
                var network = LogManager.AssessNetworkQuality(); quote.AddPriceAuditEntry("talking-speech-sync", network.Label, $"{network.SampleCount} 个样本，P95 {network.P95LatencyMilliseconds:0} ms，均值 {network.AverageLatencyMilliseconds:0} ms，失败率 {network.SyncFailureRate:0.#%}；人工物料优化：{(ViewModel.ManualMaterialOptimization ? "开启并按人工计划含操作小费" : "关闭并按系统计划报价")}。", networkSnapshot: network); listen.Visibility = Visibility.Collapsed; quote.AddPriceAuditEntry("talking-synthesized-speech", "已确认", $"已升级为复刻讲解视频报价。音色 {speech.VoiceName}，文案 {speech.Script.Length} 字。", quoteInputDigest: TalkingQuoteInputDigest(workflow, speech, WorkflowMaterialPolicyJson(), source.SelectedIndex == 0 ? "original" : "custom", ViewModel.SelectedExecutionBackend?.DataIdentity ?? "", WorkflowScriptJson()), networkSnapshot: network); LogManager.LogInfo("用户确认复刻讲解视频报价", origin: GetType().Name); SelectedQuote = quote; ViewModel.Snapshot = new WorkflowTemplateSnapshot { TemplateId = Template.Id, WorkflowMode = Services.Settings.WorkflowMode, Inputs = quote.Inputs, SelectedVoiceId = quote.SelectedVoiceId, TargetLanguage = quote.TargetLanguage, AudioSource = quote.Inputs["audioSource"]!, SelectedModelName = quote.SelectedModelName, SelectedExecutionBackend = quote.SelectedExecutionBackend, OutputType = quote.OutputType, Quote = quote.Clone() }; ViewModel.Quote = SelectedQuote; ViewModel.ApplyVideoWorkflow(JsonSerializer.SerializeToElement(ViewModel.Snapshot), "native", 0, speech.AudioPath); ViewModel.RefreshSelectedWorkflowMaterialsAfterPlanChange(); await DetachMedia(); PromotePendingOptionalInputs(speech.AudioPath, material, speech.Script); SelectedQuote = ViewModel.Quote; DeleteDraft(); if (sharedDialog is not null) { returned.TrySetResult(); return; } dialog.Hide(); } catch (ImmutableWorkflowAssetException ex) { LogManager.LogException(ex, "复刻讲解投入使用前的不可变资产校验失败", GetType().Name); timing.Text = ex.Message + "请返回“选择玩法”重新点击“确认引用到视频”继续报价和复刻讲解。"; PersistDraft(); analyze.IsEnabled = false; measure.IsEnabled = false; voices.IsEnabled = false; editor.IsReadOnly = true; if (back is not null) back.IsEnabled = false; } catch (OperationCanceledException ex) { LogManager.LogException(ex, "复刻讲解初始操作被取消", GetType().Name); timing.Text = ex.UserFacingFailureReason() ?? "在线服务繁忙，正在继续核验这次在线处理结果。返回后再次点击确认即可继续，不会自动重复提交。"; PersistDraft(); } catch (Exception ex) { if (UserFacingFailure(ex) is { } failure) { LogManager.LogException(ex, "复刻讲解确认进入制作失败", GetType().Name); timing.Text = failure; PersistDraft(); return; } LogManager.LogException(ex, "复刻讲解确认进入制作失败", GetType().Name); throw; } finally { apply.Content = "确认引用到视频"; UpdateApplyReadiness(); if (analyze.XamlRoot is not null) analysisProgress.Stop(); } };
        // Forces Recover to requery and rebuild the history list while the other service buttons
        // are disabled. The draft is saved first only when a login token is present.
        recover.Click += async (_, _) => { if (!String.IsNullOrWhiteSpace(login)) PersistDraft(); recover.IsEnabled = false; analyze.IsEnabled = false; measure.IsEnabled = false; reload.IsEnabled = false; recover.Content = "查询中…"; analysisProgress.Start(); try { await Recover(force: true); } catch (Exception ex) { status.Text = ex.Message; } finally { if (analyze.XamlRoot is not null) analysisProgress.Stop(); recover.Content = "刷新已有音频 / 任务"; recover.IsEnabled = true; analyze.IsEnabled = true; measure.IsEnabled = true; reload.IsEnabled = true; } };
        // Only items that Recover added, whose tag is a payload object, are handled. The audio
        // source and backend are restored under the rendering flag, but the script is assigned
        // outside it. TextChanged therefore clears the quote, confirmation and audio and saves a
        // draft before the recovery below refills them.
        history.SelectionChanged += async (_, _) => { if (history.SelectedItem is not ListBoxItem item || item.Tag is not JsonObject row) return; SelectHistoryValues(source: row.JsonString("audio_source"), model: row.JsonString("material_policy") is {} material ? MaterialPolicyFromJson(material).Value : null); editor.Text = row.JsonString("script_text"); status.Text = row.JsonString("status") is "succeeded" ? "已找到会话中的合成音频，正在刷新报价和试听。" : $"正在从 EvoLink 查询 {row.JsonString("task_id")}";
            // Buttons that start other service calls stay disabled until this recovery ends; the
            // finally block below re-enables them.
            analyze.IsEnabled = false; measure.IsEnabled = false; reload.IsEnabled = false; recover.IsEnabled = false; analysisProgress.Start();
            // Reload refuses a backend that is neither the cloud default with the default service
            // allowed nor a listed stable public service, and leaves analysis, measuring and
            // reload disabled. Otherwise it takes the valid payload with the greatest updated_at
            // and throws when its script is blank after normalisation. It then restores the
            // script, the quote and any saved voices missing from the list. A cached file counts
            // only if it lies under the generated root, its size is within the shown bounds and it
            // can be measured. With no file but a task id, it follows that task through
            // PersistAndLoad without synthesising again.
            try { await Recover(optionRow: row); } catch (Exception ex) { status.Text = ex.Message; } finally { if (analyze.XamlRoot is not null) analysisProgress.Stop(); analyze.IsEnabled = true; measure.IsEnabled = true; reload.IsEnabled = true; recover.IsEnabled = true; } }; reload.Click += async (_, _) => { if (ViewModel.SelectedExecutionBackend is not { } selectedBackend || !((selectedBackend.Model.IsCloudDefault && ViewModel.AllowsDefaultCloudService) || (!selectedBackend.Model.IsCloudDefault && ExecutionModelOption.StablePublicServiceIndex.ContainsKey(selectedBackend.Model.Value)))) { analyze.IsEnabled = false; measure.IsEnabled = false; reload.IsEnabled = false; status.Text = "当前是私人服务，如果需要切换请在执行方式重新选择公共服务后刷新音色"; return; } reload.IsEnabled = false; analyze.IsEnabled = false; measure.IsEnabled = false; recover.IsEnabled = false; voices.IsEnabled = false; reload.Content = "加载中…"; analysisProgress.Start(); Play(speechPlayer, null); try { await LoadAudio(speechPlayer, "", ""); loadedAudio = ""; SetDisposableResult(listen, null); JsonNode? saved = null; foreach (var candidate in await workflow.RecoverSpeechAsync(ViewModel.Video.Path, Template.Id, workflow: ProductFlowKind.Speech)) if (candidate.TryGetJsonObject("payload", out var payload) && TalkingSpeechPayload.IsValid(payload) && (saved is not JsonObject oldPayload || candidate.JsonIgnoreIfNull("updated_at").CompareTo(oldPayload.JsonIgnoreIfNull("updated_at")) > 0)) saved = payload; if (saved is JsonObject savedPayload) { var text = savedPayload.JsonString("script_text"); if (NormalizedTalkingTextForComparison(text).Length == 0) throw new InvalidOperationException("已合成的口播音频缺少文本且当前报价没有原文字，不能确认旧配音一定对应当前文案。重新加载报价会清除该片段；如要使用旧文件，请先找回或重新合成对应文案。"); editor.Text = TalkingTextRules.ReplaceWeChat(text); if (savedPayload["quote"] is JsonObject q) { current = JsonSerializer.SerializeToElement(q); RenderQuote(current); } else { var typed = await workflow.AnalyzeAsync(ViewModel.Video.Path, Template.Id, workflow: ProductFlowKind.Speech); if (typed.Quote.ValueKind is not JsonValueKind.Null and not JsonValueKind.Undefined) RenderQuote(typed.Quote); } var values = savedPayload.JsonObject("voices") ?? new(); foreach (var id in values.AsObject().Select(pair => pair.Key)) { var containsUnknownLegacyVoices = false; if (voices.Items.OfType<ComboBoxItem>().All(item => item.Tag is not ReferenceAssetSelectionOption option || option.Identity != id)) voices.Items.Add(new ComboBoxItem { Content = $"已保存音色 {id[..Math.Min(8, id.Length)]}…", Tag = ReferenceAssetSelectionOption.Selection(id, "已保存复刻音色"), Foreground = new SolidColorBrush(Microsoft.UI.Colors.Black) }); else if (voices.Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.Tag is ReferenceAssetSelectionOption option && option.IsLegacyUnspecified) is { } legacy) { voices.Items.Remove(legacy); containsUnknownLegacyVoices = true; } if (containsUnknownLegacyVoices) LogManager.LogWarning("复刻讲解历史配置中的未知历史音色不会再被用户选中", origin: GetType().Name); } ((Tag as AcceptableQuote)!).ScriptText = text; measure.IsEnabled = true; var cachedAudio = savedPayload.JsonString("audio_path"); string? cachedSecondary = savedPayload.JsonString("secondary_audio_path"); SelectVoice(savedPayload.JsonString("script_stage") is "rewritten" or "final" ? savedPayload.JsonString("preferred_voice_id") : null); available = false; status.Text = "已恢复；电影感、目标音素、真人 LoRA 或融音需要的合成音频可等报价不比估价高后恢复。"; { var failedTask = WorkflowTaskInfo.Create(savedPayload["failed_task"], false); if (failedTask is not null) SetDisposableResult(listen, null, failedTask); } if (File.Exists(cachedAudio) && NormalizedTalkingTextForComparison(editor.Text) != NormalizedTalkingTextForComparison(text)) { Play(speechPlayer, null); SetDisposableResult(listen, null); current = default; available = false; confirm.IsEnabled = false; confirmationKey = ""; apply.IsEnabled = false; timing.Text = ""; listen.Visibility = Visibility.Collapsed; status.Text = "文案已改，旧配音已停用。"; } else if (File.Exists(cachedAudio)) { apply.IsEnabled = cachedAudio!.StartsWith(workflow.GeneratedRoot, StringComparison.OrdinalIgnoreCase) && new FileInfo(cachedAudio).Length is >= 44 and <= ManagedFileLimits.MaximumSpeechAudioBytes && ReferenceAudio.TryMeasure(cachedAudio, out _, out _); if (!apply.IsEnabled) Play(speechPlayer, null); } else if (!String.IsNullOrWhiteSpace(savedPayload.JsonString("task_id"))) { timing.Text = "正在跟随原始 EvoLink 任务恢复，不会用新的操作重新生成…"; var recovered = await workflow.QuerySpeechAsync(savedPayload.JsonString("task_id")); await PersistAndLoad(savedPayload["quote"], recovered["script_text"]?.GetValue<string>() ?? text, workflow, recovered["audio_path"]?.GetValue<string>() ?? ""); if (!string.IsNullOrWhiteSpace(cachedSecondary)) status.Text += "上一句的已合成后文仍会一起逐句估价；预览同时覆盖，可嵌入视频区间会在两个片段之间均匀接续。"; if (recovered["script_text"]?.GetValue<string>() is { Length: > 0 } latest && NormalizedTalkingTextForComparison(latest) != NormalizedTalkingTextForComparison(editor.Text)) { current = default; confirm.IsEnabled = false; confirmationKey = ""; apply.IsEnabled = false; listen.Visibility = Visibility.Collapsed; timing.Text = ""; status.Text = "文案已改，旧配音已停用。"; } } else { timing.Text = "EvoLink 会短期保存合成音频，但精确任务 ID 只保存在当前电脑这段配置台账里；重新登录或换设备后不能按日期猜取，继续生成会重新消费算力。"; PersistDraft(); } }
                else { current = default; measure.IsEnabled = true; status.Text = "未发现最近确认的已保存音色"; } UpdateMaterialReview(); } catch (Exception ex) { status.Text = ex.Message; } finally { if (reload.XamlRoot is not null) analysisProgress.Stop(); reload.Content = "重新加载报价和音色"; reload.IsEnabled = true; analyze.IsEnabled = true; measure.IsEnabled = true; voices.IsEnabled = true; recover.IsEnabled = true; } };
        // The dialog's own steps: they read and change its controls and state above.
        void PersistDraft()
        {
            // Skips saving while code fills controls, so a restore does not rewrite the draft
            // part-way through.
            if (rendering) return;
            Directory.CreateDirectory(TalkingReferenceDraftStore.Directory);
            // One file per draft key, overwritten on each save. It keeps the signature, script,
            // source index, voice tag, analysis option and the listen button's audio path.
            File.WriteAllText(Path.Combine(TalkingReferenceDraftStore.Directory, draftKey + ".json"), new JsonObject
            {
                ["signature"] = inputSignature, ["script"] = editor.Text, ["audioSource"] = source.SelectedIndex,
                ["voice"] = (voices.SelectedItem as ComboBoxItem)?.Tag?.ToString(), ["option"] = analysisOption, ["audio"] = listen.Tag as string,
            }.ToJsonString());
        }
        // Called only after a successful apply, so an abandoned configuration keeps its draft.
        void DeleteDraft() => File.Delete(Path.Combine(TalkingReferenceDraftStore.Directory, draftKey + ".json"));
        // The newest draft of these same inputs comes back into the editor.
        void LoadInitialState()
        {
            Tag ??= new AcceptableQuote(); // the reload step records the script it recovers on the page's acceptable quote
            UpdateSourceHelp();
            // Parses stored drafts until the first one whose signature matches. Only the key,
            // option, script and audio source are restored, not the voice or the audio, so the
            // user must analyse and measure again.
            var draft = TalkingReferenceDraftStore.Entries().Select(entry => (entry, saved: JsonNode.Parse(File.ReadAllText(entry.Path)) as JsonObject))
                .FirstOrDefault(item => item.saved?.JsonString("signature") == inputSignature);
            if (draft.saved is not { } saved) return;
            draftKey = draft.entry.Key; analysisOption = saved.JsonString("option");
            // The rendering flag keeps the change handlers from clearing state and saving the
            // draft during the restore.
            rendering = true; editor.Text = saved.JsonString("script") ?? ""; source.SelectedIndex = saved["audioSource"]?.GetValue<int>() ?? 0; rendering = false;
            UpdateSourceHelp();
            status.Text = "已恢复上次未完成的口播文案，请重新加载解析报价并试听测时。";
        }
        void RenderQuote(JsonElement quote)
        {
            // Sums only top-level numeric properties whose names end in Cent, compared
            // case-sensitively; anything that is not an object counts as 0.
            static double Cents(JsonElement value) => value.ValueKind == JsonValueKind.Object
                ? value.EnumerateObject().Where(field => field.Name.EndsWith("Cent", StringComparison.Ordinal) && field.Value.ValueKind == JsonValueKind.Number).Sum(field => field.Value.GetDouble())
                : 0;
            // The first quote rendered becomes the baseline for the rest of the dialog's life.
            if (initialQuote.ValueKind == JsonValueKind.Undefined) initialQuote = quote.Clone();
            double price = Cents(quote) / 100, first = Cents(initialQuote) / 100;
            // With fields of 1200 and 300 the price is ¥15.00. If the first quote totalled 1200
            // cents, the 3.00 difference also shows ¥12.00 as the first price; differences under
            // half a cent are hidden.
            quoteText.Text = $"视频报价 ¥{price:0.00}" + (Math.Abs(price - first) >= 0.005 ? $"（首次报价 ¥{first:0.00}）" : "");
            // Confirmation is possible only once current holds a quote object; analysis renders
            // its quote without setting current.
            confirm.IsEnabled = current.ValueKind == JsonValueKind.Object;
            UpdateApplyReadiness();
        }
        // Confirming binds to the quote shown now; a new quote needs a new confirmation.
        void UpdateMaterialReview()
        {
            // When the box is checked and a quote object exists, the key is that quote's
            // fingerprint; in every other case the key is cleared.
            confirmationKey = confirm.IsChecked == true && current.ValueKind == JsonValueKind.Object ? ComposedSpeech.Fingerprint(current) : "";
            UpdateApplyReadiness();
        }
        // Apply needs no measurement in progress, an available track, and a key equal to the
        // current quote's fingerprint, so a quote changed after confirming disables it. The listen
        // button's file must also exist on disk.
        void UpdateApplyReadiness() => apply.IsEnabled = !busy && available && confirmationKey is { Length: > 0 } key
            && key == ComposedSpeech.Fingerprint(current) && File.Exists(listen.Tag as string);
        // Index 0 is original audio; otherwise the text names the selected voice item, or a
        // placeholder when none is selected.
        void UpdateSourceHelp() => sourceHelp.Text = source.SelectedIndex == 0
            ? "使用原音频会保留原片对白对应的副人物；自定义音色改用下方的复刻音色。"
            : $"自定义音色：口播改用“{(voices.SelectedItem as ComboBoxItem)?.Content ?? "未选择的音色"}”合成。";
        void SelectVoice(string? id)
        {
            // A null id, or one that no item carries, leaves the selection unchanged.
            if (voices.Items.OfType<ComboBoxItem>().FirstOrDefault(item => id is not null && item.Tag?.ToString() == id) is not { } item) return;
            rendering = true; voices.SelectedItem = item; rendering = false;
        }
        void SelectHistoryValues(string? source, string? model)
        {
            rendering = true;
            // The parameter named source hides the dialog's source box, so the box is found by its
            // Name instead.
            left.Children.OfType<ComboBox>().First(box => box.Name == "TalkingReplicaAudioSource").SelectedIndex = source == "custom" ? 1 : 0;
            // The backend changes only when an applicable model's value equals the recovered one.
            if (ViewModel.ApplicableExecutionModels.FirstOrDefault(option => option.Value == model) is { } backend) ViewModel.SelectedExecutionBackend = backend;
            rendering = false;
            UpdateSourceHelp();
        }
        // Without a row: lists the speech made earlier for this video (again when forced). With one: picks that speech up.
        async Task Recover(bool force = false, JsonObject? optionRow = null)
        {
            if (optionRow is not null)
            {
                // A row with a task id is refreshed from the service; otherwise the row's own
                // fields supply the script and audio path. The quote always comes from the row.
                var task = optionRow.JsonString("task_id") is { Length: > 0 } taskId ? await workflow.QuerySpeechAsync(taskId) : optionRow;
                await PersistAndLoad(optionRow["quote"], task.JsonString("script_text") ?? "", workflow, task.JsonString("audio_path") ?? "");
                return;
            }
            // An already filled list is kept unless forced, so the open-time load does not query
            // twice.
            if (history.Items.Count > 0 && !force) return;
            history.Items.Clear();
            // Only rows with a valid payload are listed. The payload object becomes the item's
            // tag, which the history selection handler reads.
            foreach (var row in await workflow.RecoverSpeechAsync(ViewModel.Video.Path, Template.Id))
                if (row.TryGetJsonObject("payload", out var payload) && TalkingSpeechPayload.IsValid(payload))
                    history.Items.Add(new ListBoxItem { Content = $"{row.JsonString("updated_at")} {payload.JsonString("script_text")}", Tag = payload });
            // An empty, unforced load leaves the status text alone.
            if (history.Items.Count > 0 || force) status.Text = history.Items.Count == 0 ? "没有未完成的复刻讲解。" : $"找到 {history.Items.Count} 条未完成的复刻讲解，可在“继续已有配置”中选择。";
        }
        async Task PersistAndLoad(JsonNode? quote, string text, CloudVideoWorkflowClient client, string audio)
        {
            // Assigned under the rendering flag so the recovered script does not clear the quote
            // that arrives with it.
            rendering = true; editor.Text = TalkingTextRules.ReplaceWeChat(text); rendering = false;
            if (quote is not null) { current = JsonSerializer.SerializeToElement(quote); RenderQuote(current); }
            measuredSeconds = 0; // recovered speech was not measured here: 试听并测时 again before it is applied
            // Audio counts only when the file exists under the client's generated root, with the
            // prefix compared without regard to case.
            available = File.Exists(audio) && audio.StartsWith(client.GeneratedRoot, StringComparison.OrdinalIgnoreCase);
            if (available)
            {
                await LoadAudio(speechPlayer, audio, ""); loadedAudio = "\u0001" + audio + "\u0002";
                SetDisposableResult(listen, audio); listen.Visibility = Visibility.Visible;
            }
            else timing.Text = "这次合成的口播音频不在本机，请重新“试听并测时”。";
            PersistDraft(); UpdateApplyReadiness();
        }
        // The speech confirmed now must be the one last measured, from files still where they were made.
        Task<ComposedSpeech> EnsureFreshSpeech(CloudVideoWorkflowClient client, string? material, string label)
        {
            // There is nothing to confirm without a quote object and an existing file recorded on
            // the listen button.
            if (current.ValueKind != JsonValueKind.Object || listen.Tag is not string audio || !File.Exists(audio))
                throw new InvalidOperationException(label + "没有与当前文案和音色对应的合成口播，请重新点击“试听并测时”。");
            // Audio moved out of the generated root, or a named material that no longer exists,
            // raises the asset exception; apply handles it by locking the editing controls.
            if (!audio.StartsWith(client.GeneratedRoot, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(material) && !File.Exists(material)))
                throw new ImmutableWorkflowAssetException(label + "，合成口播或人物素材已被移动或删除。");
            // The selected voice must be a ComboBoxItem. Its tag gives the id and its string
            // content gives the name.
            var voice = (ComboBoxItem)voices.SelectedItem;
            // Built synchronously from the trimmed editor text, measuredSeconds and the current
            // quote's fingerprint, which apply later compares with the requote.
            return Task.FromResult(new ComposedSpeech(editor.Text.Trim(), voice.Tag?.ToString() ?? "", voice.Content as string ?? "", audio, measuredSeconds,
                source.SelectedIndex == 0 ? "original" : "custom", ViewModel.SelectedExecutionBackend?.DataIdentity ?? "", ComposedSpeech.Fingerprint(current)));
        }
        // Loads the history list without being awaited; failures go to the status text instead of
        // escaping the async void method.
        async void LoadHistory() { try { await Recover(); } catch (Exception ex) { status.Text = ex.Message; } }
        // Unsubscribes itself, so the history loads once per opening.
        void DialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args) { sender.Opened -= DialogOpened; LoadHistory(); }
        // For the shared dialog, shows it only when it is not already loaded, then loads the
        // history.
        void ShowPlanDialog() { if (!dialog.IsLoaded) _ = dialog.ShowAsync(); LoadHistory(); }
        // Pauses the speech and completes the returned task, so a shared caller stops waiting.
        void DialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args) { speechPlayer.Pause(); returned.TrySetResult(); }
        void XamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
        {
            // Applies the same bounds as the initial layout when the window resizes; the compact
            // choice made at the start is not recomputed.
            content.Width = Math.Max(280, Math.Min(920, sender.Size.Width - 148));
            content.Height = Math.Max(240, Math.Min(640, sender.Size.Height - 220));
        }
        // Restores a matching draft before the dialog is shown.
        LoadInitialState();
        try
        {
            // A standalone dialog is awaited directly; a shared one may already be open, so the
            // method waits on the returned task instead.
            if (sharedDialog is null)
            {
                dialog.Opened += DialogOpened;
                await dialog.ShowAsync();
            }
            else
            {
                ShowPlanDialog();
                await returned.Task;
            }
        }
        finally
        {
            // Runs on every exit path: it stops progress, unsubscribes handlers and detaches both
            // players before the using declarations dispose them.
            analysisProgress.Stop();
            lifetime.Cancel();
            if (xamlRoot is not null) xamlRoot.Changed -= XamlRootChanged;
            dialog.Closed -= DialogClosed;
            referencePlayer.Pause(); referencePlayer.Source = null;
            referencePreview.SetMediaPlayer(null);
            speechPlayer.Pause(); speechPlayer.Source = null;
            // Puts the shared dialog back to its caller's content, title, close text and maximum
            // width.
            if (sharedDialog is not null)
            {
                dialog.Content = originalDialogContent;
                dialog.Title = originalDialogTitle;
                dialog.CloseButtonText = originalCloseButtonText;
                dialog.Resources["ContentDialogMaxWidth"] = originalMaximumWidth;
            }
        }
    }
}
