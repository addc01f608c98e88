/*
 * Builds two modal dialogs for the style library page: a read-only detail view of a public style
 * and a batch styling approval workbench. The detail dialog lays out a cover and text, starts the
 * cover load alongside showing the dialog, and cancels that load through a linked token once the
 * dialog closes. The workbench puts its widgets, caches and throttles into one RecipeBatchSession,
 * wires every button, timer and dialog event to it, and runs a first refresh before showing. When
 * the workbench closes, it stops that session's background work and returns the outcome the
 * session recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Shows one public style at a time; the result is only the dialog itself, and failures go to
    /// the status bar and log rather than to the caller.
    /// </summary>
    private async Task ShowStyleDetailAsync(PublicStyle style)
    {
        // Re-entry guard: returns at once while another dialog is open, while the page is busy, or
        // when no client exists, so a second tap cannot stack dialogs.
        if (_dialogOpen || _busy || _client is not { } client) return;
        _dialogOpen = true;
        var isAdmin = CloudAdmin.IsSignedInAsAdmin(Services.Settings);
        // Linked to the page lifetime, so the cover load stops when either the page shuts down or
        // this dialog ends; it is cancelled and disposed in the outer finally.
        var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try
        {
            // 管理员为左右布局：左侧封面（双击放大）、右侧文字与说明。
            var cover = new Image { Width = 220, Height = 293, Stretch = Stretch.Uniform };
            string? coverPath = null;
            string previewLabel = "封面";
            var coverLoading = new TextBlock
            {
                    Text = "正在加载封面…",
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"]
            };
            // The loading text sits over the image in the same grid cell until the cover load
            // replaces it.
            var coverHost = new Grid { Width = 220, Height = 293 };
            coverHost.Children.Add(cover);
            coverHost.Children.Add(coverLoading);
            // Frame size is the cover plus padding on both sides: 220 + 8 + 8 = 236 wide and 293 +
            // 16 = 309 high; the admin layout's first column uses the same 236.
            var coverFrame = new Border
            {
                Width = 236,
                Height = 309,
                Padding = new Thickness(8),
                CornerRadius = new CornerRadius(14),
                Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
                BorderBrush = (Brush)Application.Current.Resources["StrokeGlassBrush"],
                BorderThickness = new Thickness(1),
                Child = coverHost,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
            // The cover's load and enlargement (PublicStyleCoverState): the handler reads the path
            // and label the load has set by the time of the double-tap; before that it is null.
            var coverState = new PublicStyleCoverState { me = this, style = style, client = client, lifetime = lifetime, coverPath = coverPath, previewLabel = previewLabel, cover = cover, coverLoading = coverLoading };
            // The double-tap handler belongs to coverState, so it sees whatever that object holds
            // when the tap happens, not the local variables above.
            coverFrame.DoubleTapped += coverState.OnCoverDoubleTapped;
            ToolTipService.SetToolTip(coverFrame, "双击放大封面");

            var title = string.Join(" · ", style.EffectiveTags);
            // A blank or whitespace-only summary is replaced by a fixed placeholder; otherwise it
            // is trimmed.
            var description = string.IsNullOrWhiteSpace(style.Summary) ? "这个公共风格还没有文字描述。" : style.Summary.Trim();
            // 公共风格对所有人只读：封面、当前背景、提取出的文字和搭配全部不可修改。
            var titleBlock = Text(title, 14);
            titleBlock.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
            titleBlock.Foreground = (Brush)Application.Current.Resources["TextPrimaryOnGlassBrush"];
            var descriptionBlock = Text(description, 13);
            descriptionBlock.LineHeight = 22;
            descriptionBlock.IsTextSelectionEnabled = true;
            descriptionBlock.Foreground = (Brush)Application.Current.Resources["TextSecondaryOnGlassBrush"];
            var readonlyHint = Text("公共风格只读：可以查看封面/当前背景和提取出的文字，不能修改，也不能提取搭配。需要引用请到拍摄工作台。", 11.5);
            readonlyHint.Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"];
            var details = new StackPanel { Spacing = 12 };
            details.Children.Add(titleBlock);
            details.Children.Add(new ScrollViewer { Content = descriptionBlock, MaxHeight = 420, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollMode = ScrollMode.Auto });
            details.Children.Add(readonlyHint);

            FrameworkElement content;
            // Non-admins get a single centred column with the cover above the text; admins get
            // cover and text side by side.
            if (!isAdmin)
            {
                coverFrame.HorizontalAlignment = HorizontalAlignment.Center;
                coverFrame.VerticalAlignment = VerticalAlignment.Top;
                // The hint text is built from previewLabel as it is now, so it reads "双击封面放大"
                // regardless of what the load later sets.
                content = new StackPanel { Spacing = 12, MaxWidth = 520, HorizontalAlignment = HorizontalAlignment.Stretch, Children = { coverFrame, new TextBlock { Text = $"双击{previewLabel}放大", FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, Foreground = (Brush)Application.Current.Resources["TextTertiaryOnGlassBrush"] }, details } };
            }
            else
            {
                var row = new Grid { ColumnSpacing = 20, MinWidth = 640, MaxWidth = 820 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(236) });
                // The star column gives the text all width left after the fixed cover column and
                // the 20-pixel spacing.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.Children.Add(coverFrame);
                Grid.SetColumn(details, 1);
                row.Children.Add(details);
                content = row;
            }

            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                    RequestedTheme = ElementTheme.Dark,
                Title = style.DisplayTitle,
                Content = content,
                CloseButtonText = "关闭",
                DefaultButton = ContentDialogButton.Close
            };
            // Raises the dialog's width cap to fit each layout: 900 for the two-column admin row
            // (up to 820 wide), 620 for the 520-wide stacked view.
            dialog.Resources["ContentDialogMaxWidth"] = isAdmin ? 900d : 620d;
            _activeDialog = dialog;
            try
            {
                // Starts showing before the cover load, and the load is not awaited, so the dialog
                // appears without waiting on the network.
                var showing = dialog.ShowAsync();
                _ = coverState.LoadCoverAsync();
                // The clear only happens if _activeDialog still points at this dialog, so a newer
                // dialog's reference is not wiped.
                await showing;
            }
            finally { if (_activeDialog == dialog) _activeDialog = null; }
        }
        catch (Exception ex)
        {
            // Any exception from building or showing the dialog is shown briefly in the status bar
            // and logged in full with its stack.
            Status.Text = $"打开公共风格失败：{ex.Message}";
            Services.Logger.Write($"打开公共风格失败：{ex}");
        }
        finally
        {
            // Cancelling here ends any cover load still running after the dialog closes.
            lifetime.Cancel();
            lifetime.Dispose();
            _dialogOpen = false;
        }
    }

    /// <summary>打开批量搭配批准台，关闭后返回是否重试、是否引用、肉身与版本。</summary>
    private async Task<(bool retry, bool reuse, string? garment, int version)> ShowRecipeBatchWorkbenchAsync(
        StyleLibraryStyle style,
        string batch,
        int expectedVersion,
        StylingBatchConfirmation draft,
        CancellationToken ct)
    {
        // Most state lives in the session object built below; the image token and two throttles
        // are created here and handed to it.
        var client = _client;
        var closed = false;
        var loading = false;
        var submitting = false;
        var armed = false;
        var stopArmed = false;
        var retry = false;
        var reuse = false;
        string? garment = null;
        var snapshotVerified = false;
        JsonElement current = default;
        var imageVersion = 0;
        var imageFailed = false;
        var displayed = new HashSet<string>(StringComparer.Ordinal);
        var resultVersion = 0;
        var resultCards = new Dictionary<string, (string, FrameworkElement, Image, TextBlock, TextBlock)>(StringComparer.Ordinal);
        var resultVersions = new Dictionary<string, int>(StringComparer.Ordinal);
        var sampleCards = new Dictionary<string, (string, FrameworkElement, TextBlock, TextBlock, TextBlock)>(StringComparer.Ordinal);
        var sampleVersions = new Dictionary<string, int>(StringComparer.Ordinal);
        var failedSamples = new HashSet<string>(StringComparer.Ordinal);
        var resultFiles = new Dictionary<string, Task<string>>(StringComparer.Ordinal);
        // Cancelling imageCts stops image work without cancelling ct itself; ct cancellation still
        // flows into it.
        using var imageCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var imageToken = imageCts.Token;
        // Each semaphore lets three holders in at a time, one for covers and one for result
        // images.
        var coverGate = new SemaphoreSlim(3);
        var resultGate = new SemaphoreSlim(3);
        // Fits the view to the window with a floor of 1: for a 1000×900 root, width is min(1180,
        // 904) = 904 and height is min(820, 648) = 648.
        var view = new RecipeBatchWorkbenchView(
            Math.Min(1180, Math.Max(1, XamlRoot.Size.Width - 96)),
            Math.Min(820, Math.Max(1, XamlRoot.Size.Height - 252)));
        var summary = view.Summary;
        var samplePanel = view.Samples;
        var message = view.Message;
        var refresh = view.Refresh;
        var approve = view.Approve;
        var cancel = view.Cancel;
        var resubmit = view.Resubmit;
        var reuseButton = view.Reuse;
        var stop = view.Stop;
        var dialog = MatchConfirmation(
            $"{style.Name} · 批量搭配 · {batch.Substring(0, Math.Min(8, batch.Length))}",
            view.Root,
            "");
        dialog.Resources["ContentDialogMaxWidth"] = 1320d;
        dialog.PrimaryButtonText = "关闭";
        dialog.SecondaryButtonText = "";
        dialog.MaxHeight = Math.Max(1, XamlRoot.Size.Height - 48d);
        // Lifting the resource cap leaves dialog.MaxHeight, the window height minus 48, as the
        // only height limit.
        dialog.Resources["ContentDialogMaxHeight"] = double.PositiveInfinity;
        var session = new RecipeBatchSession { page = this, client = MatchClient, batch = batch, expectedVersion = expectedVersion, draft = draft, ct = ct, imageToken = imageToken,
            displayed = displayed, failedSamples = failedSamples, resultCards = resultCards, resultVersions = resultVersions, sampleCards = sampleCards, sampleVersions = sampleVersions,
            resultFiles = resultFiles, coverGate = coverGate, resultGate = resultGate, view = view, summary = summary, message = message, samplePanel = samplePanel,
            refresh = refresh, approve = approve, cancel = cancel, resubmit = resubmit, reuseButton = reuseButton, stop = stop, dialog = dialog };
        // Kept in a local so the same root that was subscribed is the one unsubscribed in the
        // finally.
        var xamlRoot = XamlRoot;
        xamlRoot.Changed += session.RootChanged;
        var timer = session.timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        view.FilterChanged += session.FilterChanged;
        approve.Click += session.ApproveClicked;
        stop.Click += session.StopClicked;
        cancel.Click += session.CancelClicked;
        resubmit.Click += session.ResubmitClicked;
        reuseButton.Click += session.ReuseRecipeClicked;
        refresh.Click += session.RefreshClicked;
        timer.Tick += session.TimerTick;
        view.Retry.Click += session.RetryClicked;
        dialog.PrimaryButtonClick += session.DialogButtonClick;
        dialog.Closing += session.DialogClosing;
        // The first refresh completes before the dialog opens, so it opens with data loaded.
        await session.RefreshAsync(false);
        try
        {
            await dialog.ShowAsync();
        }
        finally
        {
            // Marks the session closed, stops polling and cancels image loads in that order, so
            // late callbacks can see the session is closed.
            session.closed = true;
            timer.Stop();
            imageCts.Cancel();
            xamlRoot.Changed -= session.RootChanged;
        }
        // retry, reuse and garment come from what the session's handlers set; the version is the
        // expectedVersion argument as passed in.
        return (session.retry, session.reuse, session.garment, expectedVersion);
    }
}
