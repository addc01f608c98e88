/*
 * Wires the long-video workspace's controls to the shared Project model and the host. Some
 * handlers change Project directly (identity, background, extra subjects, reference images,
 * segment selection) and report the outcome in FooterStatusText. Others only raise events such as
 * AnalyzeRequested or GenerateRequested for the host to handle. Pointer handlers seek the player
 * from the timeline and resize the preview area through the shared splitter fields. RenderTimeline
 * rebuilds the whole timeline canvas on each call, and size-change handlers re-run height updates
 * and timeline drawing in a fixed order.
 */
#pragma warning disable CS1591

using System;
using Windows.Storage.Pickers;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System.IO;
using System.Linq;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Rectangle = Microsoft.UI.Xaml.Shapes.Rectangle;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl
{
    /// <summary>
    /// Keeps the select-all checkbox in step with segments whose CanSelect is true: unchecked when
    /// none are selected, checked when all are, and null (indeterminate) for a partial selection.
    /// </summary>
    private void UpdateSelectAllSegments()
    {
        // Returns early while the named checkbox element is null.
        if (SelectAllSegments is null) return;
        var selectable = Project.Segments.Where(segment => segment.CanSelect).ToList();
        SelectAllSegments.IsEnabled = selectable.Count > 0;
        // With nothing selectable the box is disabled and forced unchecked, so it never shows a
        // stale tick.
        if (selectable.Count == 0)
        {
            SelectAllSegments.IsChecked = false;
            return;
        }
        var selected = selectable.Count(segment => segment.IsSelected);
        // Example: 3 selectable segments with 1 selected gives null; with 3 selected it gives
        // true; with 0 it gives false.
        SelectAllSegments.IsChecked = selected == 0 ? false : selected == selectable.Count ? true : null;
    }

    private void OnSelectAllSegments(object sender, RoutedEventArgs e)
    {
        var selectable = Project.Segments.Where(segment => segment.CanSelect).ToList();
        if (selectable.Count == 0) return;
        // If every selectable segment is already selected, all are cleared; otherwise all are
        // selected, so a partial selection becomes a full one.
        var everyoneSelected = selectable.All(segment => segment.IsSelected);
        foreach (var segment in selectable) segment.IsSelected = !everyoneSelected;
        // Re-derives the checkbox state from the segments after the toggle, rather than trusting
        // the state left by the click.
        UpdateSelectAllSegments();
    }

    private void OnSelectImage(object sender, RoutedEventArgs e)
    {
        // The clicked element's Tag carries the bound tile; a click from any other kind of element
        // is ignored.
        if ((sender as FrameworkElement)?.Tag is not LongVideoImageTile image) return;
        Project.SelectedImage = image;
        FooterStatusText.Text = $"当前预览：{image.FileName}";
    }

    private void OnRemoveImage(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not LongVideoImageTile image) return;
        Project.RemoveImage(image);
        // Images.Count is read after RemoveImage, so the message shows the number left.
        FooterStatusText.Text = $"已移除 {image.FileName}，剩余 {Project.Images.Count} 张参考图。";
    }

    private async void OnPickIdentityFile(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only one image is asked for; the result carries both accepted Paths and Problems
            // that explain rejected picks.
            var picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, single: true);
            if (picked.Paths.Count == 0)
            {
                // An empty pick shows the Problems if there are any, otherwise a plain "no image
                // chosen" message.
                FooterStatusText.Text = picked.Problems.Count > 0
                    ? "出镜人物没有选上：" + string.Join("；", picked.Problems)
                    : "没有选择图片。";
                return;
            }
            // Only the first path is used, and the file name becomes the identity label.
            var path = picked.Paths[0];
            Project.SetIdentity(path, Path.GetFileName(path));
            FooterStatusText.Text = "出镜人物已指定（文件夹）：全片沿用同一个身份。";
            // Problems are still appended after a successful pick, so warnings are not lost.
            if (picked.Problems.Count > 0) FooterStatusText.Text += " " + string.Join("；", picked.Problems);
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = "选择出镜人物失败：" + ex.Message;
        }
    }

    private async void OnAddSubject(object sender, RoutedEventArgs e)
    {
        try
        {
            // Passing null asks for a new subject; a null result leaves the project unchanged.
            var created = await EditSubjectAsync(null);
            if (created is null) return;
            Project.AddSubject(created);
            FooterStatusText.Text = $"已添加额外角色「{created.DisplayLabel}」，将作为独立主体参与生成。";
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = "添加额外角色失败：" + ex.Message;
        }
    }

    private async void OnEditSubject(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not LongVideoSubjectItem subject) return;
        try
        {
            var edited = await EditSubjectAsync(subject);
            if (edited is null) return;
            // Project is given no new object here; RefreshSubjects is called so the subject list
            // reflects the edit.
            Project.RefreshSubjects();
            FooterStatusText.Text = $"已更新额外角色「{edited.DisplayLabel}」。";
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = "编辑额外角色失败：" + ex.Message;
        }
    }

    private void OnRemoveSubject(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not LongVideoSubjectItem subject) return;
        Project.RemoveSubject(subject);
        FooterStatusText.Text = $"已移除额外角色「{subject.DisplayLabel}」。";
    }

    private async void OnPickIdentityFromLibrary(object sender, RoutedEventArgs e)
    {
        try
        {
            var picked = await Pages.ModelLibraryPage.PickIdentityAsync(XamlRoot);
            if (picked is null) return;
            // A picked look takes precedence over a model; a blank ModelName falls back to a
            // generic label.
            if (picked.Look is { } look)
            {
                Project.SetIdentity(look.Path, string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : look.ModelName + " · 妆发图");
                FooterStatusText.Text = "出镜人物已指定：全片沿用同一个身份。";
                return;
            }

            var model = picked.Model;
            // With neither a look nor a model, nothing is changed.
            if (model is null) return;
            // A six-view pick uses its path as is; any other pick is resolved through
            // ResolveForAppAsync, which cannot be cancelled from here.
            var path = picked.SixView ? picked.Path : await ModelLibraryIdentity.ResolveForAppAsync(model, picked.Path, System.Threading.CancellationToken.None);
            Project.SetIdentity(path, model.Name);
            FooterStatusText.Text = "出镜人物已指定：全片沿用同一个身份。";
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = "选择出镜模特失败：" + ex.Message;
        }
    }

    /// <summary>清除出镜人物。</summary>
    private void OnClearIdentity(object sender, RoutedEventArgs e)
    {
        Project.ClearIdentity();
        FooterStatusText.Text = "已清除出镜人物，将由分析从素材池识别。";
    }

    /// <summary>选择背景图。</summary>
    private async void OnPickBackground(object sender, RoutedEventArgs e)
    {
        try
        {
            // Plain picker without problem reporting; an empty pick changes nothing, and only the
            // first path is used.
            var paths = await FilePickerHelpers.PickImagesAsync(App.MainWindowHandle);
            if (paths.Count == 0) return;
            Project.SetBackground(paths[0]);
            FooterStatusText.Text = "已选择背景图：生成时会把参考视频背景替换成这张图。";
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = "选择背景图失败：" + ex.Message;
        }
    }

    private void OnClearBackground(object sender, RoutedEventArgs e)
    {
        Project.ClearBackground();
        FooterStatusText.Text = "已清除背景图，生成时保留参考视频原场景。";
    }

    /// <summary>
    /// These handlers only forward to host events; with no subscriber the null-conditional call
    /// does nothing.
    /// </summary>
    private void OnConfigureAccessories(object sender, RoutedEventArgs e) { ConfigureAccessoriesRequested?.Invoke(this, EventArgs.Empty); }

    private void OnPickCatalogImages(object sender, RoutedEventArgs e) { CatalogImagesRequested?.Invoke(this, EventArgs.Empty); }

    private void OnPickAccessoryCenter(object sender, RoutedEventArgs e) { AccessoryCenterRequested?.Invoke(this, EventArgs.Empty); }

    private void OnAnalyze(object sender, RoutedEventArgs e) { AnalyzeRequested?.Invoke(this, EventArgs.Empty); }

    private void OnLoadLastAnalysis(object sender, RoutedEventArgs e) { LoadLastAnalysisRequested?.Invoke(this, EventArgs.Empty); }

    private void OnGenerate(object sender, RoutedEventArgs e) { GenerateRequested?.Invoke(this, EventArgs.Empty); }

    private void OnRetrySegment(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not LongVideoSegmentItem item) return;
        // The host receives the segment's Index, not the item itself.
        RetrySegmentRequested?.Invoke(this, item.Index);
    }

    private void OnRegenerateSegment(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not LongVideoSegmentItem item) return;
        RegenerateSegmentRequested?.Invoke(this, item.Index);
    }

    private void OnPlayFinalOutput(object sender, RoutedEventArgs e)
    {
        var path = Project.FinalOutputPath;
        // A blank or missing output file is ignored without a status message.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
        // The preview task is discarded, so the handler returns without awaiting it.
        _ = ShowVideoPreviewAsync(path, "完整长视频");
    }

    private void OnRebuildFinalOutput(object sender, RoutedEventArgs e) { RebuildFinalRequested?.Invoke(this, EventArgs.Empty); }

    private void OnEditNarration(object sender, RoutedEventArgs e)
    {
        // Does nothing unless the project currently allows editing narration.
        if (!Project.CanEditNarration) return;
        NarrationRequested?.Invoke(this, EventArgs.Empty);
    }

    private void OnTimelineSizeChanged(object sender, SizeChangedEventArgs e) { RenderTimeline(); }

    private void OnTimelinePointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (Player is not { } player) return;
        var duration = Project.ReferenceDuration;
        if (duration <= TimeSpan.Zero) return;
        // The track is inset 10 px on each side, matching RenderTimeline. Example: ActualWidth 420
        // gives width 400; a click at x = 210 gives ratio 0.5, which seeks to 30 s of a 60 s
        // reference.
        var width = TimelineCanvas.ActualWidth - 20;
        if (width <= 0) return;
        // Clamping keeps clicks in the margins pinned to the start or the end.
        var ratio = Math.Clamp((e.GetCurrentPoint(TimelineCanvas).Position.X - 10) / width, 0, 1);
        player.PlaybackSession.Position = TimeSpan.FromSeconds(duration.TotalSeconds * ratio);
        UpdatePlayhead();
        // The playhead and segment context are refreshed at once, without waiting for the player's
        // position to be polled.
        UpdateSegmentContext();
    }

    private void OnCenterScrollSizeChanged(object sender, SizeChangedEventArgs e) { UpdateCenterColumnHeight(); }

    private void UpdateCenterColumnHeight()
    {
        if (CenterScroll is null || CenterColumn is null || CenterScroll.ActualHeight <= 0) return;
        // The column fills the scroll viewer but never drops below the preview height plus 306.
        // Example: viewport 800 and preview 180 give max(798, 486) = 798.
        var fill = Math.Max(CenterScroll.ActualHeight - 2, ReferencePreviewBorder.Height + 306);
        // The 0.5 tolerance skips setting an almost equal height, which would start another layout
        // pass.
        if (Math.Abs(CenterColumn.Height - fill) > 0.5) CenterColumn.Height = fill;
    }

    private void OnWorkspaceSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (e.NewSize.Height <= 0) return;
        // In manual mode the user's height is only re-clamped to the new maximum. Otherwise it is
        // 20% of the new height within 120–220; for example, 900 gives 180 and 500 gives 100,
        // raised to 120.
        ReferencePreviewBorder.Height = _manualPreviewHeight
            ? Math.Clamp(ReferencePreviewBorder.Height, 120, MaxPreviewHeight())
            : Math.Clamp(Math.Round(e.NewSize.Height * 0.2), 120, 220);
        // The order matters: panels follow the preview height, the center column depends on it,
        // and the timeline redraws last.
        UpdatePreviewPanelsHeight();
        UpdateCenterColumnHeight();
        RenderTimeline();
    }

    /// <summary>
    /// At least 160, so the clamp maximum always stays above the 120 minimum even in a short
    /// control.
    /// </summary>
    private double MaxPreviewHeight() => Math.Max(160, ActualHeight - 300);

    private void UpdatePreviewPanelsHeight()
    {
        if (PreviewPanels is null) return;
        PreviewPanels.Height = ReferencePreviewBorder.Height;
    }

    private void OnPreviewSplitterPressed(object sender, PointerRoutedEventArgs e)
    {
        // Pressing the splitter switches to manual mode, so later window resizes keep the dragged
        // height.
        _manualPreviewHeight = true;
        _splitterDragging = true;
        _splitterStartY = e.GetCurrentPoint(this).Position.Y;
        _splitterStartHeight = ReferencePreviewBorder.Height;
        // Pointer capture keeps move events arriving after the pointer leaves the thin splitter.
        PreviewSplitter.CapturePointer(e.Pointer);
        e.Handled = true;
    }

    private void OnPreviewSplitterMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!_splitterDragging) return;
        var point = e.GetCurrentPoint(this).Position;
        // Height is computed from the drag start, not step by step, so rounding errors don't
        // accumulate. Example: start height 180, moved down 50 px, gives 230 if within the
        // maximum.
        ReferencePreviewBorder.Height = Math.Clamp(
            _splitterStartHeight + (point.Y - _splitterStartY),
            120, MaxPreviewHeight());
        UpdatePreviewPanelsHeight();
        UpdateCenterColumnHeight();
        e.Handled = true;
    }

    private void OnPreviewSplitterReleased(object sender, PointerRoutedEventArgs e)
    {
        if (!_splitterDragging) return;
        _splitterDragging = false;
        // Capture is released only for a drag this control started.
        PreviewSplitter.ReleasePointerCapture(e.Pointer);
        e.Handled = true;
    }

    /// <summary>
    /// Losing capture, for example to another element, ends the drag without touching the height.
    /// </summary>
    private void OnPreviewSplitterCaptureLost(object sender, PointerRoutedEventArgs e) { _splitterDragging = false; }

    private void OnPreviewSplitterDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // A double tap returns to automatic sizing with the same 20% rule used on resize.
        _manualPreviewHeight = false;
        ReferencePreviewBorder.Height = Math.Clamp(Math.Round(ActualHeight * 0.2), 120, 220);
        UpdatePreviewPanelsHeight();
        UpdateCenterColumnHeight();
        e.Handled = true;
    }

    private void RenderTimeline()
    {
        // The playhead fields are nulled with the canvas children, so code that uses them sees no
        // stale elements when drawing stops early.
        TimelineCanvas.Children.Clear();
        _playhead = null;
        _playheadTimeLabel = null;
        _playheadTimeText = null;
        var width = TimelineCanvas.ActualWidth;
        var height = TimelineCanvas.ActualHeight;
        // Below 60×40 the canvas is left empty.
        if (width < 60 || height < 40) return;

        // Each theme brush falls back to a fixed color when the resource is not found.
        var muted = ThemeBrush("TextTertiaryOnGlassBrush", Windows.UI.Color.FromArgb(255, 0x71, 0x76, 0x7F));
        var text = ThemeBrush("TextPrimaryOnGlassBrush", Windows.UI.Color.FromArgb(255, 0xF2, 0xF3, 0xF5));
        var stroke = ThemeBrush("StrokeStrongBrush", Windows.UI.Color.FromArgb(0x2E, 0xFF, 0xFF, 0xFF));
        var accent = ThemeBrush("BrandAccentBrush", Windows.UI.Color.FromArgb(255, 0xB7, 0xA6, 0xF9));
        var duration = Project.ReferenceDuration;
        if (duration <= TimeSpan.Zero)
        {
            AddCenteredTimelineText("选择参考视频后显示时间轴", width, height, muted);
            return;
        }

        var trackWidth = Math.Max(40, width - 20);
        var seconds = duration.TotalSeconds;
        // Tick spacing grows with length. Example: 45 s falls in the ≤75 band, giving 5 s ticks at
        // 0, 5, …, 45.
        var interval = seconds <= 12 ? 1 : seconds <= 30 ? 2 : seconds <= 75 ? 5 : seconds <= 180 ? 10 : seconds <= 600 ? 30 : 60;
        var trackTop = 34.0;
        // Space is reserved below the track for a 42 px row and a 64 px row plus gaps, and the
        // rest is clamped to 26–40. Example: height 200 leaves 44, capped at 40.
        var trackHeight = Math.Clamp(height - trackTop - 42 - 6 - 64 - 6 - 4, 26, 40);
        var generationCardTop = trackTop + trackHeight + 6;
        var generationCardBottom = generationCardTop + 42.0 + 6;
        // Track geometry is kept in fields for use outside this drawing pass.
        _timelineTrackTop = trackTop;
        _timelineTrackHeight = trackHeight;

        // The 0.001 slack keeps the final tick at exactly the duration despite floating-point
        // accumulation.
        for (var second = 0.0; second <= seconds + 0.001; second += interval)
        {
            var x = 10 + trackWidth * (second / seconds);
            var tick = new Rectangle { Width = 1, Height = 7, Fill = stroke, IsHitTestVisible = false };
            Canvas.SetLeft(tick, x);
            Canvas.SetTop(tick, 22);
            TimelineCanvas.Children.Add(tick);

            var label = new TextBlock { Text = FormatTime(second), FontSize = 10, Foreground = muted, IsHitTestVisible = false };
            label.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            // Labels are centered on their tick but clamped to stay inside the canvas.
            Canvas.SetLeft(label, Math.Clamp(x - label.DesiredSize.Width / 2, 0, Math.Max(0, width - label.DesiredSize.Width)));
            Canvas.SetTop(label, 3);
            TimelineCanvas.Children.Add(label);
        }

        if (Project.Segments.Count > 0)
        {
            foreach (var s in Project.Segments)
            {
                // Segments are clipped to the reference length; empty or inverted spans are
                // skipped.
                var start = Math.Clamp(s.Start, 0, seconds);
                var end = Math.Clamp(s.End, 0, seconds);
                if (end <= start) continue;

                // "bridge" and "intro_live" segments get the neutral glass style, and all other
                // types get the accent style.
                var source = s.Type is "bridge" or "intro_live";
                var card = new Border
                {
                    Width = Math.Max(8, trackWidth * ((end - start) / seconds) - 2),
                    Height = trackHeight,
                    CornerRadius = new CornerRadius(8),
                    Background = source
                        ? ThemeBrush("SurfaceGlassBrush", Windows.UI.Color.FromArgb(18, 255, 255, 255))
                        : ThemeBrush("SurfaceAccentSoftBrush", Windows.UI.Color.FromArgb(51, 156, 141, 246)),
                    BorderBrush = source
                        ? ThemeBrush("StrokeGlassBrush", Windows.UI.Color.FromArgb(18, 255, 255, 255))
                        : ThemeBrush("StrokeAccentBrush", Windows.UI.Color.FromArgb(179, 156, 141, 246)),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(8, 0, 8, 0),
                    IsHitTestVisible = false,
                    Child = new TextBlock
                    {
                        Text = $"{s.Look} · {s.GenerateSeconds:0.#}s",
                        FontSize = 11,
                        Foreground = text,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                };
                var left = 10 + trackWidth * (start / seconds);
                // Same width formula as the card: 2 px is taken off for a gap, with an 8 px
                // minimum so short segments stay visible.
                var cardWidth = Math.Max(8, trackWidth * ((end - start) / seconds) - 2);
                Canvas.SetLeft(card, left);
                Canvas.SetTop(card, trackTop);
                TimelineCanvas.Children.Add(card);
                // The two rows below the track are aligned to this card's left edge and width.
                AddSegmentThumbnail(s, left, cardWidth, generationCardTop, muted);
                AddSegmentGeneratedCard(s, left, cardWidth, generationCardBottom, muted);
            }
        }
        else
        {
            // With no segments, one card spans the whole track and shows the total length.
            var card = new Border
            {
                Width = trackWidth,
                Height = trackHeight,
                CornerRadius = new CornerRadius(8),
                Background = ThemeBrush("SurfaceAccentSoftBrush", Windows.UI.Color.FromArgb(51, 156, 141, 246)),
                BorderBrush = ThemeBrush("StrokeAccentBrush", Windows.UI.Color.FromArgb(179, 156, 141, 246)),
                BorderThickness = new Thickness(1),
                IsHitTestVisible = false,
                Child = new TextBlock { Text = "参考片 · " + FormatTime(seconds), FontSize = 12, Foreground = text, Margin = new Thickness(12, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center },
            };
            Canvas.SetLeft(card, 10);
            Canvas.SetTop(card, trackTop);
            TimelineCanvas.Children.Add(card);
        }

        // Drag handles appear only for an editable plan with at least two segments, one at each
        // later segment's Start.
        if (Project.HasPlan && Project.CanEditSegments && Project.Segments.Count > 1)
        {
            for (var i = 1; i < Project.Segments.Count; i++)
            {
                var x = 10 + trackWidth * (Project.Segments[i].Start / seconds);
                var boundary = new Border
                {
                    Width = 10,
                    Height = trackHeight + 6,
                    CornerRadius = new CornerRadius(5),
                    Background = accent,
                    Opacity = 0.78,
                    Tag = i,
                    IsHitTestVisible = true,
                };
                ToolTipService.SetToolTip(boundary, "拖动裁切边界；右键分段可合并同 look");
                boundary.PointerPressed += OnBoundaryPointerPressed;
                boundary.PointerMoved += OnBoundaryPointerMoved;
                boundary.PointerReleased += OnBoundaryPointerReleased;
                boundary.PointerCaptureLost += OnBoundaryPointerCaptureLost;
                // Offsetting by half the 10 px width centers the handle on the boundary, and
                // z-index 30 keeps it above the cards.
                Canvas.SetLeft(boundary, x - 5);
                Canvas.SetTop(boundary, trackTop - 3);
                Canvas.SetZIndex(boundary, 30);
                TimelineCanvas.Children.Add(boundary);
            }
        }

        // The playhead is created without a left position; UpdatePlayhead places it and the time
        // label.
        _playhead = new Rectangle
        {
            Width = 2,
            Height = trackHeight + 10,
            Fill = accent,
            RadiusX = 1,
            RadiusY = 1,
            IsHitTestVisible = false,
        };
        Canvas.SetTop(_playhead, trackTop - 5);
        TimelineCanvas.Children.Add(_playhead);
        _playheadTimeText = new TextBlock { Text = "00:00.00", FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = text, IsHitTestVisible = false };
        _playheadTimeLabel = new Border
        {
            Background = ThemeBrush("SurfaceGlassBrush", Windows.UI.Color.FromArgb(230, 32, 32, 36)),
            BorderBrush = ThemeBrush("StrokeAccentBrush", Windows.UI.Color.FromArgb(153, 156, 141, 246)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(5, 1, 5, 1),
            Child = _playheadTimeText,
            IsHitTestVisible = false,
        };
        Canvas.SetZIndex(_playheadTimeLabel, 20);
        Canvas.SetTop(_playheadTimeLabel, 16);
        TimelineCanvas.Children.Add(_playheadTimeLabel);
        UpdatePlayhead();
        // Action buttons are refreshed after each full redraw.
        UpdateActionButtons();
    }
}
