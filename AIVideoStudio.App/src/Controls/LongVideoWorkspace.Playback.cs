/*
 * Keeps the long-video workspace's timeline in step with playback and with the project. The
 * playhead and its time label are placed from the reference player's position, and the segment and
 * sub-look under that position decide which action buttons apply. The final-output player reloads
 * only when the output path really changes. Project property changes are routed by name to the
 * final preview, a timeline redraw or a button refresh, and a null or empty name triggers both the
 * preview and the redraw. Small helpers format times, compare paths and add centered labels and
 * generation cards to the timeline canvas.
 */
using System.ComponentModel;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Controls;

/// <summary>The playhead, the segment under it, the final preview and the timeline's small parts.</summary>
public sealed partial class LongVideoWorkspace
{
    /// <summary>Minutes and seconds, e.g. 83.4 → "01:23"; an unknown length shows as zero.</summary>
    private static string FormatTime(double seconds)
    {
        if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0) seconds = 0;
        var time = TimeSpan.FromSeconds(seconds);
        // Minutes come from TotalMinutes cast to int, so lengths past an hour keep counting (3725
        // s gives "62:05"), and seconds are truncated, not rounded.
        return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}";
    }

    /// <summary>The playhead's finer reading, e.g. 83.456 → "01:23.45".</summary>
    private static string FormatCursorTime(double seconds)
    {
        if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0) seconds = 0;
        var time = TimeSpan.FromSeconds(seconds);
        // Hundredths are milliseconds divided by 10 and truncated: 83.456 s has 456 ms, which
        // gives 45.
        return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}.{time.Milliseconds / 10:00}";
    }

    private static Brush ThemeBrush(string key, Windows.UI.Color fallback) => Pages.ModelLibraryPage.ResourceBrush(key, fallback);

    /// <summary>
    /// GetFullPath turns a relative path into an absolute one, which the Uri constructor needs to
    /// form a file URI.
    /// </summary>
    private static Uri FileUri(string path) => new(Path.GetFullPath(path));

    /// <summary>
    /// Both sides are resolved first and compared ignoring case, so "clips\..\A.mp4" and "a.mp4"
    /// from the same directory count as equal.
    /// </summary>
    private static bool PathsEqual(string a, string b) =>
        string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>Importing and probing need ffmpeg; without it the video is used as picked, which the log notes.</summary>
    private static void EnsureFfmpegBundled()
    {
        if (BundledFfmpeg.Locate() == null) Logger.Write("长视频：没有找到 ffmpeg，参考视频不转码直接使用。");
    }

    private static bool IsLongVideoOrchestratorRunning() => LongVideoTaskRun.Current != null;

    private void UpdatePlayhead()
    {
        // While a boundary is dragged the drag owns the playhead.
        if (_playhead == null || _dragBoundaryIndex >= 0) return;
        var total = Project.ReferenceDuration.TotalSeconds;
        // The track starts at x = 10 and leaves a 10 px margin at each end. It is at least 40 px
        // wide even before the canvas has been laid out.
        var trackWidth = Math.Max(40, TimelineCanvas.ActualWidth - 20);
        // A zero or unknown reference length leaves the playhead where it is, which also avoids
        // dividing by zero below.
        if (total <= 0) return;
        var seconds = Math.Clamp(Player?.PlaybackSession.Position.TotalSeconds ?? 0, 0, total);
        // For example, a 420 px canvas gives a 400 px track; at 25 s of 100 s, x = 10 + 400 × 0.25
        // = 110, and the marker is set 1 px left of that.
        var x = 10 + trackWidth * (seconds / total);
        Canvas.SetLeft(_playhead, x - 1);
        if (_playheadTimeText == null || _playheadTimeLabel == null) return;
        _playheadTimeText.Text = FormatCursorTime(seconds);
        // Measuring with unbounded size yields DesiredSize before layout, so the label can be
        // centered on x right away.
        _playheadTimeLabel.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        // The clamp keeps the label inside the canvas; if the canvas is narrower than the label,
        // the upper bound becomes 0 and the label is pinned at the left edge.
        Canvas.SetLeft(_playheadTimeLabel, Math.Clamp(x - _playheadTimeLabel.DesiredSize.Width / 2, 0, Math.Max(0, TimelineCanvas.ActualWidth - _playheadTimeLabel.DesiredSize.Width)));
    }

    /// <summary>Finds the segment (and its sub-look) under the playhead; the action buttons follow it.</summary>
    private void UpdateSegmentContext()
    {
        var query = new SegmentTimeQuery { seconds = Player?.PlaybackSession.Position.TotalSeconds ?? 0 };
        // If the position falls in a gap or past the end, this falls back to the last segment
        // starting at or before it. Before the first segment the result is null.
        _contextSegment = Project.Segments.FirstOrDefault(query.ContainsSegment) ?? Project.Segments.LastOrDefault(query.StartsAtOrBefore);
        // This is null when there is no context segment or when none of its sub-looks contains the
        // position.
        _contextSubLook = _contextSegment?.SubLooks.FirstOrDefault(query.ContainsSubLook);
        UpdateActionButtons();
    }

    /// <summary>Loads the final video into its player when the project's final output changes.</summary>
    private void UpdateFinalPreview()
    {
        var path = Project.HasFinalOutput ? Project.FinalOutputPath : null;
        // The ignore-case match against the last loaded path makes repeated notifications no-ops,
        // including null followed by null.
        if (string.Equals(path, _finalPreviewPath, StringComparison.OrdinalIgnoreCase)) return;
        _finalPreviewPath = path;
        FinalVideoPlayer.Source = path == null ? null : MediaSource.CreateFromUri(FileUri(path));
        UpdateFinalControls();
    }

    private void OnProjectPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null or empty property name means every property changed, so the preview check and the
        // redraw below both run.
        if (e.PropertyName is null or "" or nameof(LongVideoWorkspaceViewModel.HasFinalOutput) or nameof(LongVideoWorkspaceViewModel.FinalOutputPath))
            UpdateFinalPreview();
        // Boundary handles are drawn only while segments can be edited.
        if (e.PropertyName is null or "" or nameof(LongVideoWorkspaceViewModel.CanEditSegments))
            RenderTimeline();
        else if (e.PropertyName is nameof(LongVideoWorkspaceViewModel.CanEditNarration))
            UpdateActionButtons();
    }

    private void AddCenteredTimelineText(string text, double width, double height, Brush foreground)
    {
        var label = new TextBlock { Text = text, FontSize = 12, Foreground = foreground, IsHitTestVisible = false };
        label.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        // The text is centered within the given box, with offsets clamped at 0 so oversized text
        // starts at the edge instead of at a negative position.
        Canvas.SetLeft(label, Math.Max(0, (width - label.DesiredSize.Width) / 2));
        Canvas.SetTop(label, Math.Max(0, (height - label.DesiredSize.Height) / 2));
        TimelineCanvas.Children.Add(label);
    }

    /// <summary>The segment's generation row under its card: its status, or the clip to play once generated.</summary>
    private void AddSegmentGeneratedCard(LongVideoSegmentItem segment, double left, double width, double top, Brush muted)
    {
        // Both the flag and the file on disk are required; if the file was deleted, the card shows
        // the status text instead.
        var generated = segment.HasGeneratedVideo && File.Exists(segment.GeneratedOutputPath);
        var card = new Border
        {
            Width = width,
            Height = 18,
            CornerRadius = new CornerRadius(4),
            Background = generated
                ? ThemeBrush("SurfaceAccentSoftBrush", Windows.UI.Color.FromArgb(51, 156, 141, 246))
                : ThemeBrush("SurfaceGlassBrush", Windows.UI.Color.FromArgb(18, 255, 255, 255)),
            Padding = new Thickness(4, 0, 4, 0),
            IsHitTestVisible = generated,
            Child = new TextBlock
            {
                Text = generated ? "已生成 · 双击播放" : string.IsNullOrWhiteSpace(segment.Status) ? "未生成" : segment.Status,
                FontSize = 10,
                Foreground = muted,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
        // Only generated cards are hit-testable, so only they receive the double tap. The preview
        // task is started and not awaited.
        if (generated) card.DoubleTapped += (_, _) => _ = ShowVideoPreviewAsync(segment.GeneratedOutputPath!, segment.Title);
        Canvas.SetLeft(card, left);
        Canvas.SetTop(card, top);
        TimelineCanvas.Children.Add(card);
    }

    private async Task ShowVideoPreviewAsync(string path, string title)
    {
        // Without a XamlRoot the control is not in a visual tree, so no dialog can be shown.
        if (XamlRoot == null) return;
        var player = new MediaPlayerElement
        {
            AreTransportControlsEnabled = true,
            AutoPlay = true,
            Stretch = Stretch.Uniform,
            Source = MediaSource.CreateFromUri(FileUri(path)),
        };
        var dialog = new ContentDialog
        {
            Title = title,
            Content = CreatePlayerFrame(player),
            CloseButtonText = "关闭",
            XamlRoot = XamlRoot,
        };
        // The reference preview is paused so two soundtracks never play together.
        Player?.Pause();
        await dialog.ShowAsync();
        // The dialog's own player is paused once it closes, so its sound does not carry on after
        // the dialog is gone.
        player.MediaPlayer?.Pause();
    }
}
