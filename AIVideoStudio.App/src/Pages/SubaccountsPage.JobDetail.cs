/*
 * Builds the job detail pane of the subaccounts page from the view model's current Detail: a
 * header with status and menu, metadata lines, input and output asset cards, billing and sync
 * lines, and, in global-task mode, the upstream prompts. RenderJobDetail skips the rebuild when
 * the serialized detail has not changed, and keeps the scroll position when the same account and
 * job are drawn again. MediaCard builds each asset tile and sizes its frame from the loaded
 * poster's aspect ratio. Its preview and download actions are enabled only when the asset status
 * is "ready". Prompt expanders remember whether they are open through _expandedPrompts, so that
 * state survives a rebuild.
 */
using System.Text.Json;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Colors = Microsoft.UI.Colors;

namespace AIVideoStudio.App.Pages;

public sealed partial class SubaccountsPage
{
    /// <summary>
    /// Rebuilds JobDetailPanel from scratch on each real change, so it is safe to call repeatedly,
    /// for example from the refresh menu item after a reload.
    /// </summary>
    private void RenderJobDetail()
    {
        // The JSON of the whole detail acts as a change signature. If the data is identical,
        // nothing is cleared or rebuilt, and the scroll position and open expanders stay
        // untouched.
        var signature = JsonSerializer.Serialize(_model.Detail);
        if (_detailSignature == signature) return;
        _detailSignature = signature;
        // The identity key joins AccountId and JobId, for example "7|abc". A null detail gives an
        // empty key.
        var detailKey = _model.Detail is { } current
            ? $"{current.AccountId}|{current.JobId}"
            : "";
        var detailIdentityChanged = detailKey != _detailRenderedKey;
        // Switching to another job scrolls to the top. Re-rendering the same job after its data
        // changed keeps the reader's current offset.
        var preservedOffset = detailIdentityChanged ? 0 : JobDetailScroll.VerticalOffset;
        _detailRenderedKey = detailKey;
        JobDetailPanel.Children.Clear();
        var job = _model.Detail;
        // The signature is already stored, so later calls with the same null detail return early
        // and leave this placeholder in place.
        if (job == null)
        {
            JobDetailPanel.Children.Add(Text("选择任务查看详情", 20, Muted));
            return;
        }

        // The title takes the star column and shrinks or wraps first. The status badge and menu
        // button get the two auto-sized columns.
        var header = new Grid { ColumnSpacing = 12 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (var column = 0; column < 2; column++)
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Cell(header, Text(job.Title, 23, bold: true), 0);
        Cell(header, Badge(JobStatus(job.Status), Complete(job.Status)), 1);
        var moreButton = new Button { Content = new FontIcon { Glyph = "\uE712", FontSize = 17 }, Style = (Style)Resources["Link"] };
        var more = new MenuFlyout();
        var refresh = new MenuFlyoutItem { Text = "刷新任务详情" };
        // Passes true to LoadDetailAsync, then re-renders. The signature check means the panel
        // only rebuilds if the reload actually changed the data.
        refresh.Click += async (_, _) => { await _model.LoadDetailAsync(job, true); RenderJobDetail(); };
        more.Items.Add(refresh);
        var archive = new MenuFlyoutItem { Text = "归档 / 重试素材" };
        archive.Click += async (_, _) => await _model.ArchiveAsync(job);
        more.Items.Add(archive);
        moreButton.Flyout = more;
        Cell(header, moreButton, 2);
        JobDetailPanel.Children.Add(header);

        // In global-task mode the owner comes from the job itself. Otherwise it is the selected
        // subaccount's name, which can be empty when nothing is selected.
        JobDetailPanel.Children.Add(Text($"{(_model.GlobalTasks ? JobOwner(job) : _model.Selected?.Data.Name)}  ·  {Kind(job.TaskKind)}  ·  {JobStatus(job.Status)}", 12, Muted));
        JobDetailPanel.Children.Add(Divider());
        JobDetailPanel.Children.Add(DetailLine("创建时间", SubaccountManagementViewModel.Time(job.CreatedAt)));
        JobDetailPanel.Children.Add(DetailLine("任务类型", Kind(job.TaskKind)));
        JobDetailPanel.Children.Add(new TextBlock { Text = $"任务 ID  {job.JobId}", IsTextSelectionEnabled = true, TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = Muted });
        if (!string.IsNullOrWhiteSpace(job.Error))
        {
            var error = Text($"错误：{job.Error}", 12, Red);
            error.TextWrapping = TextWrapping.Wrap;
            error.IsTextSelectionEnabled = true;
            JobDetailPanel.Children.Add(error);
        }
        // Only an absolute URI becomes a link. Relative or malformed references are left out
        // without any message.
        if (!string.IsNullOrWhiteSpace(job.DiagnosticRef) &&
            Uri.TryCreate(job.DiagnosticRef, UriKind.Absolute, out var diag))
            JobDetailPanel.Children.Add(new HyperlinkButton
            {
                Content = "查看任务诊断日志",
                NavigateUri = diag,
                FontSize = 12,
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Left
            });

        // Ordering by the bool places non-video inputs before videos, while keeping the original
        // order inside each group.
        var inputs = job.Assets.Where(a => !IsOutput(a)).OrderBy(a => a.Kind == "video").ToList();
        var results = job.Assets.Where(IsOutput).ToList();
        JobDetailPanel.Children.Add(Text("输入素材", 16, bold: true));
        // With no input cards, the message tells apart a job that never had material references
        // from one whose materials are not archived yet.
        if (inputs.Count == 0)
            JobDetailPanel.Children.Add(Text(job.MaterialRefs.Count == 0 ? "此任务没有输入素材。" : "素材待归档，归档后可查看。", 12, Muted));
        else
        {
            // The width cap fits exactly three 112-wide cards plus two 10-wide gaps, which is 356.
            var inputWrap = new Grid { ColumnSpacing = 10, MaxWidth = 112 * 3 + 10 * 2, HorizontalAlignment = HorizontalAlignment.Left };
            for (var column = 0; column < 3; column++) inputWrap.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (var index = 0; index < inputs.Count; index++)
            {
                // A new auto row starts at every third input. For example, index 4 lands in row 1,
                // column 1.
                if (index % 3 == 0) inputWrap.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var frame = MediaCard(inputs[index]);
                Grid.SetColumn(frame, index % 3); Grid.SetRow(frame, index / 3);
                inputWrap.Children.Add(frame);
            }
            JobDetailPanel.Children.Add(inputWrap);
        }
        JobDetailPanel.Children.Add(Text("生成结果", 16, bold: true));
        if (results.Count == 0) JobDetailPanel.Children.Add(Text("生成结果待归档。", 12, Muted));
        foreach (var asset in results) JobDetailPanel.Children.Add(MediaCard(asset, true));
        // The archive/retry link appears when there are no assets at all, or when any asset is not
        // yet "ready".
        if (job.Assets.Count == 0 || job.Assets.Any(a => a.Status != "ready"))
            JobDetailPanel.Children.Add(Link("归档 / 重试素材", async (_, _) => await _model.ArchiveAsync(job)));
        JobDetailPanel.Children.Add(Divider());
        JobDetailPanel.Children.Add(DetailLine("明细", $"已扣费  ¥{Money(job.BilledCent)}  ·  完成于 {(job.CompletedAt is null ? "—" : SubaccountManagementViewModel.Time(job.CompletedAt.Value))}"));
        // An UpdatedAt of zero or less is treated as never synced.
        JobDetailPanel.Children.Add(DetailLine("最后同步", job.UpdatedAt <= 0 ? "等待同步" : $"已同步 {SubaccountManagementViewModel.Time(job.UpdatedAt)}"));
        if (_model.GlobalTasks)
        {
            JobDetailPanel.Children.Add(Divider());
            JobDetailPanel.Children.Add(Text("发送给上游的提示词", 16, bold: true));
            if (job.UpstreamPrompts.Count == 0) JobDetailPanel.Children.Add(Text("此任务暂无已保存的上游提示词。", 12, Muted));
            foreach (var record in job.UpstreamPrompts)
            {
                var bodyChildren = new StackPanel { Spacing = 10 };
                if (!string.IsNullOrWhiteSpace(record.TaskId))
                    bodyChildren.Children.Add(new TextBlock { Text = "上游任务 ID：" + record.TaskId, FontSize = 12, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true });
                var copy = new Button { Content = "复制提示词", HorizontalAlignment = HorizontalAlignment.Left };
                copy.Click += (_, _) =>
                {
                    var package = new DataPackage();
                    package.SetText(record.Prompt);
                    Clipboard.SetContent(package);
                };
                bodyChildren.Children.Add(copy);
                bodyChildren.Children.Add(new TextBlock { Text = record.Prompt, FontSize = 13, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true });
                if (record.Truncated) bodyChildren.Children.Add(Text("历史记录仅保存了部分提示词。", 12, Muted));
                // The key is scoped by detailKey, so expansion state never leaks between jobs.
                // Records that match on task id, creation time and source share one state.
                var expanderKey = $"{detailKey}|{record.TaskId}|{record.CreatedAt}|{record.Source}";
                var expander = new Expander
                {
                    Header = record.Source.Length > 0 ? record.Source : "查看完整提示词",
                    Content = bodyChildren,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    IsExpanded = _expandedPrompts.Contains(expanderKey)
                };
                // Expanding records the key and Collapsed removes it. On the next rebuild,
                // IsExpanded is restored from the set.
                expander.Expanding += (_, _) => _expandedPrompts.Add(expanderKey);
                expander.Collapsed += (_, _) => _expandedPrompts.Remove(expanderKey);
                JobDetailPanel.Children.Add(expander);
            }
        }
        // Layout must run first so the scroll extent reflects the new content. Otherwise
        // ChangeView could clamp the preserved offset to the old or empty extent. The final true
        // disables the scroll animation.
        JobDetailScroll.UpdateLayout();
        JobDetailScroll.ChangeView(null, preservedOffset, null, true);
    }

    /// <summary>
    /// Case-insensitive substring match on Role. For example, "Final Output" or "RESULT_2" both
    /// count as outputs, and everything else counts as an input.
    /// </summary>
    private static bool IsOutput(CloudJobAsset asset) => asset.Role.Contains("生成结果", StringComparison.OrdinalIgnoreCase) ||
        asset.Role.Contains("output", StringComparison.OrdinalIgnoreCase) || asset.Role.Contains("result", StringComparison.OrdinalIgnoreCase);
    private static Border Divider() => new() { Height = 1, Background = Brush("#363C46") };
    /// <summary>
    /// Labels get a fixed 64-wide column so values line up across every detail line. Values wrap
    /// within the star column.
    /// </summary>
    private static Grid DetailLine(string label, string value) { var g = new Grid { ColumnSpacing = 12 }; g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) }); g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); Cell(g, Text(label, 12), 0); var t = Text(value, 12, Muted); t.TextWrapping = TextWrapping.Wrap; Cell(g, t, 1); return g; }
    private FrameworkElement MediaCard(CloudJobAsset asset, bool output = false)
    {
        // Output cards are 240 wide and input cards 112.
        var cardWidth = output ? 240d : 112; var stack = new StackPanel { Spacing = 7, MaxWidth = cardWidth, Margin = new Thickness(0, 0, 0, 8) };
        // The initial heights equal the width divided by the default 0.5625 ratio: 240/0.5625 ≈
        // 427 and 112/0.5625 ≈ 199. SizeChanged then recomputes the height.
        var frame = new Grid { Height = output ? 427 : 199, Background = Brush("#303640"), CornerRadius = new CornerRadius(5) };
        // The kind icon sits beneath the image and shows until a thumbnail is loaded over it.
        frame.Children.Add(new FontIcon { Glyph = asset.Kind == "video" ? "\uE714" : "\uEB9F", Foreground = Muted, FontSize = 26 });
        var image = new Image { Stretch = Stretch.Uniform };
        frame.Children.Add(image);
        // Videos get a centred round 48×48 play button. Images get a transparent button that
        // covers the whole frame. Either one is disabled until the asset is ready.
        var open = new Button { Width = asset.Kind == "video" ? 48 : double.NaN, Height = asset.Kind == "video" ? 48 : double.NaN, HorizontalAlignment = asset.Kind == "video" ? HorizontalAlignment.Center : HorizontalAlignment.Stretch, VerticalAlignment = asset.Kind == "video" ? VerticalAlignment.Center : VerticalAlignment.Stretch, CornerRadius = new CornerRadius(asset.Kind == "video" ? 30 : 5), Background = asset.Kind == "video" ? Brush("#414552") : new SolidColorBrush(Colors.Transparent), BorderThickness = new Thickness(0), Content = asset.Kind == "video" ? new FontIcon { Glyph = "\uE768", FontSize = 18 } : null, IsEnabled = asset.Status == "ready" };
        AutomationProperties.SetName(open, "预览 " + (string.IsNullOrWhiteSpace(asset.FileName) ? asset.Role : asset.FileName));
        if (asset.Kind == "video") open.Click += async (_, _) => await OpenAsset(asset, false);
        else open.AddHandler(UIElement.DoubleTappedEvent, new Microsoft.UI.Xaml.Input.DoubleTappedEventHandler((_, _) => ShowImage(asset.FileName, asset.LocalPath)), true);
        frame.Children.Add(open);
        stack.Children.Add(frame);
        // The duration badge starts collapsed. It becomes visible once the poster opens and
        // LoadDuration has filled in non-empty text.
        if (asset.Kind == "video" && asset.Status == "ready")
        {
            var durationText = Text("", 11);
            var duration = new Border { Child = durationText, Background = Brush("#292C34"), CornerRadius = new CornerRadius(3), Padding = new Thickness(5, 3, 5, 3), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(6), Visibility = Visibility.Collapsed };
            frame.Children.Add(duration);
            LoadDuration(asset, durationText, duration, _generation);
            image.ImageOpened += (_, _) => duration.Visibility = durationText.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        // Holds the last known width/height ratio and is shared by both closures below. It starts
        // as portrait 9:16.
        double aspectRatio = 0.5625;
        frame.SizeChanged += (_, e) =>
        {
            // Prefers the current bitmap's ratio and falls back to the stored one. A NaN, infinite
            // or non-positive result becomes 16:9.
            var aspect = image.Source is BitmapSource bitmap && bitmap.PixelHeight > 0
                ? (double)bitmap.PixelWidth / bitmap.PixelHeight
                : aspectRatio;
            if (double.IsNaN(aspect) || double.IsInfinity(aspect) || aspect <= 0) aspect = 16d / 9d;
            aspectRatio = aspect;
            var width = e.NewSize.Width;
            var maxHeight = output ? 560d : 210d;
            var minHeight = output ? 160d : 36d;
            // Height is the width divided by the aspect, clamped to the card's range. For example,
            // a 240-wide output with a 16:9 poster gives 135, which is raised to the 160 minimum.
            // A 112-wide portrait input gives 199, which stays inside 36 to 210.
            if (!double.IsNaN(width) && !double.IsInfinity(width) && width > 0)
                frame.Height = Math.Max(minHeight, Math.Min(maxHeight, width / aspect));
        };
        // This only records the poster's ratio. The frame height changes on the next SizeChanged,
        // not here.
        image.ImageOpened += (_, _) =>
        {
            if (image.Source is BitmapSource poster && poster.PixelHeight > 0)
                aspectRatio = (double)poster.PixelWidth / poster.PixelHeight;
        };
        // Input cards fall back to a generic caption when Role is blank, choosing a video or
        // material label.
        if (!output) stack.Children.Add(Text(string.IsNullOrWhiteSpace(asset.Role) ? asset.Kind == "video" ? "参考视频" : "所选素材" : asset.Role, 12));
        if (!output)
        {
            var fileName = Text(string.IsNullOrWhiteSpace(asset.FileName) ? "素材" : asset.FileName, 11, Muted); ToolTipService.SetToolTip(fileName, asset.FileName);
            stack.Children.Add(fileName);
            // The overflow menu with preview and download appears only on input cards, in the
            // frame's corner.
            var more = new Button { Content = new FontIcon { Glyph = "\uE712", FontSize = 12 }, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(4), Padding = new Thickness(6), Background = Brush("#303640"), CornerRadius = new CornerRadius(4) };
            ToolTipService.SetToolTip(more, "素材操作");
            var menu = new MenuFlyout();
            var preview = new MenuFlyoutItem { Text = "预览素材", IsEnabled = asset.Status == "ready" };
            preview.Click += async (_, _) => { if (asset.Kind == "video") await OpenAsset(asset, false); else ShowImage(asset.FileName, asset.LocalPath); };
            var download = new MenuFlyoutItem { Text = "下载素材", IsEnabled = asset.Status == "ready" };
            download.Click += async (_, _) => await SaveAsync(asset);
            menu.Items.Add(preview);
            menu.Items.Add(download);
            more.Flyout = menu;
            frame.Children.Add(more);
        }
        // Assets that are not ready show their status plus any error text instead of a thumbnail.
        // Ready assets queue a thumbnail load tagged with the current WorkGeneration.
        if (asset.Status != "ready") { var t = Text($"{SubaccountManagementViewModel.AssetStatus(asset.Status)}{(string.IsNullOrWhiteSpace(asset.Error) ? "" : " · " + asset.Error)}", 11, Muted); t.TextWrapping = TextWrapping.Wrap; stack.Children.Add(t); }
        else QueuePoster(image, token => LoadAssetThumbnail(asset, image, _model.WorkGeneration, token));
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        var preview2 = new Button { Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { new FontIcon { Glyph = "\uE8A7", FontSize = 12 }, Text(output ? asset.Kind == "video" ? "查看成片" : "查看图片" : "预览", 12) } }, Padding = new Thickness(10, 7, 10, 7), IsEnabled = asset.Status == "ready" };
        // Videos always open through OpenAsset. Output images go to the candidate previewer with
        // their ImageAssetIds, and input images open in the single-image viewer.
        preview2.Click += async (_, _) => { if (asset.Kind == "video") await OpenAsset(asset, false); else if (output) PreviewImageCandidates(asset.ImageAssetIds, asset.LocalPath); else ShowImage(asset.FileName, asset.LocalPath); };
        var save = new Button { Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { new FontIcon { Glyph = "\uE896", FontSize = 12 }, Text("下载", 12) } }, Padding = new Thickness(10, 7, 10, 7), IsEnabled = asset.Status == "ready" };
        save.Click += async (_, _) => await SaveAsync(asset);
        actions.Children.Add(preview2); actions.Children.Add(save);
        // The preview and download row is attached only to output cards.
        if (output) stack.Children.Add(actions);
        return stack;
    }
}
