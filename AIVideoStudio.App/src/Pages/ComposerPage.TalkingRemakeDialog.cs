/*
 * Builds and runs the talking-remake dialog as one async method: it lays out the controls, keeps
 * the dialog's state in local variables, and wires handlers and local functions that all read and
 * change that shared state. On opening, LoadChoicesAsync fetches the cloud's stored configuration
 * for these materials, or asks before paying for a new analysis, and loads one voice; the user
 * then picks a plan, edits its script, measures the speech (paid), confirms the quote and applies.
 * Apply hands the selection to the view model's talking command. The apply button stays enabled
 * only while speech measured for the current plan, script and voice is loaded, a quote object is
 * available, the confirm box is checked and nothing is busy. Drafts go to a local folder through a
 * debounced save, and a shared dialog's content, title, close text and max width are put back in
 * the final finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Without a shared dialog it makes its own ContentDialog and awaits ShowAsync; with one, it
    /// swaps in its own content and awaits the returned source. That source completes on cancel, on
    /// any Closed event (which is how the back button ends it) and when apply's final show returns.
    /// </summary>
    async Task OriginalWorkflowAsync(ContentDialog? sharedDialog)
    {
        // Runs before any control is built or any handler is attached, so an exception here leaves
        // nothing that the final finally has to restore.
        ViewModel.EnsureSingleVideoConfigurationAllowed();
        // The narrow probe needs both the probe flag and the environment variable equal to exactly
        // "1" (ordinal compare). The 150 ms wait gives the 720x900 resize time to land before the
        // width below is read; a resulting width of 720 - 148 = 572 is under 760 and yields the
        // compact layout.
        if (OriginalWorkflowProbeEnabled &&
            string.Equals(Environment.GetEnvironmentVariable("AIVIDEO_TALKING_EDITOR_PROBE_NARROW"), "1",
                StringComparison.Ordinal))
        {
            App.Window.AppWindow.Resize(new Windows.Graphics.SizeInt32(720, 900));
            await Task.Delay(150);
        }

        // The subaccount token is used when it is non-blank, otherwise the account token; a null
        // result becomes "" for the client and for the host.
        var login = string.IsNullOrWhiteSpace(Services.Settings.CloudSubaccountToken)
            ? Services.Settings.CloudAccountToken
            : Services.Settings.CloudSubaccountToken;
        // When the environment variable is set it overrides the base URL from settings.
        var endpoint = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ??
            Services.Settings.CloudBaseUrl;
        // Cancelled by the cancel button, after apply's final show returns, on a transient error
        // when no shared dialog can resume the sessions, and in the final finally. It stops the
        // analysis retry waits and both speech measurements, and `using` disposes it when the
        // method returns.
        using var lifetime = new CancellationTokenSource();
        var client = new CloudVideoWorkflowClient(Services.HttpClient, endpoint, login ?? "");
        // Records the main window's materials when the dialog opens. activeConfigurationMatches
        // compares MaterialsKey() with it later, so a change of video, people or products while
        // the dialog is open blocks both measuring and applying.
        var inputSignature = MaterialsKey();

        // The window width minus 148, held between 280 and 920: a 1280-wide window gives 920, a
        // 900-wide one gives 752, which is under 760 and therefore compact. Compact mode uses one
        // column and a plan picker in place of the radio list.
        var width = Math.Max(280, Math.Min(920, (XamlRoot?.Size.Width ?? ActualWidth) - 148));
        var compact = width < 760;
        var content = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Stretch, RequestedTheme = ElementTheme.Dark };
        content.Children.Add(Hint("上传视频、商品图和人物照片，分析后选择一套复刻方案。", 14));
        // Plays the reference video inside the materials preview; the final finally pauses it,
        // clears its source and detaches it from the element before `using` disposes it.
        using var dialogPlayer = new MediaPlayer { AutoPlay = false };
        var dialogVideo = new MediaPlayerElement
        {
            AreTransportControlsEnabled = true,
            AutoPlay = false,
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
        };
        dialogVideo.SetMediaPlayer(dialogPlayer);
        // A source is set only when the video file exists, so a missing path leaves the preview
        // empty rather than failing.
        if (File.Exists(ViewModel.Video.Path))
            dialogPlayer.Source = MediaSource.CreateFromUri(new Uri(ViewModel.Video.Path));
        // In wide mode the expander sits at the end of the left column; in compact mode it is
        // appended after the workspace.
        var materials = new Expander
        {
            Header = "人物、商品与参考视频",
            Content = WorkflowMaterialsPreview(dialogVideo, true, false),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        var analyze = new Button
        {
            Content = "加载分析报价…",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            MinHeight = 40
        };
        var choices = new StackPanel { Spacing = 8 };
        // Only one of the picker and the radio list is visible. Checking a radio selects the
        // matching picker item, so both routes end in the picker's SelectionChanged and therefore
        // in previewChoice.
        var choicePicker = new ComboBox { Header = "选择方案", HorizontalAlignment = HorizontalAlignment.Stretch, Visibility = compact ? Visibility.Visible : Visibility.Collapsed };
        var theme = new TextBox
        {
            Header = "创作主题（可选）",
            PlaceholderText = "例如：秋日通勤、新品开箱。留空时自动推荐。",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 72,
            MaxLength = 2000,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Wide mode uses a 260-pixel left column and a star column holding the editor side in one
        // row. Compact mode uses one star column and places the right panel in a second row below
        // the left one.
        var workspace = new Grid { ColumnSpacing = 24, RowSpacing = 16 };
        workspace.ColumnDefinitions.Add(new ColumnDefinition { Width = compact ? new GridLength(1, GridUnitType.Star) : new GridLength(260) });
        if (!compact) workspace.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        workspace.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        if (compact) workspace.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var left = new StackPanel { Spacing = 10 };
        var right = new StackPanel { Spacing = 12 };
        workspace.Children.Add(left);
        workspace.Children.Add(right);
        Grid.SetColumn(right, compact ? 0 : 1);
        Grid.SetRow(right, compact ? 1 : 0);
        content.Children.Add(workspace);
        left.Children.Add(Hint("先输入创作想法，再加载方案；四类素材在左侧表格中展开。", 16));
        left.Children.Add(theme);
        left.Children.Add(analyze);
        left.Children.Add(choices);
        left.Children.Add(choicePicker);

        var choiceRadios = new List<RadioButton>();
        var editButtons = new List<Button>();
        // Shown only in compact mode, where the radio list is collapsed and this button stands in
        // for the per-plan edit buttons.
        var editSelected = new Button
        {
            Content = "编辑所选方案",
            MinHeight = 36,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Visibility = compact ? Visibility.Visible : Visibility.Collapsed
        };
        left.Children.Add(editSelected);
        choices.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        var empty = Hint("上传人物和商品图后点击“加载方案”。", 14);
        left.Children.Add(empty);
        var details = Hint("", 14);
        left.Children.Add(new Expander
        {
            Header = "方案脚本与拍法",
            Content = details,
            HorizontalAlignment = HorizontalAlignment.Stretch
        });
        if (compact) content.Children.Add(materials);
        else left.Children.Add(materials);
        right.Children.Add(Hint("选择方案并完成公式、触发句和收口句等结构化编辑后才会显示确认报价及正式合成入口。", 16));
        right.Children.Add(Hint("这里的文案用于单视频复刻，不会参与批量文案分配。短句会自动顺延，也可以手动修改。", 12));
        var editor = new TextBox
        {
            Header = "口播文案",
            PlaceholderText = "先分析并选择一套方案，再修改价格、活动或商品介绍。",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 120,
            MaxHeight = 220,
            MaxLength = 10000,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        right.Children.Add(editor);
        var voices = new ComboBox { Header = "口播音色", PlaceholderText = "加载音色…", HorizontalAlignment = HorizontalAlignment.Stretch };
        right.Children.Add(voices);
        var measure = new Button { Content = "试听并测时", MinHeight = 40, HorizontalAlignment = HorizontalAlignment.Stretch };
        right.Children.Add(measure);
        var timing = Hint("", 14);
        right.Children.Add(timing);
        // Plays the measured speech. Its source is set by DownloadSpeechPreviewSilently after a
        // measurement or a history load, and again by the listen button.
        using var speechPlayer = new MediaPlayer { AutoPlay = false };
        var listen = new Button { Content = "播放已合成口播", Visibility = Visibility.Collapsed, MinHeight = 36 };
        right.Children.Add(listen);
        var quoteText = Hint("", 16);
        content.Children.Add(quoteText);
        // Starts hidden in effect: UpdateApplyButton makes it visible and enabled only once speech
        // for the current script has been measured.
        var confirm = new CheckBox { Content = "确认最终视频报价", IsEnabled = false };
        content.Children.Add(confirm);
        var apply = new Button
        {
            Name = "TalkingApply",
            Content = "确认引用到视频",
            IsEnabled = false,
            MinWidth = 160,
            MinHeight = 44,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        var status = Hint("", 14);
        // Insert order matters. Status goes to index 1 and the progress bar to 2; reload is then
        // inserted at 2, which pushes the progress bar to 3. A back button inserted at 0 later
        // shifts all of them down by one.
        content.Children.Insert(1, status);
        var analysisProgress = new VideoAnalysisProgress("正在分析视频并生成方案，请稍候…");
        content.Children.Insert(2, analysisProgress);

        var reload = new Button
        {
            Content = "重新加载报价和音色",
            MinHeight = 36,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        content.Children.Insert(2, reload);

        var history = new ComboBox { Header = "未完成的口播配置", HorizontalAlignment = HorizontalAlignment.Stretch };
        var recover = new Button { Content = "刷新已有音频 / 任务", MinHeight = 36 };
        var recoveryPanel = new StackPanel { Spacing = 8 };
        recoveryPanel.Children.Add(history);
        recoveryPanel.Children.Add(recover);
        content.Children.Add(new Expander
        {
            Header = "继续已有配置",
            Content = recoveryPanel,
            HorizontalAlignment = HorizontalAlignment.Stretch
        });

        // The shared primary style is applied only if the app resource exists and is a Style;
        // otherwise the three buttons keep their default look.
        if (App.Current.Resources.TryGetValue("PrimaryActionButtonStyle", out var primaryStyle) &&
            primaryStyle is Style blackPrimary)
        {
            foreach (var primary in new[] { analyze, measure, apply })
                primary.Style = blackPrimary;
        }

        // The quote and confirm box were first added to the scrolling content and are moved here,
        // into a panel below the scroll viewer, so they stay on screen however far the content
        // scrolls.
        var confirmationPanel = new StackPanel { Spacing = 8, RequestedTheme = ElementTheme.Dark };
        foreach (var item in new UIElement[] { quoteText, confirm })
        {
            content.Children.Remove(item);
            confirmationPanel.Children.Add(item);
        }
        var cancel = new Button
        {
            Name = "TalkingCancel",
            Content = "取消",
            MinWidth = 120,
            MinHeight = 44,
            Padding = new Thickness(24, 10, 24, 10),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // Cancel sits in the star column, aligned left; apply sits in the auto column on the
        // right.
        var actions = new Grid { ColumnSpacing = 16 };
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        actions.Children.Add(cancel);
        actions.Children.Add(apply);
        Grid.SetColumn(apply, 1);
        confirmationPanel.Children.Add(actions);

        var scroll = new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollMode = ScrollMode.Disabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, HorizontalContentAlignment = HorizontalAlignment.Stretch };
        // The height is the window height minus 220, held between 240 and 640: 1000 gives 640 and
        // 400 gives 240. Row 0 (star) holds the scrolling content and row 1 (auto) holds the
        // confirmation panel.
        var panel = new Grid { RowSpacing = 14, Width = width, Height = Math.Max(240, Math.Min(640, (XamlRoot?.Size.Height ?? ActualHeight) - 220)), RequestedTheme = ElementTheme.Dark };
        panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        panel.Children.Add(scroll);
        panel.Children.Add(confirmationPanel);
        Grid.SetRow(confirmationPanel, 1);
        var dialog = sharedDialog ?? new ContentDialog
        {
            Title = "复刻讲解",
            XamlRoot = XamlRoot,
            CloseButtonText = "关闭",
            RequestedTheme = ElementTheme.Dark
        };
        // These values are captured before anything is replaced so that the final finally can
        // return a shared dialog to its previous presentation. The max width is read only for a
        // shared dialog, because a dialog made here is simply dropped.
        var savedDialogContent = dialog.Content;
        var savedDialogTitle = dialog.Title;
        var savedCloseText = dialog.CloseButtonText;
        object? savedDialogMaxWidth = null;
        if (sharedDialog is not null)
            dialog.Resources.TryGetValue("ContentDialogMaxWidth", out savedDialogMaxWidth);
        // Awaited only in the shared-dialog path. RunContinuationsAsynchronously keeps the
        // awaiting code from running inline inside whichever handler completes it.
        var returned = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Button? back = null;
        if (sharedDialog is not null)
        {
            back = new Button
            {
                Content = "返回玩法选择",
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // Clears the cancel command that apply may have attached, then hides the dialog; the
            // Closed handler then completes the returned source.
            back.Click += (_, _) =>
            {
                cancel.Command = null;
                cancel.CommandParameter = null;
                dialog.Hide();
            };
            content.Children.Insert(0, back);
        }
        dialog.Content = panel;
        dialog.Title = "复刻讲解";
        // An empty close text removes the built-in close button, leaving the cancel and back
        // buttons as the ways out.
        dialog.CloseButtonText = "";
        // Raises the dialog's width cap above the panel's own 920-pixel maximum so the panel is
        // not clipped.
        dialog.Resources["ContentDialogMaxWidth"] = 1100.0;
        cancel.Click += cancelWorkflow;
        var dialogRoot = XamlRoot;
        // On window size changes only the panel's width and height are recomputed, with the same
        // clamps; the compact or wide layout chosen at opening stays as it is.
        if (dialogRoot is not null)
            dialogRoot.Changed += applyAppEvents;
        dialog.Closed += closedDialogOnly;

        // The working configuration. ApplyAnalysisOptions renders it, previewChoice rewrites its
        // selected plan, and measuring and applying build their selection from it. It stays
        // Undefined until a load succeeds, which activeConfigurationMatches treats as having no
        // configuration.
        JsonElement current = default;
        // Set by the first analysis only while it is still Undefined, and replaced when a reload
        // brings changed options or when a history row is opened. available mirrors whether it is
        // a JSON object.
        JsonElement initialQuote = default;
        // busy covers measuring, applying and on-demand audio generation; it suppresses draft
        // saves and the status resets in the change handlers. rendering is set only while audio is
        // generated. Both gate the confirm box and the apply button.
        var busy = false;
        var rendering = false;
        var available = false;
        var uncertain = false;
        var recommendationEditing = false;
        var recommendationEdits = new Dictionary<string, VideoWorkflowRecommendationEdit>(StringComparer.Ordinal);
        // Names the local draft file. It is replaced by the recovered draft's key, so saves
        // overwrite that file, and a new GUID is taken when a history row is opened.
        var draftKey = Guid.NewGuid().ToString("N");
        // Null makes LoadChoicesAsync read the cloud's stored configuration for these materials; a
        // value makes it ask for options only if they changed.
        string? analysisOption = null;
        var confirmationKey = "";
        // The speechFingerprint at the last successful measurement, or "" when there is none. The
        // fingerprint always contains two newlines, so "" never equals it.
        var loadedAudio = "";
        // A single slot, so that overlapping listen clicks produce at most one measurement at a
        // time.
        var audioLock = new SemaphoreSlim(1, 1);
        // The dialog's own state beside its controls: where it asks before spending, the speech of the last
        // measurement, the saved draft it picks up again and who resumes the cloud's video tasks.
        var Host = new TalkingRemakeHost(client.BaseUrl, login ?? "", panel);
        // speechAssetToken names the audio file that AssetUri serves; speechResultToken names the
        // measured result. EnsureLoadedAsync reuses the loaded audio only when both are non-empty.
        string? speechAssetToken = "";
        var speechResultToken = "";
        var loadingHistory = false;
        var editingChoices = false;
        // One-shot 800 ms timer for QueueDraftSave, disposed and replaced on each new request.
        Timer? saveDebounce = null;
        var timerRequestKey = "";
        // When non-empty it takes the place of requestKey() as the request key saved into the
        // draft; it starts empty.
        var waitingMeasureKey = "";
        // The newest local draft with generated JSON made from the same materials;
        // LoadHistoryAsync tries to preselect the cloud row that matches it.
        var recoveryDraft = ReadTalkingRemakeDraft(inputSignature);
        if (recoveryDraft is not null) draftKey = recoveryDraft.Key;
        // With a shared dialog and an app view model, a transient failure calls
        // ResumeVideoSessions instead of cancelling this dialog's lifetime.
        var app = App.ViewModel;
        var presentation = sharedDialog;
        JsonElement progress = default; // the scripts a talking command reported; none ran in this dialog yet
        // Any script edit drops the measured speech and hides the listen button. When nothing is
        // running it also withdraws the confirmation; while busy, the running operation's finally
        // recomputes that state through UpdateApplyButton.
        editor.TextChanged += (_, _) =>
        {
            // Pauses only when the player's session is in a state other than None.
            if (speechPlayer.PlaybackSession.PlaybackState != MediaPlaybackState.None)
                speechPlayer.Pause();
            loadedAudio = "";
            listen.Visibility = Visibility.Collapsed;
            measure.Content = "试听并测时";
            timing.Text = "";
            if (!busy)
            {
                status.Text = "文案已变更，请重新加载报价并试听测时。";
                apply.IsEnabled = false;
                apply.Content = "确认引用到视频";
                confirmationKey = "";
                confirm.IsChecked = false;
                confirm.IsEnabled = false;
                confirm.Visibility = Visibility.Collapsed;
            }
            QueueDraftSave();
        };
        // A newly picked voice is written into the cloud workflow's narration with the current
        // narration text. WriteNarration is async void and returns at once when current has no
        // workflowId. A selection that becomes null, as on reload, skips the write but still drops
        // the measured speech.
        voices.SelectionChanged += (_, _) =>
        {
            if (voices.SelectedItem is ComboBoxItem { Tag: JsonElement voice })
                WriteVoice(current, voice);
            loadedAudio = "";
            listen.Visibility = Visibility.Collapsed;
            measure.Content = "试听并测时";
            timing.Text = "";
            if (!busy)
            {
                status.Text = "音色已变更，请重新加载报价并试听测时。";
                apply.IsEnabled = false;
                apply.Content = "确认引用到视频";
                confirmationKey = "";
                confirm.IsChecked = false;
                confirm.IsEnabled = false;
                confirm.Visibility = Visibility.Collapsed;
            }
            QueueDraftSave();
        };
        // The theme feeds the analysis request and requestKey() through WorkflowThemeInput.
        // Changing it clears the stored option and the picker selection, because the plans were
        // made for the old theme.
        theme.TextChanged += (_, _) =>
        {
            ViewModel.WorkflowThemeInput = theme.Text;
            analysisOption = null;
            choicePicker.SelectedIndex = -1;
            QueueDraftSave();
        };
        // editingChoices is true while previewChoice syncs the radios and picker, so the nested
        // selection changes that sync causes do not save drafts of their own. A cleared selection
        // saves only outside that sync.
        choicePicker.SelectionChanged += (_, _) =>
        {
            if (choicePicker.SelectedItem is ComboBoxItem { Tag: string id })
            {
                previewChoice(id);
                if (!editingChoices) saveDraft("改变方案预览");
            }
            else if (!editingChoices)
            {
                saveDraft("筛选候选方案");
            }
        };
        // Finds the plan's radio by the automation id that ApplyAnalysisOptions set to the plan
        // id. With nothing picked it opens the picker and tells the user to choose there first.
        editSelected.Click += (_, _) =>
        {
            if (choicePicker.SelectedItem is ComboBoxItem { Tag: string id })
                choiceRadios.FirstOrDefault(radio => radio.GetValue(Microsoft.UI.Xaml.Automation.AutomationProperties.AutomationIdProperty)?.ToString() == id)?.Focus(FocusState.Programmatic);
            else if (choicePicker.Items.Count > 0)
            {
                choicePicker.IsDropDownOpen = true;
                editSelected.Content = "请先在这里选择方案";
            }
            else
                status.Text = "暂无可编辑的方案。";
        };
        // Checking still enables apply only when a quote is available and nothing is running;
        // unchecking always disables it.
        confirm.Checked += (_, _) => apply.IsEnabled = available && !rendering && !busy;
        confirm.Unchecked += (_, _) => apply.IsEnabled = false;

        // Needs at least one product image or person photo, and the user's confirmation in the
        // flyout, before the paid analysis starts.
        analyze.Click += async (_, _) =>
        {
            if (ViewModel.Images.Count == 0 && ViewModel.Persons.Count == 0)
            {
                analysisProgress.Stop();
                empty.Text = "请至少上传商品图或人物照片，再加载方案。";
                return;
            }
            var cost = WorkflowEstimates.Cents(WorkflowEstimates.Analysis);
            if (!await Host.ConfirmCreditSpendAsync(
                    "加载复刻方案",
                    $"将使用本次视频的参考素材，实时加载候选方案。\n\n方案服务说明还会额外产生 {WorkflowEstimates.FormatCost(WorkflowEstimates.CopywritingCandidates)}。\n\n预计消耗视频分析额度 {WorkflowEstimates.FormatCost(cost)}，操作仅会产生这一次费用。\n\n生成后请逐条核对方案、触发句、收口句和公式。"))
            {
                analysisProgress.Stop();
                return;
            }
            analyze.IsEnabled = false;
            analyze.Content = "加载中…";
            analysisProgress.Start();
            choices.Children.Clear();
            choiceRadios.Clear();
            editButtons.Clear();
            empty.Text = "";
            try
            {
                var service = new ApiClient(Host.BaseUrl, Host.Session).Talking;
                VideoWorkflowGenerationResult generated;
                // At most four calls in all: the first try plus three retries after waits of 2, 5
                // and 10 seconds, and only for transient errors. Cancelling the lifetime during a
                // wait is rethrown as TimeoutException, which the outer catch also counts as
                // transient.
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        generated = await service.TakeReferenceVideoOptionsAsync(
                            ToImages(ViewModel.Persons), ToImages(ViewModel.Images),
                            ViewModel.WorkflowThemeInput);
                        break;
                    }
                    catch (Exception ex) when (attempt < AnalysisRetryDelays.Length &&
                                             IsTransientApplicationUpdate(ex))
                    {
                        status.Text = $"正在确认远程分析状态，第 {attempt + 1} 次补查…";
                        try
                        {
                            await Task.Delay(AnalysisRetryDelays[attempt], lifetime.Token);
                        }
                        catch (TaskCanceledException)
                        {
                            throw new TimeoutException(ex.Message, ex);
                        }
                    }
                }
                var refreshedGeneration = generated.Options;
                // Cloned so that current stays valid independently of the result's own document.
                current = refreshedGeneration.Clone();
                // Only the first analysis sets the kept quote; later analyses display their own
                // quote but leave initialQuote and its fingerprint unchanged.
                if (initialQuote.ValueKind == JsonValueKind.Undefined)
                    initialQuote = generated.Quote.Clone();
                available = initialQuote.ValueKind == JsonValueKind.Object;
                // analysisOption is passed as the preselected id; when it is null the workflow's
                // own selectedRecommendationId is preselected instead.
                ApplyAnalysisOptions(current, generated.Quote, client.BaseUrl,
                    editor, editButtons, choiceRadios, choicePicker, choices, details,
                    confirm, status, quoteText, () => apply.IsEnabled = available && !rendering && !busy,
                    requestKey(), analysisOption, recommendationEdits, false);
                analysisProgress.Stop();
                editSelected.Content = "编辑所选方案";
                editSelected.IsEnabled = choiceRadios.Count > 0;
                confirm.IsChecked = false;
                confirm.IsEnabled = false;
                confirm.Visibility = Visibility.Collapsed;
                apply.IsEnabled = false;
                apply.Content = "确认引用到视频";
                saveDraft("重新加载报价");
                empty.Text = choiceRadios.Count == 0 ? "暂未解析到可选择的方案。" : "";
            }
            catch (Exception ex)
            {
                // A transient failure may mean the cloud already ran the analysis. In that case
                // the sessions are resumed when a shared dialog and app exist; otherwise the
                // lifetime is cancelled, which also cancels any later measurement in this dialog.
                // Either way nothing is retried automatically.
                var orphan = IsTransientApplicationUpdate(ex);
                if (orphan)
                {
                    if (sharedDialog is not null && app is not null) app.ResumeVideoSessions();
                    else lifetime.Cancel();
                }
                analysisProgress.Stop();
                empty.Text = orphan
                    ? "远程更新较慢，当前不能确认未修改任何状态，请点击“重试”重新加载方案；不会自动重试扣费。"
                    : "定价服务暂时不可用，请稍后重试。";
                status.Text = orphan ? "远程分析响应较慢，正在等待核验…" : "无法加载方案。";
            }
            finally
            {
                analyze.IsEnabled = true;
                analyze.Content = "加载分析报价…";
            }
        };
        // The selection is built from current, the editor text, the chosen voice id and the
        // version-2 schema, and only its version is kept; the schema document is disposed as soon
        // as construction ends.
        measure.Click += async (_, _) =>
        {
            VideoWorkflowSelection request;
            using (JsonDocument schemaDocument = JsonDocument.Parse(WorkflowSchema.Json))
            {
                request = new VideoWorkflowSelection(current, editor.Text, readVoice(),
                    schemaDocument.RootElement);
            }
            var configurationVersion = request.Version;
            // Requires a chosen voice, a plan whose scenario is non-empty, and materials unchanged
            // since opening. A failure here sets available to false, and it stays false until a
            // load sets it again from the quote.
            if (voices.SelectedItem is not ComboBoxItem || currentRecommendation().Scenario.Length == 0 ||
                !activeConfigurationMatches(configurationVersion))
            {
                available = false;
                UpdateApplyButton();
                status.Text = "请先完成复刻方案选择和完整语音设置，再试听测时。";
                voices.Focus(FocusState.Programmatic);
                return;
            }

            var cost = WorkflowEstimates.Cents(WorkflowEstimates.AudioMeasurement);
            if (!await Host.ConfirmCreditSpendAsync(
                    "生成配音并测算时长",
                    $"将用当前方案、音色和文案生成配音音频，用于测算时长并预览。\n\n预计消耗配音额度 {WorkflowEstimates.FormatCost(cost)}；当前文案进行中生成的视频会自动取消，请重新选择复刻方案。\n\n生成后请逐条核对方案、触发句、收口句和公式。"))
            {
                return;
            }

            // Locks every control that could change the fingerprint while audio is generated; the
            // finally unlocks them whatever happens.
            busy = true;
            rendering = true;
            loadedAudio = "";
            listen.Visibility = Visibility.Collapsed;
            speechPlayer.Pause();
            speechPlayer.Source = null;
            apply.IsEnabled = false;
            reload.IsEnabled = false;
            voices.IsEnabled = false;
            editor.IsEnabled = false;
            editButtons.ForEach(button => button.IsEnabled = false);
            choiceRadios.ForEach(radio => radio.IsEnabled = false);
            choicePicker.IsEnabled = false;
            editSelected.IsEnabled = false;
            measure.IsEnabled = false;
            confirm.IsEnabled = false;
            confirm.IsChecked = false;
            confirm.Visibility = Visibility.Collapsed;
            apply.Visibility = Visibility.Visible;
            apply.Content = "正在生成音频…";
            try
            {
                // The response must contain estimated_seconds and char_count. If either is
                // missing, GetProperty throws, which takes the non-transient failure branch.
                var result = await client.MeasurePreviewAsync(ViewModel.Video.Path,
                    ToImages(ViewModel.Persons), ToImages(ViewModel.Images),
                    configurationVersion, cancellationToken: lifetime.Token);
                var seconds = result.RootElement.GetProperty("estimated_seconds").GetDouble();
                // Sends the trimmed script and voice to the cloud narration, then records the
                // fingerprint at this moment as the measured one.
                WriteAnalysis(current, editor.Text, readVoice());
                loadedAudio = speechFingerprint();
                quoteText.Text = "";
                timing.Text = $"预计口播时长约 {seconds:0.#} 秒，字符数 {result.RootElement.GetProperty("char_count").GetInt32()}。";
                var resultState = VideoWorkflowRecommendationState.Read(result.RootElement);
                speechResultToken = resultState.SpeechResultToken;
                speechAssetToken = resultState.SpeechToken;
                DownloadSpeechPreviewSilently();
                saveDraft("口播音频测算完成");
            }
            catch (Exception ex)
            {
                var orphan = IsTransientApplicationUpdate(ex);
                if (orphan)
                {
                    if (sharedDialog is not null && app is not null) app.ResumeVideoSessions();
                    else lifetime.Cancel();
                    quoteText.Text = "";
                    timing.Text = "远程响应较慢或连接中断；请勿重复提交。可稍后点“刷新已有音频 / 任务”恢复桌面端，若云端已成功则返还或补偿失败费用。";
                    status.Text = "生成音频请求已送出，正在等待核验。";
                }
                else
                {
                    quoteText.Text = "生成音频失败，请检查文案或稍后重试。";
                    timing.Text = "";
                    status.Text = "定价、语音合成或音频上传服务暂时不可用，请稍后重试。";
                }
            }
            finally
            {
                busy = false;
                rendering = false;
                reload.IsEnabled = true;
                voices.IsEnabled = true;
                editor.IsEnabled = true;
                editButtons.ForEach(button => button.IsEnabled = true);
                choiceRadios.ForEach(radio => radio.IsEnabled = true);
                choicePicker.IsEnabled = true;
                editSelected.IsEnabled = choiceRadios.Count > 0;
                measure.IsEnabled = true;
                // True only when the measured fingerprint still matches. After a failure
                // loadedAudio is "", so listen stays hidden and UpdateApplyButton withdraws the
                // confirmation.
                var measuredCurrentScript = loadedAudio == speechFingerprint();
                listen.Visibility = measuredCurrentScript ? Visibility.Visible : Visibility.Collapsed;
                UpdateApplyButton();
                measure.Content = measuredCurrentScript ? "重新试听并测时" : "试听并测时";
            }
        };
        // Needs a prior measurement. EnsureLoadedAsync may measure again when the audio is stale;
        // comparing the fingerprint before and after that await stops playback if the plan, script
        // or voice changed in the meantime.
        listen.Click += async (_, _) =>
        {
            if (loadedAudio.Length == 0)
            {
                status.Text = "请先试听并测时，再收听选中音色。";
                return;
            }
            try
            {
                var signature = speechFingerprint();
                var token = await EnsureLoadedAsync();
                if (speechFingerprint() != signature)
                {
                    status.Text = "测试音被取消，因为当前配置已发生变化。请重新试听并测时。";
                    return;
                }
                speechPlayer.Source = MediaSource.CreateFromUri(new Uri(AssetUri(token)));
                speechPlayer.Play();
                quoteText.Text = "";
                status.Text = "正在播放已生成的录音音频。";
            }
            catch (Exception)
            {
                status.Text = "无法获取已生成的录音，请稍后重试。";
                quoteText.Text = "";
            }
        };

        // The confirmation key was recorded when the confirm box was shown. If the script, voice,
        // measured speech or kept quote has changed since then, the signatures differ and apply
        // refuses.
        apply.Click += async (_, _) =>
        {
            VideoWorkflowSelection request;
            using (JsonDocument schemaDocument = JsonDocument.Parse(WorkflowSchema.Json))
            {
                request = new VideoWorkflowSelection(current, editor.Text, readVoice(),
                    schemaDocument.RootElement);
            }
            var configurationVersion = request.Version;
            if (!available || !confirm.IsChecked.GetValueOrDefault() ||
                confirmationKey != confirmationSignature() ||
                !activeConfigurationMatches(configurationVersion))
            {
                status.Text = "测量中或最终报价尚未重新加载，当前不能引用。";
                apply.IsEnabled = false;
                apply.Content = "重新加载并确认";
                confirm.IsChecked = false;
                confirm.IsEnabled = false;
                UpdateApplyButton();
                return;
            }
            if (ViewModel.Images.Count == 0 && ViewModel.Persons.Count == 0)
            {
                status.Text = "请至少上传视频和参考素材。";
                return;
            }
            busy = true;
            saveDraft("实时解说任务开始引用");
            editButtons.ForEach(button => button.IsEnabled = false);
            choiceRadios.ForEach(radio => radio.IsEnabled = false);
            choicePicker.IsEnabled = false;
            editSelected.IsEnabled = false;
            apply.IsEnabled = false;
            reload.IsEnabled = false;
            cancel.IsEnabled = false;
            voices.IsEnabled = false;
            confirm.IsEnabled = false;
            analyze.IsEnabled = false;
            measure.IsEnabled = false;
            try
            {
                // The selection is rebuilt once more, so the final run uses exactly the state
                // checked above. When the materials still match, cancel is bound to the view
                // model's cancel command and a one-shot Opened handler starts the talking command
                // the next time the dialog opens, translating each progress stage into a status
                // line.
                VideoWorkflowSelection finalSelection;
                TaskCompletionSource<bool>? appFinished = null;
                Windows.Foundation.TypedEventHandler<ContentDialog, ContentDialogOpenedEventArgs>? beginFinalization = null;
                using (JsonDocument schemaDocument = JsonDocument.Parse(WorkflowSchema.Json))
                {
                    finalSelection = new VideoWorkflowSelection(current, editor.Text, readVoice(),
                        schemaDocument.RootElement);
                }
                var finalConfigurationVersion = finalSelection.Version;
                if (activeConfigurationMatches(finalConfigurationVersion))
                {
                    cancel.Command = ViewModel.TalkingCancelCommand;
                    dialog.Opened += beginFinalization = (_, _) =>
                    {
                        dialog.Opened -= beginFinalization!;
                        appFinished = ViewModel.BeginTalkingCommandAsync(
                            new VideoWorkflowInput(ViewModel.Video.Path, ViewModel.Video.Metadata,
                                ToImages(ViewModel.Persons), ToImages(ViewModel.Images),
                                ViewModel.WorkflowThemeInput),
                            finalSelection, finalConfigurationVersion,
                            string.IsNullOrWhiteSpace(speechAssetToken) ? null : speechAssetToken,
                            progress => status.Text = progress.Stage switch
                            {
                                "analyzing" => "正在分析视频…",
                                "planning" => "正在生成实时解说…",
                                "finalizing_script" => "正在核对解说文案…",
                                "correcting_script" => $"正在修正推荐文案第 {progress.Value} 次…",
                                "measuring_feedback" => $"正在重新测时，第 {progress.Value} 次…",
                                "generating_speech" => "正在生成口播音频…",
                                "verifying" => "正在做最终检查…",
                                "refunding" => "处理失败已完成，正在返还额度…",
                                "completing" => "生成完成，正在打开本段配置…",
                                _ => "正在执行…"
                            });
                    };
                }
                // After this show returns, the lifetime is cancelled and the talking command is
                // awaited with its errors ignored, and only then is the returned source completed.
                var finalResult = await dialog.ShowAsync();
                lifetime.Cancel();
                if (appFinished is not null)
                {
                    try { await appFinished.Task; }
                    catch { }
                }
                returned.TrySetResult();
            }
            catch (Exception ex) when (
                presentation is not null &&
                ex.ToString().Contains("0x802b000c", StringComparison.OrdinalIgnoreCase))
            {
                returned.TrySetResult();
                lifetime.Cancel();
                dialog.Hide();
            }
            finally
            {
                // Unlocks everything and re-enables apply unconditionally; its click handler
                // repeats the full confirmation check, so a stale confirmation is still refused.
                busy = false;
                editButtons.ForEach(button => button.IsEnabled = true);
                choiceRadios.ForEach(radio => radio.IsEnabled = true);
                choicePicker.IsEnabled = true;
                editSelected.IsEnabled = choiceRadios.Count > 0;
                apply.IsEnabled = true;
                reload.IsEnabled = true;
                cancel.IsEnabled = true;
                voices.IsEnabled = true;
                confirm.IsEnabled = available;
                analyze.IsEnabled = true;
                measure.IsEnabled = true;
            }
        };
        recover.Click += async (_, _) => await LoadHistoryAsync();
        // Ignored while busy or while history loads. Because the selection that LoadHistoryAsync
        // makes happens under loadingHistory, that row is shown as chosen but is not opened until
        // the user picks it.
        history.SelectionChanged += (_, _) =>
        {
            if (busy || loadingHistory) return;
            // The tag holds the row's raw JSON. Options come from an options field or the whole
            // root; the quote comes from quote, else from an object quote_estimate, else from the
            // options themselves. Every element kept is cloned because the document is disposed
            // when this block ends.
            if (history.SelectedItem is ComboBoxItem { Tag: string items })
                using (JsonDocument recoveryDocument = JsonDocument.Parse(items))
                {
                    var root = recoveryDocument.RootElement;
                    var recoveryOptions = root.TryGetProperty("options", out var generationRoot) ?
                        generationRoot : root.Clone();
                    var recoveryCurrent = recoveryOptions.Clone();
                    var quote = root.TryGetProperty("quote", out var original) ?
                        original.Clone() :
                        root.TryGetProperty("quote_estimate", out var estimate) &&
                        estimate.ValueKind == JsonValueKind.Object ?
                        estimate.Clone() : recoveryOptions.Clone();
                    history.PlaceholderText = root.TryGetProperty("updated_at", out var updated) ?
                        $"打开 {updated.GetString()} 的配置" : "打开已保存的配置";
                    var recoveredEditor = root.TryGetProperty("script", out var script) ?
                        script.GetString() ?? "" : "";
                    // The plan edits saved in the row are read, and the row's script replaces the
                    // selected plan's script when it is non-blank.
                    var recoveredRecommendationEdits =
                        ParseRecommendationEdits(root, recoveredEditor);
                    analysisOption = null;
                    ApplyAnalysisOptions(recoveryCurrent, quote, client.BaseUrl,
                        editor, editButtons, choiceRadios, choicePicker, choices, details,
                        confirm, status, quoteText, () => apply.IsEnabled = available && !rendering && !busy,
                        requestKey(), analysisOption, recoveredRecommendationEdits, false);
                    current = recoveryCurrent;
                    initialQuote = quote;
                    // Set to true whatever kind of value the recovered quote is.
                    available = true;
                    theme.Text = root.TryGetProperty("theme", out var storedTheme) &&
                        storedTheme.ValueKind != JsonValueKind.Null ?
                        storedTheme.GetString() ?? "" : "";
                    // Writes the saved voice to the cloud narration and selects the combo item
                    // whose Name, set to the voice id when voices load, matches the saved id and
                    // whose provider also matches.
                    if (root.TryGetProperty("voice", out var voice) &&
                        voice.ValueKind == JsonValueKind.Object)
                    {
                        WriteVoice(recoveryCurrent, voice);
                        foreach (var item in voices.Items.OfType<ComboBoxItem>())
                            if (item.Tag is JsonElement tagged && item.Name == voice.GetProperty("id").GetString() &&
                                tagged.GetProperty("provider").GetString() == voice.GetProperty("provider").GetString())
                            {
                                voices.SelectedItem = item;
                                break;
                            }
                    }
                    // A stable result_token takes precedence, together with its asset_token. An
                    // older row with only token sets the asset token and leaves the result token
                    // unchanged. The stored fingerprint restores loadedAudio.
                    if (root.TryGetProperty("speech", out var speech) && speech.ValueKind == JsonValueKind.Object)
                    {
                        var stableToken = speech.TryGetProperty("result_token", out var token) ? token.GetString() : "";
                        if (stableToken?.Length > 0)
                        {
                            speechResultToken = stableToken;
                            speechAssetToken = speech.TryGetProperty("asset_token", out var preview) ? preview.GetString() : "";
                        }
                        else if (speech.TryGetProperty("token", out var old)) speechAssetToken = old.GetString();
                        loadedAudio = speech.TryGetProperty("fingerprint", out var fp) ? fp.GetString() ?? "" : "";
                        quoteText.Text = "";
                        timing.Text = speech.TryGetProperty("seconds", out var seconds)
                            ? $"预计口播时长约 {seconds.GetDouble():0.#} 秒，字符数 {speech.GetProperty("char_count").GetInt32()}。" : "";
                        DownloadSpeechPreviewSilently();
                    }
                    else
                    {
                        loadedAudio = "";
                        speechResultToken = "";
                    }
                    // Opening a saved row starts a new draft file instead of overwriting the
                    // recovered one.
                    draftKey = Guid.NewGuid().ToString("N");
                    saveDraft("打开草稿");
                    status.Text = "配置已载入。请检查结构化编辑区和文案；如需测算，可重新试听。";
                    voices.Focus(FocusState.Programmatic);
                }
        };
        // Drops the measured speech, the voice list and the confirmation, then reloads with
        // refresh so that the voices are fetched again.
        reload.Click += (_, _) =>
        {
            analysisOption = null;
            loadedAudio = "";
            listen.Visibility = Visibility.Collapsed;
            measure.Content = "试听并测时";
            timing.Text = "";
            voices.ItemsSource = null;
            voices.PlaceholderText = "加载音色…";
            voices.IsEnabled = false;
            apply.IsEnabled = false;
            apply.Content = "确认引用到视频";
            confirmationKey = "";
            confirm.IsChecked = false;
            confirm.IsEnabled = false;
            confirm.Visibility = Visibility.Collapsed;
            quoteText.Text = "";
            status.Text = "正在重新加载…";
            _ = LoadChoicesAsync(true);
        };

        // Started before the dialog is shown and not awaited; its errors are shown through the
        // empty hint and the status line.
        _ = LoadChoicesAsync();

        async Task LoadChoicesAsync(bool refresh = false)
        {
            analyze.IsEnabled = false;
            try
            {
                var service = new ApiClient(Host.BaseUrl, Host.Session).Talking;
                // Null means nothing was found: either no stored row whose materials list the same
                // file names in the same order, or no change when an option was named.
                VideoWorkflowGenerationResult? generation = analysisOption is null
                ? await ReadCurrentConfigurationAsync(service)
                    : await service.TakeReferenceVideoOptionsIfChangedAsync(
                        ToImages(ViewModel.Persons), ToImages(ViewModel.Images),
                        ViewModel.WorkflowThemeInput, analysisOption);
                // With nothing loaded yet, a new analysis is paid for only after the flyout is
                // confirmed. If something is already loaded, current and the kept quote are
                // reused, and OptionsChanged is true exactly when no option was named.
                if (generation is null && initialQuote.ValueKind == JsonValueKind.Undefined)
                {
                    if (!await Host.ConfirmCreditSpendAsync(
                            "加载复刻方案",
                            $"将使用本次视频的参考素材，实时加载候选方案。\n\n方案服务说明还会额外产生 {WorkflowEstimates.FormatCost(WorkflowEstimates.CopywritingCandidates)}。\n\n预计消耗视频分析额度 {WorkflowEstimates.FormatCost(WorkflowEstimates.Cents(WorkflowEstimates.Analysis))}，操作仅会产生这一次费用。\n\n生成后请逐条核对方案、触发句、收口句和公式。"))
                    {
                        analyze.IsEnabled = true;
                        return;
                    }
                    generation = await service.TakeReferenceVideoOptionsAsync(
                        ToImages(ViewModel.Persons), ToImages(ViewModel.Images),
                        ViewModel.WorkflowThemeInput);
                }
                else if (generation is null)
                {
                    analysisProgress.Stop();
                    generation = new VideoWorkflowGenerationResult(current.Clone(),
                        initialQuote.Clone(), analysisOption == null);
                }
                var json = generation.Options;
                var previousSignature = ChoiceSignature(current);
                // The loaded plans are kept only when an option was requested or a running script
                // reports an unchanged processed original, and the cloud reports no change, and
                // the plan ids and scripts have the same signature. In every other case the new
                // plans and quote replace them and the local edits are re-read from the new JSON.
                var requestedOptionInUse = analysisOption is not null ||
                    VideoScriptManager.Scripts(progress).Any(item =>
                        item.TalkingProcessed && item.TalkingOriginalUnchanged);
                if (generation.OptionsChanged || !requestedOptionInUse ||
                    previousSignature != ChoiceSignature(json))
                {
                    current = json.Clone();
                    initialQuote = generation.Quote.Clone();
                    editButtons.Clear();
                    recommendationEditing = false;
                    recommendationEdits.Clear();
                    recommendationEdits = ParseRecommendationEdits(json, "");
                    analysisOption = null;
                    ApplyAnalysisOptions(current, initialQuote, client.BaseUrl,
                        editor, editButtons, choiceRadios, choicePicker, choices, details,
                        confirm, status, quoteText,
                        () => apply.IsEnabled = available && !rendering && !busy,
                        requestKey(), analysisOption, recommendationEdits, false);
                    analysisProgress.Stop();
                    loadedAudio = "";
                    listen.Visibility = Visibility.Collapsed;
                    measure.Content = "试听并测时";
                    timing.Text = "";
                    confirmationKey = "";
                    confirm.IsChecked = false;
                    confirm.IsEnabled = false;
                    confirm.Visibility = Visibility.Collapsed;
                    status.Text = "已重新加载分析方案。";
                }
                available = initialQuote.ValueKind == JsonValueKind.Object;
                // The refresh flag is forwarded only for a reload.
                var voiceResult = refresh ? await client.VoicesAsync(refresh: refresh) : await client.VoicesAsync();
                var voiceData = voiceResult.RootElement.GetProperty("data");
                // The voice is looked for in the configuration's speech, then in the kept quote's
                // speech; its voice field is tried before recommended_voice, and without either
                // the first ready voice is used.
                var speech = current.TryGetProperty("speech", out var localSpeech) ? localSpeech :
                    initialQuote.ValueKind == JsonValueKind.Object &&
                    initialQuote.TryGetProperty("speech", out var quoteSpeech) ? quoteSpeech :
                    default;
                var selected = speech is { ValueKind: JsonValueKind.Object } value &&
                    value.TryGetProperty("voice", out var chosen) ? PreferredVoice(voiceData, chosen) :
                    speech is { ValueKind: JsonValueKind.Object } optionValue &&
                    optionValue.TryGetProperty("recommended_voice", out var optionVoice) ? PreferredVoice(voiceData, optionVoice) :
                    PreferredVoice(voiceData);
                // The tag keeps only the voice's id and provider, and Name carries the id so that
                // opening a history row can find this item. The combo only ever holds this single
                // item.
                var tagged = StoreJson(new
                {
                    id = selected?.TryGetProperty("id", out var idValue) == true ? idValue.GetString() : "",
                    provider = selected?.TryGetProperty("provider", out var chosenProvider) == true ? chosenProvider.GetString() : ""
                });
                var item = new ComboBoxItem
                {
                    Name = tagged.RootElement.GetProperty("id").GetString(),
                    Content = selected?.TryGetProperty("name", out var name) == true
                        ? $"{name.GetString()} · {VoiceKind(selected.Value)}" : "",
                    Tag = tagged.RootElement.Clone()
                };
                voices.ItemsSource = new[] { item };
                voices.SelectedItem = selected is null ? null : item;
                voices.PlaceholderText = selected is null ? "当前账户暂无可用音色" : "";
                voices.IsEnabled = selected != null;
            }
            catch (Exception)
            {
                analysisProgress.Stop();
                empty.Text = refresh
                    ? "方案已经生成，但音色暂时不可用。可稍后点“重新加载报价和音色”再尝试试听测时。"
                    : "定价和音色服务暂时不可用，请稍后重试。";
                status.Text = "无法加载报价或音色。";
            }
            analyze.IsEnabled = true;
        }

        // A row that matches the recovered draft's workflow and revision is preferred. Otherwise
        // the first row without an asset token is chosen, else the first row, and the draft link
        // is dropped. Labels mark pending or voiced rows, show the first 16 characters of the
        // timestamp, and show the price, where a total of 1999 cents reads ¥19.99.
        async Task LoadHistoryAsync()
        {
            recover.IsEnabled = false;
            loadingHistory = true;
            ComboBoxItem? restore = null;
            try
            {
                var service = new ApiClient(Host.BaseUrl, Host.Session).Talking;
                var items = await service.LastReferenceVideoOptionsAsync();
                history.Items.Clear();
                if (items["data"] is { Count: > 0 } rows)
                {
                    var restoreDraft = recoveryDraft is null ? null :
                        rows.FirstOrDefault(row => RowMatchesDraft(row, RowGenerationKey(row, recoveryDraft.LastGeneratedJson)));
                    if (restoreDraft is null)
                    {
                        restoreDraft = rows.FirstOrDefault(row => !row.TryGetValue("asset_token", out var hasToken) ||
                            hasToken is null || hasToken.ToString()!.Length == 0) ?? rows[0];
                        recoveryDraft = null;
                    }
                    foreach (var row in rows)
                    {
                        var time = row.TryGetValue("updated_at", out var updated) ? updated?.ToString() ?? "" :
                            row.TryGetValue("created_at", out var created) ? created?.ToString() ?? "" : "";
                        var jsonText = StoreJson(row);
                        var pending = !row.TryGetValue("asset_token", out var hasToken) ||
                            hasToken is null || hasToken.ToString()!.Length == 0;
                        var item = new ComboBoxItem
                        {
                            Name = RowGenerationKey(row, jsonText),
                            Content = (pending ? "待合成配音 · " : "已有配音 · ") + $"{time[..Math.Min(16, time.Length)]} · ¥{AmountYuan(row, "total", "credit_cost")}",
                            Tag = jsonText.RootElement.GetRawText()
                        };
                        history.Items.Add(item);
                        if (ReferenceEquals(row, restoreDraft)) restore = item;
                    }
                    history.SelectedItem = restore;
                }
                else
                {
                    // With no rows left in the cloud, the local draft file is deleted; File.Delete
                    // does nothing when the file is already gone.
                    recoveryDraft = null;
                    DiscardDraft();
                    history.PlaceholderText = "暂无可继续的口播配置";
                }
            }
            catch (Exception) { history.PlaceholderText = "暂时无法读取记录"; }
            // Placed after the try/catch, so the flag is always cleared; recover stays disabled
            // while another operation is running.
            loadingHistory = false;
            recover.IsEnabled = !busy;
        }
        // A configuration that cannot be read gives an empty state, and its empty scenario then
        // blocks measuring.
        VideoWorkflowRecommendationState currentRecommendation()
        {
            try { return VideoWorkflowRecommendationState.Read(current); }
            catch { return new VideoWorkflowRecommendationState("", "", [], ""); }
        }
        // The same check runs once without the lock and once with it, so a second caller waiting
        // on the lock reuses the audio the first caller made. A new measurement is accepted only
        // when its effective script equals the selected plan's and it returns both a result token
        // and an asset token.
        async Task<string> EnsureLoadedAsync()
        {
            if (loadedAudio.Length > 0 && speechFingerprint() == loadedAudio &&
                speechResultToken.Length > 0 && speechAssetToken.Length > 0)
                return speechAssetToken;
            await audioLock.WaitAsync();
            try
            {
                if (loadedAudio.Length > 0 && speechFingerprint() == loadedAudio &&
                    speechResultToken.Length > 0 && speechAssetToken.Length > 0)
                    return speechAssetToken;
                busy = true;
                rendering = true;
                reload.IsEnabled = false;
                voices.IsEnabled = false;
                editor.IsEnabled = false;
                editButtons.ForEach(button => button.IsEnabled = false);
                choiceRadios.ForEach(radio => radio.IsEnabled = false);
                choicePicker.IsEnabled = false;
                editSelected.IsEnabled = false;
                measure.IsEnabled = false;
                confirm.IsEnabled = false;
                confirm.IsChecked = false;
                confirm.Visibility = Visibility.Collapsed;
                confirmationKey = "";
                apply.Visibility = Visibility.Visible;
                apply.Content = "正在生成音频…";
                VideoWorkflowSelection request;
                using (JsonDocument schemaDocument = JsonDocument.Parse(WorkflowSchema.Json))
                {
                    request = new VideoWorkflowSelection(current, editor.Text, readVoice(),
                        schemaDocument.RootElement);
                }
                var configurationVersion = request.Version;
                if (!activeConfigurationMatches(configurationVersion))
                    throw new InvalidOperationException("当前流程配置未经过本次版本校验，请重新点击“试听并测时”。");
                var result = await client.MeasurePreviewAsync(ViewModel.Video.Path,
                    ToImages(ViewModel.Persons), ToImages(ViewModel.Images),
                    configurationVersion,
                    cancellationToken: lifetime.Token);
                var seconds = result.RootElement.GetProperty("estimated_seconds").GetDouble();
                var recommendation = currentRecommendation();
                var resultState = VideoWorkflowRecommendationState.Read(result.RootElement);
                resultState.EnsureMatches(recommendation);
                string? resultToken = resultState.EffectiveScript == recommendation.EffectiveScript
                    ? resultState.SpeechResultToken
                    : null;
                if (string.IsNullOrWhiteSpace(resultToken))
                    throw new InvalidOperationException("推荐文案已变化，请重新确认并生成正式配音。");
                WriteAnalysis(current, editor.Text, readVoice());
                loadedAudio = speechFingerprint();
                quoteText.Text = "";
                timing.Text = $"预计口播时长约 {seconds:0.#} 秒，字符数 {result.RootElement.GetProperty("char_count").GetInt32()}。";
                speechResultToken = resultToken;
                speechAssetToken = resultState.SpeechToken;
                if (string.IsNullOrWhiteSpace(speechAssetToken))
                    throw new InvalidOperationException("音频引用缺失，请重新试听。");
                DownloadSpeechPreviewSilently();
                saveDraft("口播音频重新生成");
                return speechAssetToken;
            }
            catch (Exception ex) when (IsTransientApplicationUpdate(ex))
            {
                if (sharedDialog is not null && app is not null) app.ResumeVideoSessions();
                else lifetime.Cancel();
                quoteText.Text = "";
                timing.Text = "连接中断；请勿反复重试。稍稍等待后请点“刷新已有音频 / 任务”恢复桌面端；若云端已成功将返还或补偿。";
                status.Text = "音频请求已送出，正在等待核验恢复。";
                throw;
            }
            finally
            {
                busy = false;
                rendering = false;
                editor.IsEnabled = true;
                editButtons.ForEach(button => button.IsEnabled = true);
                choiceRadios.ForEach(radio => radio.IsEnabled = true);
                choicePicker.IsEnabled = true;
                editSelected.IsEnabled = choiceRadios.Count > 0;
                reload.IsEnabled = true;
                voices.IsEnabled = true;
                measure.IsEnabled = true;
                var measuredCurrentScript = loadedAudio == speechFingerprint();
                listen.Visibility = measuredCurrentScript ? Visibility.Visible : Visibility.Collapsed;
                UpdateApplyButton();
                measure.Content = measuredCurrentScript ? "重新试听并测时" : "试听并测时";
                // Released last, after the controls have been restored, so a waiting caller sees
                // the finished state.
                audioLock.Release();
            }
        }

        // The listen button being visible is the marker that speech was measured for the current
        // fingerprint. Only then is the confirm box shown and the confirmation key recorded, which
        // apply later compares against.
        void UpdateApplyButton()
        {
            if (listen.Visibility != Visibility.Visible)
            {
                apply.IsEnabled = false;
                apply.Content = "确认引用到视频";
                confirmationKey = "";
                confirm.IsChecked = false;
                confirm.IsEnabled = false;
                confirm.Visibility = Visibility.Collapsed;
            }
            else
            {
                confirm.Visibility = Visibility.Visible;
                confirm.IsEnabled = available && !rendering && !busy;
                confirmationKey = confirmationSignature();
                apply.IsEnabled = available && !rendering && !busy && confirm.IsChecked == true;
                apply.Content = available ? "确认引用到视频" : "请重新加载后确认";
            }
            QueueDraftSave();
        }

        // Restarts an 800 ms one-shot timer, so five keystrokes 200 ms apart give a single save
        // 800 ms after the last one. The timer fires on a thread-pool thread, so the save is
        // queued back onto the UI thread.
        void QueueDraftSave()
        {
            if (busy || loadingHistory) return;
            saveDebounce?.Dispose();
            timerRequestKey = requestKey();
            var queue = DispatcherQueue;
            saveDebounce = new Timer(_ => queue.TryEnqueue(() =>
            {
                try
                {
                    saveDraft("后台自动保存");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"后台草稿保存失败: {ex.Message}");
                }
            }), null, 800, Timeout.Infinite);
        }

        // Cancels any pending timed save and does nothing while busy or loading history. A new
        // draft file is refused once the store holds 2000 or more files, unless this key already
        // has one or a draft was recovered. Any error is shown in the status line and disables
        // apply.
        void saveDraft(string reason)
        {
            saveDebounce?.Dispose();
            saveDebounce = null;
            if (busy || loadingHistory) return;
            try
            {
                if (waitingMeasureKey.Length > 0) timerRequestKey = waitingMeasureKey;
                else timerRequestKey = requestKey();
                if (TalkingReferenceDraftStore.All().Count >= 2000 &&
                    !TalkingReferenceDraftStore.Entries().Any(item => item.Key == draftKey) &&
                    recoveryDraft is null)
                    throw new InvalidOperationException(
                        "本机续写缓存过多，请清理无用视频的缓存后再保存新的草稿。");
                writeCurrentJson();
                status.Text = $"已后台保存当前制作内容（{reason}）。";
            }
            catch (Exception ex)
            {
                status.Text = ex.Message;
                apply.IsEnabled = false;
            }
        }

        // The dialog's own steps: they read and change its controls and state above.
        static TextBlock Hint(string text, int size) => WorkflowText(text, size);
        // Materials signature plus the trimmed theme, for example "…:开箱" for a theme of " 开箱 ". It
        // also names the radio group, keeping each load's plans in a group of their own.
        string requestKey() => inputSignature + ":" + ViewModel.WorkflowThemeInput.Trim();
        // The chosen voice's id from the item tag, or null when no voice is chosen.
        string? readVoice() => (voices.SelectedItem as ComboBoxItem)?.Tag is JsonElement voice ? VoiceIdOf(voice) : null;
        // The measured speech is this plan's script in this voice.
        string speechFingerprint() => $"{currentRecommendation().Scenario}\n{editor.Text.Trim()}\n{readVoice()}";
        // Confirming binds to the speech measured and the quote shown now.
        string confirmationSignature() => $"{speechFingerprint()}\n{loadedAudio}\n{ComposedSpeech.Fingerprint(initialQuote)}";
        // A version is used only while the dialog's configuration is still made from the main window's materials.
        bool activeConfigurationMatches(string version) =>
            version.Length > 0 && current.ValueKind == JsonValueKind.Object && MaterialsKey() == inputSignature;
        // Rewrites current's selectedRecommendationId through a JsonNode copy and shows the edited
        // summary, scene and action, or the plan's own values. The editor text is set last, after
        // the radios and picker are synced, so its TextChanged drops the old speech and queues a
        // save.
        void previewChoice(string id)
        {
            if (VideoWorkflowPresentation.GetChoices(current).FirstOrDefault(choice => choice.Id == id) is not { } choice) return;
            var selected = System.Text.Json.Nodes.JsonNode.Parse(current.GetRawText())!.AsObject();
            selected["selectedRecommendationId"] = id;
            current = JsonSerializer.SerializeToElement(selected);
            var edit = recommendationEdits.GetValueOrDefault(id);
            details.Text = $"{(edit?.Summary is { Length: > 0 } summary ? summary : choice.Summary)}\n场景：{(edit?.Scene is { Length: > 0 } scene ? scene : choice.Scene)}\n动作：{(edit?.Action is { Length: > 0 } action ? action : choice.Action)}";
            editingChoices = true;
            foreach (var radio in choiceRadios) radio.IsChecked = radio.Tag as string == id;
            choicePicker.SelectedItem = choicePicker.Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.Tag as string == id);
            editingChoices = false;
            editor.Text = edit?.Script is { Length: > 0 } script ? script : choice.Script;
        }
        // Writes the materials signature, the request key and a copy of current, or null when no
        // configuration is loaded, to the draft file named by draftKey.
        void writeCurrentJson()
        {
            Directory.CreateDirectory(TalkingReferenceDraftStore.Directory);
            File.WriteAllText(Path.Combine(TalkingReferenceDraftStore.Directory, draftKey + ".json"), JsonSerializer.Serialize(new TalkingRemakeDraft(
                inputSignature, timerRequestKey, current.ValueKind == JsonValueKind.Object ? JsonDocument.Parse(current.GetRawText()) : null)));
        }
        void DiscardDraft() => File.Delete(Path.Combine(TalkingReferenceDraftStore.Directory, draftKey + ".json"));
        // Loads the measured speech into the player ahead of 播放, without a message when it can't.
        void DownloadSpeechPreviewSilently()
        {
            if (string.IsNullOrWhiteSpace(speechAssetToken)) return;
            try { speechPlayer.Source = MediaSource.CreateFromUri(new Uri(AssetUri(speechAssetToken))); }
            catch (UriFormatException) { }
        }
        // The cancel button's handler: it stops the running work, ends the shared-dialog wait and
        // hides the dialog.
        void cancelWorkflow(object sender, RoutedEventArgs args)
        {
            lifetime.Cancel();
            returned.TrySetResult();
            dialog.Hide();
        }
        // Uses the same clamps as the initial size, with the new XamlRoot size.
        void applyAppEvents(XamlRoot sender, XamlRootChangedEventArgs args)
        {
            panel.Width = Math.Max(280, Math.Min(920, sender.Size.Width - 148));
            panel.Height = Math.Max(240, Math.Min(640, sender.Size.Height - 220));
        }
        // Runs on every close, whatever closed the dialog, so the shared-dialog wait always ends.
        void closedDialogOnly(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            speechPlayer.Pause();
            returned.TrySetResult();
        }
        // Unhooks itself so history loads only on the first opening of the dialog made here.
        void dialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            sender.Opened -= dialogOpened;
            _ = LoadHistoryAsync();
        }
        // Shows the shared dialog only when it is not already loaded, then loads history without
        // waiting for Opened.
        void presentInSharedDialog()
        {
            if (!dialog.IsLoaded) _ = dialog.ShowAsync();
            _ = LoadHistoryAsync();
        }

        // The dialog made here ends when ShowAsync returns; a shared dialog ends when the returned
        // source completes.
        try
        {
            if (sharedDialog is null)
            {
                dialog.Opened += dialogOpened;
                await dialog.ShowAsync();
            }
            else
            {
                presentInSharedDialog();
                await returned.Task;
            }
        }
        finally
        {
            // Stops the progress bar, cancels the remaining work, unhooks the resize and close
            // handlers, releases both players and, for a shared dialog, restores its previous
            // content, title, close text and max width.
            analysisProgress.Stop();
            lifetime.Cancel();
            if (dialogRoot is not null)
                dialogRoot.Changed -= applyAppEvents;
            dialog.Closed -= closedDialogOnly;
            dialogPlayer.Pause();
            dialogPlayer.Source = null;
            dialogVideo.SetMediaPlayer(null);
            speechPlayer.Pause();
            speechPlayer.Source = null;
            if (sharedDialog is not null)
            {
                dialog.Content = savedDialogContent;
                dialog.Title = savedDialogTitle;
                dialog.CloseButtonText = savedCloseText;
                dialog.Resources["ContentDialogMaxWidth"] = savedDialogMaxWidth;
            }
        }
    }
}
