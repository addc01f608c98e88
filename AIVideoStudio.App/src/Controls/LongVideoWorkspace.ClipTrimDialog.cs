using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
    private async Task EditClip(LongVideoSegmentItem segment)
    {
        if (!segment.HasGeneratedVideo || string.IsNullOrWhiteSpace(segment.GeneratedOutputPath)) return;
        if (string.IsNullOrWhiteSpace(Project.ReferenceVideoPath) || !File.Exists(Project.ReferenceVideoPath)) return;

        double duration = 0;
        try { duration = AIVideoStudio.Core.Services.MediaProbe.Probe(segment.GeneratedOutputPath).DurationSeconds; }
        catch { }
        // A failed probe leaves the duration at 0. Clips of 0.1s or less cannot hold a 0.1s range,
        // so the dialog is not opened for them.
        if (duration <= 0.1) return;
        // The planned length is capped at the clip length. For a planned span of 6s on a 4.5s
        // clip, it gives 4.5.
        double planSeconds = Math.Clamp(segment.End - segment.Start, 0, duration);
        // The in point is kept at least 0.1s below the end so a valid out point always fits after
        // it. For example, with a 5.0s clip and a stored start of 7, in becomes 4.9.
        double initIn = Math.Clamp(segment.EditStartSeconds, 0, Math.Max(0, duration - 0.1));
        // An end that is not at least 0.1s past the in point, including the stored 0, falls back
        // to the full duration. For example, with in 2.0 and a stored end of 0, the out point
        // starts at the end of the clip.
        double initOut = segment.EditEndSeconds > initIn + 0.1 ? Math.Min(segment.EditEndSeconds, duration) : duration;

        var referencePlayer = new MediaPlayerElement { AreTransportControlsEnabled = false, AutoPlay = false, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
        referencePlayer.Source = Windows.Media.Core.MediaSource.CreateFromUri(FileUri(Project.ReferenceVideoPath));
        var clipPlayer = new MediaPlayerElement { AreTransportControlsEnabled = false, AutoPlay = false, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
        clipPlayer.Source = Windows.Media.Core.MediaSource.CreateFromUri(FileUri(segment.GeneratedOutputPath));

        var split = new Grid { ColumnSpacing = 10 };
        split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var leftPane = new StackPanel { Spacing = 6 };
        leftPane.Children.Add(new TextBlock { Text = $"参考片段 · {segment.Look} {FormatTime(segment.Start)}–{FormatTime(segment.End)}", FontSize = 12, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
        leftPane.Children.Add(CreatePlayerFrame(referencePlayer));
        split.Children.Add(leftPane);
        var rightPane = new StackPanel { Spacing = 6 };
        Grid.SetColumn(rightPane, 1);
        rightPane.Children.Add(new TextBlock { Text = $"生成片段 · 完整 {duration:0.0}s", FontSize = 12, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
        rightPane.Children.Add(CreatePlayerFrame(clipPlayer));
        split.Children.Add(rightPane);

        var playGlyph = new FontIcon { Glyph = "\uE768", FontSize = 13 };
        var playButton = new Button { Content = playGlyph, Width = 34, Height = 30, Padding = new Thickness(0) };
        var timeText = new TextBlock { FontSize = 11, VerticalAlignment = VerticalAlignment.Center, Text = "00:00 / 00:00" };
        var markInButton = new Button { Content = "设入点", Height = 30, FontSize = 12, Padding = new Thickness(10, 2, 10, 2) };
        var markOutButton = new Button { Content = "设出点", Height = 30, FontSize = 12, Padding = new Thickness(10, 2, 10, 2) };
        var resetButton = new Button { Content = "按计划", Height = 30, FontSize = 12, Padding = new Thickness(10, 2, 10, 2) };
        var fullButton = new Button { Content = "整段", Height = 30, FontSize = 12, Padding = new Thickness(10, 2, 10, 2) };
        var controls = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        controls.Children.Add(playButton);
        controls.Children.Add(timeText);
        controls.Children.Add(markInButton);
        controls.Children.Add(markOutButton);
        controls.Children.Add(resetButton);
        controls.Children.Add(fullButton);

        var positionSlider = new Slider { Minimum = 0, Maximum = duration, StepFrequency = 0.05, Value = initIn, Margin = new Thickness(0, 4, 0, 0) };
        var inSlider = new Slider { Minimum = 0, Maximum = duration, StepFrequency = 0.05, Value = initIn };
        var outSlider = new Slider { Minimum = 0, Maximum = duration, StepFrequency = 0.05, Value = initOut };
        var inLabel = new TextBlock { FontSize = 11, Margin = new Thickness(0, 0, 0, 2) };
        var outLabel = new TextBlock { FontSize = 11, Margin = new Thickness(0, 4, 0, 2) };
        var rangeLabel = new TextBlock { FontSize = 11, Opacity = 0.7, Margin = new Thickness(0, 2, 0, 0) };
        // The dialog's handlers are ClipTrimState's, which seek the reference to the same moment of
        // the segment (its start plus the clip time).
        var trim = new ClipTrimState
        {
            inLabel = inLabel, inSlider = inSlider, outLabel = outLabel, outSlider = outSlider, rangeLabel = rangeLabel, planSeconds = planSeconds,
            duration = duration, clipPlayer = clipPlayer, timeText = timeText, positionSlider = positionSlider, referencePlayer = referencePlayer,
            segment = segment, playGlyph = playGlyph
        };
        playButton.Click += trim.OnPlayClick;
        markInButton.Click += trim.OnSetInClick;
        markOutButton.Click += trim.OnSetOutClick;
        resetButton.Click += trim.OnUsePlanLengthClick;
        fullButton.Click += trim.OnUseFullLengthClick;
        inSlider.ValueChanged += trim.OnInSliderChanged;
        outSlider.ValueChanged += trim.OnOutSliderChanged;
        positionSlider.ValueChanged += trim.OnPositionSliderChanged;
#if false // the same handlers as lambdas; ClipTrimState's are built
        // This flag lets the in and out handlers adjust each other without re-entering. Any value
        // change made while it is set skips that slider's own correction and seek logic.
        var updating = false;

        playButton.Click += (_, _) =>
        {
            if ((playGlyph.Glyph == "\uE768"))
            {
                clipPlayer.MediaPlayer.Position = TimeSpan.FromSeconds(positionSlider.Value);
                clipPlayer.MediaPlayer.Play();
                playGlyph.Glyph = "\uE769";
            }
            else
            {
                clipPlayer.MediaPlayer.Pause();
                playGlyph.Glyph = "\uE768";
            }
        };
        markInButton.Click += (_, _) =>
        {
            double position = clipPlayer.MediaPlayer.Position.TotalSeconds;
            // A mark closer than 0.1s to the out point is ignored, so the in point never passes
            // the out point.
            if (position < outSlider.Value - 0.1) inSlider.Value = Math.Clamp(position, 0, outSlider.Value - 0.1);
        };
        markOutButton.Click += (_, _) =>
        {
            double position = clipPlayer.MediaPlayer.Position.TotalSeconds;
            // Likewise, an out mark within 0.1s of the in point is ignored.
            if (position > inSlider.Value + 0.1) outSlider.Value = Math.Clamp(position, inSlider.Value + 0.1, duration);
        };
        // This keeps the current in point and restores the planned length. For example, with in at
        // 2.0 and a plan of 3.0, out becomes 5.0, capped at the duration.
        resetButton.Click += (_, _) => SetRange(inSlider.Value, inSlider.Value + planSeconds);
        fullButton.Click += (_, _) => SetRange(0, duration);
        inSlider.ValueChanged += (_, _) =>
        {
            if (updating) return;
            updating = true;
            if (outSlider.Value < inSlider.Value + 0.1) outSlider.Value = Math.Min(duration, inSlider.Value + 0.1);
            updating = false;
            clipPlayer.MediaPlayer.Position = TimeSpan.FromSeconds(inSlider.Value);
            // The position slider is moved only while paused. During playback the timer owns it,
            // and a jump here would fight the running playhead.
            if (playGlyph.Glyph == "\uE768") { positionSlider.Value = inSlider.Value; UpdateLabels(); }
        };
        outSlider.ValueChanged += (_, _) =>
        {
            if (updating) return;
            updating = true;
            if (inSlider.Value > outSlider.Value - 0.1) inSlider.Value = Math.Max(0, outSlider.Value - 0.1);
            updating = false;
            if (playGlyph.Glyph == "\uE768")
            {
                clipPlayer.MediaPlayer.Position = TimeSpan.FromSeconds(outSlider.Value);
                positionSlider.Value = outSlider.Value;
            }
            UpdateLabels();
        };
        positionSlider.ValueChanged += (_, _) =>
        {
            if (updating) return;
            referencePlayer.MediaPlayer.Position = TimeSpan.FromSeconds(segment.Start + positionSlider.Value);
            // The reference always follows the slider position from the segment start. The clip is seeked only while
            // paused, and is clamped into the in/out range so the preview never shows trimmed-away
            // frames.
            if (playGlyph.Glyph == "\uE768") clipPlayer.MediaPlayer.Position = TimeSpan.FromSeconds(Math.Clamp(positionSlider.Value, inSlider.Value, outSlider.Value));
        };

#endif
        var timeline = new StackPanel { Spacing = 2 };
        timeline.Children.Add(new TextBlock { Text = "播放位置（对照参考片段）", FontSize = 11, Opacity = 0.7 });
        timeline.Children.Add(positionSlider);
        timeline.Children.Add(inLabel);
        timeline.Children.Add(inSlider);
        timeline.Children.Add(outLabel);
        timeline.Children.Add(outSlider);
        timeline.Children.Add(rangeLabel);
        var hint = new TextBlock { Text = "左右画面同步：拖动播放位置或入/出点，参考片段会跟着定位。保存后点成片面板的「重新拼接」应用。", FontSize = 11, Opacity = 0.7, TextWrapping = TextWrapping.Wrap };

        var body = new StackPanel { Spacing = 12, Width = 1020 };
        body.Children.Add(split);
        body.Children.Add(controls);
        body.Children.Add(timeline);
        body.Children.Add(hint);

        var syncTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
        syncTimer.Tick += trim.OnTimerTick;
#if false // ClipTrimState.OnTimerTick is built
        syncTimer.Tick += (_, _) =>
        {
            // The glyph doubles as the play state: E768 means paused and E769 means playing. The
            // timer only drives the position while the clip is playing.
            if (playGlyph.Glyph == "\uE768") return;
            double current = clipPlayer.MediaPlayer.Position.TotalSeconds;
            // The 0.05s tolerance, smaller than the 120ms tick, makes playback stop at the out
            // point instead of overshooting it by up to a full tick.
            if (current >= outSlider.Value - 0.05)
            {
                clipPlayer.MediaPlayer.Pause();
                playGlyph.Glyph = "\uE768";
                current = outSlider.Value;
            }
            positionSlider.Value = Math.Clamp(current, inSlider.Value, outSlider.Value);
            UpdateLabels();
        };
#endif

        var dialog = new ContentDialog
        {
            Title = $"剪辑 · {segment.Look}",
            Content = body,
            PrimaryButtonText = "保存剪辑",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
            RequestedTheme = Microsoft.UI.Xaml.ElementTheme.Dark,
            Resources =
            {
                ["ContentDialogMaxWidth"] = 1120.0,
                ["ContentDialogMaxHeight"] = 900.0
            }
        };

        trim.UpdateRangeLabels();
        // Both players start at the initial in point, with the position handler held off.
        trim.SeekTo(initIn, true);
        syncTimer.Start();
        var result = await dialog.ShowAsync();
        // The timer and both players are stopped before the sources are released, so no tick
        // touches a player without a source.
        syncTimer.Stop();
        trim.Pause();
        try
        {
            referencePlayer.Source = null;
            clipPlayer.Source = null;
        }
        catch { }

        // On cancel, nothing is written back to the segment.
        if (result != ContentDialogResult.Primary)
            return;

        segment.EditStartSeconds = inSlider.Value;
        // A stored end of 0 means "play to the end of the clip", so an out point within 0.01s of
        // the full length is saved as 0 rather than as a fixed time. This matches how initOut
        // reads it back when the dialog opens.
        segment.EditEndSeconds = outSlider.Value >= duration - 0.01 ? 0 : outSlider.Value;
        Project.SaveGenerationState();
        FooterStatusText.Text = "剪辑已保存；点右侧成片面板的「重新拼接」生成新成片。";
#if false // ClipTrimState's SeekTo, Pause and UpdateRangeLabels are built

        void SetRange(double rangeIn, double rangeOut)
        {
            inSlider.Value = Math.Clamp(rangeIn, 0, Math.Max(0, duration - 0.1));
            // The out point is clamped after the in point is set, so it always lands at least 0.1s
            // after the new in point.
            outSlider.Value = Math.Clamp(rangeOut, inSlider.Value + 0.1, duration);
        }

        void UpdateLabels()
        {
            inLabel.Text = $"入点：{inSlider.Value:0.0}s";
            outLabel.Text = $"出点：{outSlider.Value:0.0}s";
            rangeLabel.Text = $"节拍对齐 3s，计划 {planSeconds:0.0}s，剪辑后 {Math.Max(0, outSlider.Value - inSlider.Value):0.0}s";
            timeText.Text = $"{FormatTime(positionSlider.Value)} / {FormatTime(duration)}";
        }

        void SeekBoth(double seconds, bool updateSlider)
        {
            clipPlayer.MediaPlayer.Position = TimeSpan.FromSeconds(seconds);
            referencePlayer.MediaPlayer.Position = TimeSpan.FromSeconds(segment.Start + seconds);
            if (updateSlider)
            {
                updating = true;
                positionSlider.Value = seconds;
                updating = false;
            }
        }

        void StopPlayback()
        {
            clipPlayer.MediaPlayer.Pause();
            referencePlayer.MediaPlayer.Pause();
            playGlyph.Glyph = "\uE768";
        }
#endif
    }

    private static async Task SetImageAsync(Microsoft.UI.Xaml.Controls.Image image, string path)
    {
        try
        {
            var file = await StorageFile.GetFileFromPathAsync(path);
            // A 160-pixel video-view thumbnail is requested. A null result or any failure leaves
            // the image source unchanged.
            using var thumbnail = await file.GetThumbnailAsync(ThumbnailMode.VideosView, 160, ThumbnailOptions.UseCurrentScale);
            if (thumbnail is null) return;
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(thumbnail);
            image.Source = bitmap;
        }
        catch { }
    }
}
