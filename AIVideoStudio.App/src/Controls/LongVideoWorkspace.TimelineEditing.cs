/*
 * Handles interactive editing of the long-video timeline, the two player control bars and the
 * per-segment thumbnail strip. A boundary drag runs in order: pressed creates a guide line and
 * time label on TimelineCanvas and captures the pointer. Moved and released pass the pointer X
 * through UpdateBoundaryDrag, which clamps it and stores _dragBoundarySeconds. Release commits
 * through Project.MoveSegmentBoundary, while release or capture loss removes the overlays through
 * ClearBoundaryDrag. A _dragBoundaryIndex below zero, which ClearBoundaryDrag sets, means no drag
 * is active. Right-click opens a menu of merge, split and delete commands, and the play handlers
 * pause the other player before playing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Media.Playback;
using Windows.Media.Editing;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using WinRT.Interop;
using AIVideoStudio.Core.Services;
using FW = Microsoft.UI.Text.FontWeights;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
    private void OnBoundaryPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Boundary k lies between Segments[k-1] and Segments[k], so only interior boundaries (1 to
        // Count-1) can be dragged; the timeline's start and end cannot.
        if (sender is FrameworkElement marker && marker.Tag is int boundaryIndex && Project.CanEditSegments &&
            boundaryIndex > 0 && boundaryIndex < Project.Segments.Count)
        {
            _dragBoundaryIndex = boundaryIndex;
            // Pausing lets the throttled seeks in UpdateBoundaryDrag show a still frame at the cut
            // point; player exceptions are ignored.
            try { Player?.Pause(); } catch { }

            var accent = ThemeBrush("BrandAccentBrush", Color.FromArgb(255, 183, 166, 249));
            // The guide is 2 px wide and reaches 5 px above and below the track, because its top
            // is trackTop - 5 and its height is the track height + 10.
            _dragGuide = new Microsoft.UI.Xaml.Shapes.Rectangle
            {
                Width = 2,
                Height = _timelineTrackHeight + 10,
                Fill = accent,
                RadiusX = 1,
                RadiusY = 1,
                IsHitTestVisible = false,
            };
            Canvas.SetTop(_dragGuide, _timelineTrackTop - 5);
            // Z-index 40 for the guide and 41 for its label draws both above the timeline content,
            // with the label over the guide.
            Canvas.SetZIndex(_dragGuide, 40);
            TimelineCanvas.Children.Add(_dragGuide);

            _dragTimeText = new TextBlock
            {
                Text = "",
                FontSize = 10,
                FontWeight = FW.SemiBold,
                Foreground = ThemeBrush("TextPrimaryOnGlassBrush", Color.FromArgb(255, 242, 243, 245)),
                IsHitTestVisible = false,
            };
            Canvas.SetTop(_dragTimeText, 16);
            Canvas.SetZIndex(_dragTimeText, 41);
            TimelineCanvas.Children.Add(_dragTimeText);

            // Capture keeps moved and released events coming to this thin marker after the pointer
            // leaves it.
            marker.CapturePointer(e.Pointer);
            // Placing the guide at once means it appears under the pointer before any move event.
            UpdateBoundaryDrag(e.GetCurrentPoint(TimelineCanvas).Position.X);
            e.Handled = true;
        }
    }

    private void OnBoundaryPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_dragBoundaryIndex < 0) return;
        UpdateBoundaryDrag(e.GetCurrentPoint(TimelineCanvas).Position.X);
        e.Handled = true;
    }

    private void OnBoundaryPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (_dragBoundaryIndex < 0) return;
        UpdateBoundaryDrag(e.GetCurrentPoint(TimelineCanvas).Position.X);
        // Index and seconds are copied first because ClearBoundaryDrag resets the index to -1.
        var boundaryIndex = _dragBoundaryIndex;
        var newSeconds = _dragBoundarySeconds;
        ClearBoundaryDrag();
        try { ((FrameworkElement)sender).ReleasePointerCapture(e.Pointer); } catch { }

        // RenderTimeline runs on both branches, since the drag already moved the playhead and its
        // label away from the model's state.
        if (Project.MoveSegmentBoundary(boundaryIndex, newSeconds, out var error))
        {
            FooterStatusText.Text = $"已裁切到 {FormatCursorTime(newSeconds)}。";
            try
            {
                var player = Player;
                // The final seek lands exactly on the committed point, which the 100 ms throttle
                // in UpdateBoundaryDrag may have skipped.
                if (player != null) player.PlaybackSession.Position = TimeSpan.FromSeconds(newSeconds);
            }
            catch { }
            RenderTimeline();
            UpdateSegmentContext();
        }
        else
        {
            FooterStatusText.Text = error;
            RenderTimeline();
        }
        e.Handled = true;
    }

    /// <summary>
    /// Losing capture without a release abandons the drag without calling MoveSegmentBoundary.
    /// </summary>
    private void OnBoundaryPointerCaptureLost(object sender, PointerRoutedEventArgs e)
    {
        if (_dragBoundaryIndex < 0) return;
        ClearBoundaryDrag();
    }

    /// <summary>
    /// The canvas has 10 px padding per side, so seconds = (x - 10) / (width - 20) * total. The
    /// limits keep each neighbour at least 0.5 s and at most 15 s long. Example: left.Start 10,
    /// right.End 32 gives min = max(10.5, 17) = 17 and max = min(31.5, 25) = 25.
    /// </summary>
    private void UpdateBoundaryDrag(double x)
    {
        if (_dragBoundaryIndex < 1 || _dragBoundaryIndex >= Project.Segments.Count) return;
        var innerWidth = TimelineCanvas.ActualWidth - 20;
        var totalSeconds = Project.ReferenceDuration.TotalSeconds;
        if (innerWidth <= 0 || totalSeconds <= 0) return;

        var leftSegment = Project.Segments[_dragBoundaryIndex - 1];
        var rightSegment = Project.Segments[_dragBoundaryIndex];
        var minSeconds = Math.Max(leftSegment.Start + 0.5, rightSegment.End - 15);
        var maxSeconds = Math.Min(rightSegment.End - 0.5, leftSegment.Start + 15);
        // When the two segments span more than 30 s the limits cross, and nothing is updated.
        if (maxSeconds < minSeconds) return;

        // Example: canvas width 620 (inner 600), total 60 s and x 310 give 300/600*60 = 30 s,
        // which is then clamped. positionX maps the clamped value back, so the guide stops at the
        // limit rather than following the pointer.
        var newSeconds = Math.Clamp((x - 10) / innerWidth * totalSeconds, minSeconds, maxSeconds);
        _dragBoundarySeconds = newSeconds;
        var positionX = 10 + innerWidth * (newSeconds / totalSeconds);

        if (_dragGuide != null) Canvas.SetLeft(_dragGuide, positionX);
        if (_dragTimeText != null)
        {
            _dragTimeText.Text = FormatCursorTime(newSeconds);
            _dragTimeText.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            // The label is centred on the guide and kept inside the canvas; Math.Max(0, …) keeps
            // the clamp bounds ordered when the label is wider than the canvas.
            Canvas.SetLeft(_dragTimeText, Math.Clamp(positionX - _dragTimeText.DesiredSize.Width / 2, 0, Math.Max(0, TimelineCanvas.ActualWidth - _dragTimeText.DesiredSize.Width)));
        }
        // The playhead and its label follow the drag the same way, so the preview position and the
        // marker agree.
        if (_playhead != null) Canvas.SetLeft(_playhead, positionX);
        if (_playheadTimeText != null && _playheadTimeLabel != null)
        {
            _playheadTimeText.Text = FormatCursorTime(newSeconds);
            _playheadTimeLabel.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(_playheadTimeLabel, Math.Clamp(positionX - _playheadTimeLabel.DesiredSize.Width / 2, 0, Math.Max(0, TimelineCanvas.ActualWidth - _playheadTimeLabel.DesiredSize.Width)));
        }

        // 预览跟随裁切：暂停时把预览定位到当前裁切点（节流，避免拖动抖动）
        var player = Player;
        // Seeks are throttled to one per 100 ms using Environment.TickCount64.
        if (player != null && Environment.TickCount64 - _lastBoundarySeekTicks >= 100)
        {
            try { player.PlaybackSession.Position = TimeSpan.FromSeconds(newSeconds); } catch { }
            _lastBoundarySeekTicks = Environment.TickCount64;
        }
    }

    /// <summary>
    /// Only removes the overlays and ends the drag state; the caller releases the pointer capture.
    /// </summary>
    private void ClearBoundaryDrag()
    {
        if (_dragGuide != null) TimelineCanvas.Children.Remove(_dragGuide);
        if (_dragTimeText != null) TimelineCanvas.Children.Remove(_dragTimeText);
        _dragGuide = null;
        _dragTimeText = null;
        _dragBoundaryIndex = -1;
    }

    /// <summary>
    /// Uses the same 10 px padding mapping as the drag, but clamps to the whole reference duration.
    /// </summary>
    private void OnTimelineRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (!Project.HasPlan || !Project.CanEditSegments) return;
        var innerWidth = TimelineCanvas.ActualWidth - 20;
        var totalSeconds = Project.ReferenceDuration.TotalSeconds;
        if (innerWidth <= 0 || totalSeconds <= 0) return;

        var point = e.GetPosition(TimelineCanvas);
        var time = Math.Clamp((point.X - 10) / innerWidth * totalSeconds, 0, totalSeconds);
        // Picks the last segment whose Start is at or before the click; a click before the first
        // segment's start gives -1 and no menu.
        var index = Project.Segments.ToList().FindLastIndex(segment => time >= segment.Start);
        if (index < 0) return;

        var menu = new MenuFlyout();
        if (index > 0)
        {
            var mergePrev = new MenuFlyoutItem { Text = "与上一段合并（合并素材并重编译提示词）" };
            // The closures keep the index and time from the right-click. MergeAdjacentSegments
            // takes the left index of a pair, so "previous" passes index - 1 and "next" passes
            // index.
            mergePrev.Click += (_, _) =>
            {
                if (Project.MergeAdjacentSegments(index - 1, out var error))
                {
                    FooterStatusText.Text = "已合并相邻段。";
                    RenderTimeline();
                    UpdateSegmentContext();
                }
                else FooterStatusText.Text = error;
            };
            menu.Items.Add(mergePrev);
        }
        if (index + 1 < Project.Segments.Count)
        {
            var mergeNext = new MenuFlyoutItem { Text = "与下一段合并（合并素材并重编译提示词）" };
            mergeNext.Click += (_, _) =>
            {
                if (Project.MergeAdjacentSegments(index, out var error))
                {
                    FooterStatusText.Text = "已合并相邻段。";
                    RenderTimeline();
                    UpdateSegmentContext();
                }
                else FooterStatusText.Text = error;
            };
            menu.Items.Add(mergeNext);
        }
        // The separator is added only when at least one merge item precedes it.
        if (menu.Items.Count > 0) menu.Items.Add(new MenuFlyoutSeparator());

        // 拆分作用于菜单打开前右键的那一段（菜单弹出后光标已不在时间轴上）
        var splitTarget = Project.Segments[index];
        // Split is disabled for segments shorter than 1 s.
        var split = new MenuFlyoutItem { Text = "在点击处拆分（两段都带本段素材）", IsEnabled = splitTarget.End - splitTarget.Start >= 1 };
        split.Click += (_, _) =>
        {
            if (Project.SplitSegment(index, time, out var error))
            {
                FooterStatusText.Text = "已按时间点拆分。";
                RenderTimeline(); UpdateSegmentContext();
            }
            else FooterStatusText.Text = error;
        };
        menu.Items.Add(split);

        // Delete is disabled when only one segment remains.
        var remove = new MenuFlyoutItem { Text = "删除这一段（这一段不生成）", IsEnabled = Project.Segments.Count > 1 };
        remove.Click += (_, _) =>
        {
            if (Project.DeleteSegment(index, out var error))
            {
                FooterStatusText.Text = "已删除这一段。";
                RenderTimeline();
                UpdateSegmentContext();
            }
            else FooterStatusText.Text = error;
        };
        menu.Items.Add(remove);

        menu.ShowAt(TimelineCanvas, new FlyoutShowOptions { Position = point });
        e.Handled = true;
    }

    /// <summary>
    /// Rebuild needs Count &gt; 0 because All returns true on an empty list; it is enabled only
    /// when every segment has generated video.
    /// </summary>
    private void UpdateActionButtons()
    {
        EditSegmentButton.IsEnabled = _contextSegment != null &&
            _contextSegment.HasGeneratedVideo;
        RebuildFinalButton.IsEnabled = Project.HasPlan &&
            Project.Segments.Count > 0 && Project.Segments.All(segment => segment.HasGeneratedVideo);
        NarrationButton.IsEnabled = Project.CanEditNarration;
    }

    /// <summary>
    /// Each glyph and the time text is assigned only when it differs, which avoids redundant
    /// property changes on repeated refreshes. The final video's duration comes from its own
    /// NaturalDuration.
    /// </summary>
    private void UpdateFinalControls()
    {
        var player = FinalVideoPlayer.MediaPlayer;
        if (player == null) return;

        var session = player.PlaybackSession;
        var playPauseGlyph = session.PlaybackState == MediaPlaybackState.Playing ? "\uE769" : "\uE768";
        if (FinalPlayPauseIcon.Glyph != playPauseGlyph) FinalPlayPauseIcon.Glyph = playPauseGlyph;
        var muteGlyph = player.IsMuted ? "\uE74F" : "\uE767";
        if (FinalMuteIcon.Glyph != muteGlyph) FinalMuteIcon.Glyph = muteGlyph;

        var time = $"{FormatTime(session.Position.TotalSeconds)} / {FormatTime(session.NaturalDuration.TotalSeconds)}";
        if (FinalTimeText.Text != time) FinalTimeText.Text = time;
    }

    /// <summary>
    /// The preview player is paused before the final one plays, so the two never play together from
    /// these buttons.
    /// </summary>
    private void OnFinalPlayPause(object sender, RoutedEventArgs e)
    {
        var player = FinalVideoPlayer.MediaPlayer;
        if (player == null) return;
        if (player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing) player.Pause();
        else
        {
            Player?.Pause();
            player.Play();
        }
        UpdateFinalControls();
    }

    private void OnFinalMute(object sender, RoutedEventArgs e)
    {
        var player = FinalVideoPlayer.MediaPlayer;
        if (player == null) return;
        player.IsMuted = !player.IsMuted;
        UpdateFinalControls();
    }

    /// <summary>
    /// Mirrors OnFinalPlayPause, pausing the final player before the preview plays.
    /// </summary>
    private void OnPreviewPlayPause(object sender, RoutedEventArgs e)
    {
        var player = Player;
        if (player == null) return;
        if (player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing) player.Pause();
        else
        {
            FinalVideoPlayer.MediaPlayer?.Pause();
            player.Play();
        }
        UpdatePreviewControls();
    }

    private void OnPreviewMute(object sender, RoutedEventArgs e)
    {
        var player = Player;
        if (player == null) return;
        player.IsMuted = !player.IsMuted;
        UpdatePreviewControls();
    }

    private void OnPreviewFullscreen(object sender, RoutedEventArgs e)
    {
        var path = Project.ReferenceVideoPath;
        if (string.IsNullOrWhiteSpace(path)) return;
        // Window size is the viewport minus a margin, clamped to 640–1100 by 360–680. Without a
        // XamlRoot it assumes 1400×900, giving 1320→1100 wide and 760→680 high.
        var width = (int)Math.Max(640, Math.Min(1100, (XamlRoot?.Size.Width ?? 1400) - 80));
        var height = (int)Math.Max(360, Math.Min(680, (XamlRoot?.Size.Height ?? 900) - 140));
        MainWindow.OpenVideoWindow(path, "参考视频", width, height);
    }

    /// <summary>
    /// Unlike the final bar, the total time comes from Project.ReferenceDuration instead of the
    /// session's NaturalDuration.
    /// </summary>
    private void UpdatePreviewControls()
    {
        var player = Player;
        if (player == null) return;
        var playPauseGlyph = player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing ? "\uE769" : "\uE768";
        if (PreviewPlayPauseIcon.Glyph != playPauseGlyph) PreviewPlayPauseIcon.Glyph = playPauseGlyph;
        var muteGlyph = player.IsMuted ? "\uE74F" : "\uE767";
        if (PreviewMuteIcon.Glyph != muteGlyph) PreviewMuteIcon.Glyph = muteGlyph;
        var time = $"{FormatTime(player.PlaybackSession.Position.TotalSeconds)} / {FormatTime(Project.ReferenceDuration.TotalSeconds)}";
        if (PreviewTimeText.Text != time) PreviewTimeText.Text = time;
    }

    private void AddSegmentThumbnail(LongVideoSegmentItem segment, double left, double segmentWidth, double top, Brush secondary)
    {
        // Project images are the supplied paths that exist on disk, with duplicates removed
        // case-insensitively; when there are none, the look image is used instead.
        var projectImages = segment.SuppliedImagePaths
            .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var look = projectImages.FirstOrDefault() ?? segment.LookImagePath;
        var identity = segment.IdentityImagePath;

        var subjects = LongVideoSubjectRouting.ActiveForSegment(Project.Subjects.Select(x => x.ToModel()), segment.Index);
        // A segment with no look, no identity and no subject images keeps its plain placeholder.
        if (string.IsNullOrWhiteSpace(look) && string.IsNullOrWhiteSpace(identity)
            && subjects.All(subject => subject.ImagePaths.Count == 0))
        {
            // 无任何素材且无身份：保持原视频占位
            return;
        }

        const double thumbH = 42;
        // Example: a 70 px segment gives thumbW 68, which allows 2 thumbnails; 88 px or more
        // allows 3, and below 62 allows 1.
        var thumbW = Math.Max(34, Math.Min(96, segmentWidth - 2));
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
        var maxThumbs = thumbW >= 88 ? 3 : thumbW >= 62 ? 2 : 1;

        // Adds a 42 px square thumbnail with a role caption. Missing files are skipped once the
        // strip is full. Exceptions while building the image are ignored, so a bad file only drops
        // its own thumbnail.
        void Add(string path, string role)
        {
            if (panel.Children.Count >= maxThumbs || !File.Exists(path)) return;
            try
            {
                panel.Children.Add(new Border
                {
                    Width = thumbH, Height = thumbH,
                    CornerRadius = new CornerRadius(4), Background = secondary,
                    BorderBrush = ThemeBrush("StrokeGlassBrush", Color.FromArgb(18, 255, 255, 255)), BorderThickness = new Thickness(1),
                    Child = new Grid
                    {
                        Children =
                        {
                            new Image { Source = new BitmapImage(new Uri(path)), Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill },
                            new Border
                            {
                                Background = ThemeBrush("ImageFooterBrush", Color.FromArgb(166, 18, 19, 22)),
                                Padding = new Thickness(1), VerticalAlignment = VerticalAlignment.Bottom,
                                Child = new TextBlock { Text = role, FontSize = 7.5, FontWeight = FW.SemiBold, Foreground = ThemeBrush("TextPrimaryOnGlassBrush", Color.FromArgb(255, 242, 243, 245)), HorizontalAlignment = HorizontalAlignment.Center }
                            }
                        }
                    }
                });
            }
            catch { }
        }

        // File.Exists in Add rejects a null or missing look path, so nothing is added then.
        if (projectImages.Count == 0) Add(look!, "look");
        else for (var i = 0; i < projectImages.Count && panel.Children.Count < maxThumbs; i++)
        {
            // The caption uses the supplied image number at the same position, or the fallback
            // label when the numbers run out.
            var role = i < segment.SuppliedImageNumbers.Count ? $"@Image{segment.SuppliedImageNumbers[i]}" : "单品";
            Add(projectImages[i], role);
        }
        // Identity is shown only if it is not already one of the project images, compared with
        // PathsEqual.
        if (identity != null && !projectImages.Any(path => PathsEqual(path, identity)) && panel.Children.Count < maxThumbs)
            Add(identity, "身份");

        var characterNames = new List<string>();
        // The tooltip lists only the subjects reached before the strip fills, because the loop
        // breaks once maxThumbs is reached.
        foreach (var subject in subjects)
        {
            characterNames.Add(subject.DisplayLabel);
            foreach (var path in subject.ImagePaths)
            {
                if (panel.Children.Count >= maxThumbs) break;
                Add(path, subject.DisplayLabel);
            }
            if (panel.Children.Count >= maxThumbs) break;
        }

        // Every Add may have failed or been skipped, so an empty panel draws no frame.
        if (panel.Children.Count == 0) return;
        var frame = new Border
        {
            Width = thumbW, Height = thumbH, CornerRadius = new CornerRadius(6),
            Background = ThemeBrush("SurfaceInsetBrush", Color.FromArgb(51, 0, 0, 0)), BorderBrush = ThemeBrush("StrokeGlassBrush", Color.FromArgb(18, 255, 255, 255)), BorderThickness = new Thickness(1),
            Padding = new Thickness(3), Child = panel
        };
        var sourceText = projectImages.Count == 0 ? "参考原穿搭" : string.Join(" + ", projectImages.Select(Path.GetFileName));
        ToolTipService.SetToolTip(frame, $"{segment.Look} · 素材: {sourceText} · 身份: {(string.IsNullOrWhiteSpace(identity) ? "未指定" : Path.GetFileName(identity!))}" +
            (characterNames.Count == 0 ? "" : $" · 角色: {string.Join(" + ", characterNames)}"));
        // Double-tap opens an album of the project images plus identity, deduplicated; subject
        // images are not included.
        var paths = projectImages.Concat(identity == null ? Array.Empty<string>() : new[] { identity })
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (paths.Count > 0) frame.DoubleTapped += (_, _) => MainWindow.OpenMediaAlbum(paths, $"{segment.Look} · 素材");
        Canvas.SetLeft(frame, left); Canvas.SetTop(frame, top);
        TimelineCanvas.Children.Add(frame);
    }
}
