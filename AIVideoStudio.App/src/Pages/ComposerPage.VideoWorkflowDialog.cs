/*
 * Runs the original-video workflow inside a dialog that is already open. ShowVideoWorkflowAsync
 * takes the credentials and endpoint from settings and builds a VideoWorkflowSession. The
 * session's ShowAsync puts its own controls into the shared dialog, wires their handlers, runs the
 * dialog's opening steps by hand and then waits on the session's returned task. Only after that
 * task completes does the finally block unhook handlers, cancel the session lifetime, release both
 * media players and put the dialog's earlier content back, so the caller resumes with its own view
 * restored.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Media.Playback;

namespace AIVideoStudio.App.Pages;

// The original-video workflow dialog (VideoWorkflowSession): opened from the scene options inside their dialog.
public sealed partial class ComposerPage
{
    private async Task ShowVideoWorkflowAsync(string target, ContentDialog sharedDialog)
    {
        // The subaccount token is used whenever it holds non-blank text. Otherwise the account
        // token is used; that may be null, in which case the client gets an empty string.
        var token = string.IsNullOrWhiteSpace(Services.Settings.CloudSubaccountToken)
            ? Services.Settings.CloudAccountToken
            : Services.Settings.CloudSubaccountToken;
        // A set AIVIDEO_CLOUD_BASE_URL environment variable overrides the configured base URL.
        // Settings are used only when the variable is unset.
        var endpoint = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
        // dialog and sharedDialog point at the same dialog. returned is built with
        // RunContinuationsAsynchronously, so whichever handler completes it does not run the rest
        // of ShowAsync, including the teardown, inline inside its own call.
        var session = new VideoWorkflowSession
        {
            page = this,
            token = token,
            endpoint = endpoint,
            client = new CloudVideoWorkflowClient(Services.HttpClient, endpoint, token ?? ""),
            lifetime = new CancellationTokenSource(),
            returned = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously),
            dialog = sharedDialog,
            sharedDialog = sharedDialog,
        };
        await session.ShowAsync(target);
    }

    private sealed partial class VideoWorkflowSession
    {
        internal async Task ShowAsync(string target)
        {
            // Every collection and key is renewed here, so the session holds nothing from before
            // ShowAsync. The chained assignment sets all three keys to empty text.
            supplements = [];
            materials = [];
            durationCache = [];
            excludedImages = new(StringComparer.OrdinalIgnoreCase);
            editedRecommendations = [];
            uploadedPaths = [];
            readyProviders = [];
            previewKey = resultPreviewKey = audioUnavailable = "";

            // The position of target in WorkflowModes is used as the index into
            // WorkflowModeLabels, so the two must stay in the same order. An unknown target gives
            // -1, which Math.Max turns into the first mode.
            mode = new ComboBox { Header = "玩法", ItemsSource = WorkflowModeLabels, SelectedIndex = Math.Max(0, Array.IndexOf(WorkflowModes, target)) };
            saved = new ComboBox { Header = "已有任务", PlaceholderText = "打开已保存的原创任务" };
            theme = new TextBox { Header = "创作主题（可选）", TextWrapping = TextWrapping.Wrap };
            secondsChoice = new ComboBox { Header = "新增时长" };
            // Each item's Tag holds the duration as an int, so code reading the choice can take
            // the number from Tag instead of parsing the label.
            foreach (var seconds in new[] { 5, 10, 15 })
                secondsChoice.Items.Add(new ComboBoxItem { Content = $"{seconds} 秒", Tag = seconds });
            secondsChoice.SelectedIndex = 0;
            // Indexes: 0 none, 1 narration, 2 native.
            audioMode = new ComboBox { Header = "声音" };
            foreach (var label in new[] { "不配音", "旁白（成片后添加）", "口播（随视频生成）" }) audioMode.Items.Add(label);
            audioMode.SelectedIndex = 0;
            voiceChoice = new ComboBox { Header = "音色", PlaceholderText = "选择已验证音色" };
            audioHint = PlainText("");
            refreshVoices = new Button { Content = "重新加载音色" };
            reference = new Button { Content = "更换视频" };
            backgroundPick = new Button { Content = "上传背景图" };
            useCurrentImages = new Button { Content = "使用当前图片" };
            var addProduct = new Button { Content = "添加服装/商品图" };
            materialSummary = PlainText("");
            materialHint = PlainText("");
            materialThumbnails = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            materialGallery = new ScrollViewer { Content = materialThumbnails, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
            previewMedia = new MediaPlayer { AutoPlay = false };
            videoPreview = new MediaPlayerElement { AreTransportControlsEnabled = true, Height = 220 };
            // Each MediaPlayerElement gets its player here. The finally block detaches it again
            // before the player is disposed.
            videoPreview.SetMediaPlayer(previewMedia);
            previewHint = PlainText("");
            analysisProgress = new VideoAnalysisProgress();
            recommend = new Button { Content = "分析获取建议" };
            recommendationEmpty = PlainText("暂无方案，点击分析获取建议。");
            choices = new StackPanel { Spacing = 8 };
            shootingSummary = PlainText("");
            suggestionPanel = new StackPanel { Spacing = 8 };
            suggestionPanel.Children.Add(choices);
            suggestionPanel.Children.Add(shootingSummary);
            generate = new Button { Content = "使用此方案" };
            retryPriceHint = PlainText("");
            resultMedia = new MediaPlayer { AutoPlay = false };
            resultPreview = new MediaPlayerElement { AreTransportControlsEnabled = true, Height = 220 };
            resultPreview.SetMediaPlayer(resultMedia);
            resultLinks = new StackPanel { Spacing = 4 };
            status = PlainText("");
            recover = new Button { Content = "刷新进度" };
            cancel = new Button { Content = "取消任务" };
            var back = new Button { Content = "返回" };
            // buttons gathers the action buttons. generate and back are not among them.
            buttons = [reference, backgroundPick, useCurrentImages, addProduct, recommend, recover, cancel, refreshVoices];

            panel = new StackPanel { Spacing = 10 };
            // The order of this array is the order on screen, from top to bottom.
            foreach (var element in new UIElement[]
                     {
                         mode, saved, theme, secondsChoice, Row(reference, backgroundPick, useCurrentImages, addProduct),
                         materialSummary, materialHint, materialGallery, videoPreview, previewHint,
                         Row(recommend), analysisProgress, recommendationEmpty, suggestionPanel,
                         audioMode, voiceChoice, refreshVoices, audioHint, generate, retryPriceHint,
                         resultPreview, resultLinks, status, Row(recover, cancel, back)
                     })
                panel.Children.Add(element);
            // The scroll height follows the window: its height less 240, but never under 320. For
            // example 900 → 660 and 500 → 320. Without a XamlRoot an 800-pixel height is assumed,
            // giving 560.
            workflowContent = new ScrollViewer { Content = panel, MaxHeight = Math.Max(320, (page.XamlRoot?.Size.Height ?? 800) - 240) };
            layout = new Grid();
            layout.Children.Add(workflowContent);

            mode.SelectionChanged += OnModeChanged;
            saved.SelectionChanged += OnSavedChanged;
            theme.TextChanged += OnThemeChanged;
            secondsChoice.SelectionChanged += OnSecondsChanged;
            audioMode.SelectionChanged += OnAudioModeChanged;
            voiceChoice.SelectionChanged += OnVoiceChanged;
            refreshVoices.Click += OnReloadVoicesClicked;
            reference.Click += PickReferenceVideo_Click;
            backgroundPick.Click += OnPickBackgroundClicked;
            useCurrentImages.Click += AddExistingImages_Click;
            addProduct.Click += AddProduct_Click;
            previewMedia.MediaFailed += OnPreviewFailed;
            recommend.Click += OnAnalyzeClicked;
            generate.Click += ApplySelectedRecommendation_Click;
            recover.Click += OnRecoverClicked;
            cancel.Click += OnCancelClicked;
            back.Click += OnReturnClicked;
            dialog.Closed += OnDialogClosed;

            // The scene options' content is kept so the finally block can restore it on any exit,
            // including an exception thrown by the opening steps.
            var previousContent = dialog.Content;
            dialog.Content = layout;
            try
            {
                UpdateChoices();
                // The shared dialog is already open, so its Opened event does not come again: its
                // handlers (the loading, and the probe) run here instead.
                OnWorkflowDialogOpened(dialog, null!);
                if (OriginalWorkflowProbeEnabled) OnWorkflowProbeDialogOpened(dialog, null!);
                // Execution stays here until returned completes. While the workflow is open, this
                // is the point where ShowAsync hands control back to its caller.
                await returned.Task;
            }
            finally
            {
                dialog.Closed -= OnDialogClosed;
                previewMedia.MediaFailed -= OnPreviewFailed;
                // Cancelling lifetime signals any operation that holds its token before the
                // players are torn down.
                lifetime.Cancel();
                previewMedia.Pause();
                resultMedia.Pause();
                // The players are paused and detached from their elements before Dispose, so
                // neither element is left holding a disposed player.
                videoPreview.SetMediaPlayer(null);
                resultPreview.SetMediaPlayer(null);
                previewMedia.Dispose();
                resultMedia.Dispose();
                dialog.Content = previousContent;
            }
        }

        /// <summary>
        /// Lays the given elements side by side with 8-pixel gaps, in argument order.
        /// </summary>
        private static StackPanel Row(params UIElement[] items)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            foreach (var item in items) row.Children.Add(item);
            return row;
        }
    }
}
