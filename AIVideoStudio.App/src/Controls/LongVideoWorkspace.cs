using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Playback;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.App.Platform;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
#if false // second copy: AddSegmentThumbnail (.TimelineEditing.cs) builds the timeline's segment previews
    /// <summary>时间线预览格的共享状态：往格里加参考图缩略图、判断当前身份图、双击打开查看器。</summary>
    private sealed class PreviewCellState
    {
        public Brush secondary = null!;
        public StackPanel panel = null!;
        public string identityPath = "";
        public LongVideoWorkspace owner = null!;
        public List<string> paths = null!;
        public LongVideoSegmentItem segment = null!;

        public void AddThumbnail(string path, string label)
        {
            // A blank path adds no cell at all, not even an empty placeholder.
            if (string.IsNullOrWhiteSpace(path)) return;
            var stack = new StackPanel { Spacing = 1, Width = 28 };
            var image = new Image { Width = 28, Height = 26, Stretch = Stretch.UniformToFill };
            AsyncImage.SetMaxEdge(image, 96);
            AsyncImage.SetPath(image, path);
            stack.Children.Add(image);
            stack.Children.Add(new TextBlock { Text = label, FontSize = 8, HorizontalAlignment = HorizontalAlignment.Center, Foreground = secondary });
            panel.Children.Add(stack);
        }

        /// <summary>
        /// Windows paths are case-insensitive, so a case-insensitive comparison is used.
        /// </summary>
        public bool IsIdentityPath(string path)
            => string.Equals(path, identityPath, StringComparison.OrdinalIgnoreCase);

        public void OnCellDoubleTapped(object sender, DoubleTappedRoutedEventArgs args)
        {
            // The double-tap is marked handled so it does not also reach handlers further up the
            // timeline.
            args.Handled = true;
            _ = ImageViewer.ShowAsync(owner.XamlRoot, paths, 0, segment.Look);
        }
    }
#endif

    /// <summary>按时间点查找所在段落/子造型的判定。</summary>
    private sealed class SegmentTimeQuery
    {
        public double seconds;
        public LongVideoSegmentItem segment = null!;

        /// <summary>
        /// Segments are half-open [Start, End), so a time exactly on a boundary belongs to the
        /// later segment.
        /// </summary>
        public bool ContainsSegment(LongVideoSegmentItem item)
            => seconds >= item.Start && seconds < item.End;

        public bool StartsAtOrBefore(LongVideoSegmentItem item)
            => seconds >= item.Start;

        public bool ContainsSubLook(LongVideoSubLook item)
            => seconds >= item.Start && seconds < item.End;

#if false // second copy: AddSegmentThumbnail (.TimelineEditing.cs) tests the identity against the supplied images
        public bool IsSegmentIdentityImage(string path)
            => string.Equals(path, segment.IdentityImagePath, StringComparison.OrdinalIgnoreCase);
#endif
    }

    /// <summary>段落剪辑对话框的状态：入点/出点滑块、成片播放器与参考视频同步播放。</summary>
    private sealed class ClipTrimState
    {
        public TextBlock inLabel = null!;
        public Slider inSlider = null!;
        public TextBlock outLabel = null!;
        public Slider outSlider = null!;
        public TextBlock rangeLabel = null!;
        public double planSeconds;
        public double duration;
        public MediaPlayerElement clipPlayer = null!;
        public TextBlock timeText = null!;
        public bool updating;
        public Slider positionSlider = null!;
        public MediaPlayerElement referencePlayer = null!;
        public LongVideoSegmentItem segment = null!;
        public FontIcon playGlyph = null!;

        public void UpdateRangeLabels()
        {
            inLabel.Text = $"入点 {inSlider.Value:0.00}s";
            outLabel.Text = $"出点 {outSlider.Value:0.00}s";
            rangeLabel.Text = $"选中 {Math.Max(0, outSlider.Value - inSlider.Value):0.00}s（计划 {planSeconds:0.0}s，完整 {duration:0.0}s）";
        }

        public void UpdateTimeText()
        {
            var player = clipPlayer.MediaPlayer;
            // With no player attached yet, the position reads as 0.
            double position = player == null ? 0 : player.PlaybackSession.Position.TotalSeconds;
            timeText.Text = FormatTime(position) + " / " + FormatTime(duration);
        }

        public void SeekTo(double clipSeconds, bool pause)
        {
            clipSeconds = Math.Clamp(clipSeconds, 0, duration);
            // The updating flag stops this programmatic slider move from re-entering
            // OnPositionSliderChanged and seeking again.
            updating = true;
            positionSlider.Value = clipSeconds;
            updating = false;
            try
            {
                var clip = clipPlayer.MediaPlayer;
                if (clip != null) clip.PlaybackSession.Position = TimeSpan.FromSeconds(clipSeconds);
                var reference = referencePlayer.MediaPlayer;
                // The reference video plays the same moment of the source. The clip time is offset
                // by segment.Start and kept inside the segment. Example: Start 12, clip 3s seeks
                // the reference to 15s.
                if (reference != null) reference.PlaybackSession.Position = TimeSpan.FromSeconds(Math.Clamp(segment.Start + clipSeconds, segment.Start, segment.End));
                if (pause) Pause();
            }
            catch
            {
            }
            UpdateTimeText();
        }

        public void Pause()
        {
            try { clipPlayer.MediaPlayer?.Pause(); } catch { }
            try { referencePlayer.MediaPlayer?.Pause(); } catch { }
            playGlyph.Glyph = "\uE768";
        }

        public void TogglePlay()
        {
            var player = clipPlayer.MediaPlayer;
            if (player == null) return;
            if (player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
            {
                Pause();
                return;
            }
            var position = positionSlider.Value;
            // Playback restarts from the in point when the cursor is before it or within 0.02s of
            // the out point. Otherwise OnTimerTick would pause again at once.
            if (position < inSlider.Value - 0.01 || position >= outSlider.Value - 0.02) position = inSlider.Value;
            SeekTo(position, false);
            player.Play();
            try { referencePlayer.MediaPlayer?.Play(); } catch { }
            playGlyph.Glyph = "\uE769";
        }

        public void OnPlayClick(object sender, RoutedEventArgs e) => TogglePlay();

        public void OnSetInClick(object sender, RoutedEventArgs e)
        {
            var player = clipPlayer.MediaPlayer;
            double current = player == null ? inSlider.Value : player.PlaybackSession.Position.TotalSeconds;
            // The in point must stay at least 0.2s before the out point. The 0.1s test below keeps
            // the two at least 0.2s apart unless duration caps the out point.
            inSlider.Value = Math.Clamp(current, 0, Math.Max(0, outSlider.Value - 0.2));
            if (outSlider.Value <= inSlider.Value + 0.1) outSlider.Value = Math.Min(duration, inSlider.Value + 0.2);
            SeekTo(inSlider.Value, true);
            UpdateRangeLabels();
        }

        public void OnSetOutClick(object sender, RoutedEventArgs e)
        {
            var player = clipPlayer.MediaPlayer;
            double current = player == null ? outSlider.Value : player.PlaybackSession.Position.TotalSeconds;
            // The out point must stay at least 0.2s after the in point, and never past the clip
            // duration.
            outSlider.Value = Math.Clamp(current, Math.Min(duration, inSlider.Value + 0.2), duration);
            if (inSlider.Value >= outSlider.Value - 0.1) inSlider.Value = Math.Max(0, outSlider.Value - 0.2);
            SeekTo(outSlider.Value, true);
            UpdateRangeLabels();
        }

        public void OnUsePlanLengthClick(object sender, RoutedEventArgs e)
        {
            inSlider.Value = 0;
            // The plan length is capped by the real clip duration but never drops below 0.2s.
            outSlider.Value = Math.Max(0.2, Math.Min(planSeconds, duration));
            SeekTo(0, true);
            UpdateRangeLabels();
        }

        public void OnUseFullLengthClick(object sender, RoutedEventArgs e)
        {
            inSlider.Value = 0;
            outSlider.Value = duration;
            SeekTo(0, true);
            UpdateRangeLabels();
        }

        public void OnInSliderChanged(object sender, RangeBaseValueChangedEventArgs args)
        {
            // The updating flag is set while one in/out slider pushes the other, so the pushed
            // slider's handler does not seek or push back.
            if (updating) return;
            if (args.NewValue > outSlider.Value - 0.1)
            {
                updating = true;
                outSlider.Value = Math.Min(duration, args.NewValue + 0.2);
                updating = false;
            }
            SeekTo(args.NewValue, true);
            UpdateRangeLabels();
        }

        public void OnOutSliderChanged(object sender, RangeBaseValueChangedEventArgs args)
        {
            if (updating) return;
            if (args.NewValue < inSlider.Value + 0.1)
            {
                updating = true;
                inSlider.Value = Math.Max(0, args.NewValue - 0.2);
                updating = false;
            }
            SeekTo(args.NewValue, true);
            UpdateRangeLabels();
        }

        public void OnPositionSliderChanged(object sender, RangeBaseValueChangedEventArgs args)
        {
            if (updating) return;
            SeekTo(args.NewValue, true);
        }

        public void OnTimerTick(object? sender, object e)
        {
            var player = clipPlayer.MediaPlayer;
            if (player == null) return;
            var position = player.PlaybackSession.Position.TotalSeconds;
            if (player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
            {
                // The out point ends preview playback. The 0.02s tolerance matches TogglePlay, so
                // the next play restarts from the in point.
                if (position >= outSlider.Value - 0.02)
                {
                    Pause();
                }
                else
                {
                    updating = true;
                    positionSlider.Value = Math.Min(position, duration);
                    updating = false;
                }
            }
            UpdateTimeText();
        }
    }

    /// <summary>调整分段边界对话框的状态：每段一对开始/结束 NumberBox。</summary>
    private sealed class RangeDialogState
    {
        public bool syncing;
        public List<(NumberBox, NumberBox)> boxes = null!;
        public TextBlock errorText = null!;
        public double duration;
        public LongVideoWorkspaceViewModel project = null!;
        public ContentDialog dialog = null!;
        public LongVideoWorkspace owner = null!;

        public void OnMergeClick(object sender, RoutedEventArgs e)
        {
            if (!project.MergeSameLookSegments(out var error))
            {
                errorText.Text = error;
                return;
            }
            // Merging changes the segment list, so the dialog, whose boxes match the old list, is
            // closed before the timeline is redrawn.
            dialog.Hide();
            owner.FooterStatusText.Text = "已合并同 look 相邻段；点「开始生成」前可再检查时间。";
            owner.RenderTimeline();
            owner.UpdateSegmentContext();
        }

        public void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var ranges = new List<(double, double)>(boxes.Count);
            foreach (var (startBox, endBox) in boxes)
            {
                // NaN is what an empty or unparseable NumberBox holds. Cancelling keeps the dialog
                // open so the error can be fixed.
                if (double.IsNaN(startBox.Value) || double.IsNaN(endBox.Value))
                {
                    errorText.Text = "开始/结束时间必须是数字。";
                    args.Cancel = true;
                    return;
                }
                ranges.Add((startBox.Value, endBox.Value));
            }
            // A rejected range set also cancels the close, and the dialog shows the project's
            // error text.
            if (!project.SetSegmentRanges(ranges, out var error))
            {
                errorText.Text = error;
                args.Cancel = true;
            }
        }
    }

    /// <summary>相邻两段共享边界：改一段的开始/结束时同步到相邻段。</summary>
    private sealed class RangeBoxSync
    {
        public int current;
        public RangeDialogState state = null!;

        public void OnStartValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (state.syncing || double.IsNaN(args.NewValue)) return;
            // Only boxes from the second segment onward can use this handler, because it reads the
            // previous pair at current - 1. A start must stay at least 0.5s after the previous
            // start and 0.5s before its own end. Math.Max keeps upper >= lower so that Math.Clamp
            // cannot throw when the segment is already shorter than 1s. Example: previous start
            // 10, own end 20, typed 25 gives 19.5.
            double lower = state.boxes[current - 1].Item1.Value + 0.5;
            double upper = Math.Max(lower, state.boxes[current].Item2.Value - 0.5);
            double value = Math.Clamp(args.NewValue, lower, upper);
            // While syncing is set, the ValueChanged events raised by the writes below return
            // early, so the two boxes of a shared boundary do not keep re-clamping each other.
            state.syncing = true;
            // The box is written back only if clamping moved the value by more than 0.0005, which
            // avoids a redundant ValueChanged for a value that is already in range.
            if (Math.Abs(state.boxes[current].Item1.Value - value) > 0.0005) state.boxes[current].Item1.Value = value;
            // The previous segment's end is the same boundary, so it always follows this start.
            state.boxes[current - 1].Item2.Value = value;
            state.syncing = false;
            state.errorText.Text = "";
        }

        public void OnEndValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (state.syncing || double.IsNaN(args.NewValue)) return;
            double lower = state.boxes[current].Item1.Value + 0.5;
            // The end is bounded by the next segment's end minus 0.5. The last segment is bounded
            // by the video duration.
            double upper = current + 1 < state.boxes.Count ? state.boxes[current + 1].Item2.Value - 0.5 : state.duration;
            // A segment also can never run more than 15s past its start. Example: start 30, next
            // end 60 gives min(59.5, 45) = 45.
            upper = Math.Min(upper, state.boxes[current].Item1.Value + 15);
            double value = Math.Clamp(args.NewValue, lower, Math.Max(lower, upper));
            state.syncing = true;
            if (Math.Abs(state.boxes[current].Item2.Value - value) > 0.0005) state.boxes[current].Item2.Value = value;
            // The next segment's start shares this boundary. The last segment has no neighbour to
            // move.
            if (current + 1 < state.boxes.Count) state.boxes[current + 1].Item1.Value = value;
            state.syncing = false;
            state.errorText.Text = "";
        }
    }

    #region 清空（新建一个空白长视频项目）

#if false // second copy: OnClearProject asks through ConfirmClearProjectAsync (.xaml.cs), which also says submitted jobs run on and are billed
    /// <summary>清空确认：参考视频、参考图、出镜人物、背景、配饰和分段计划都会清掉。
    /// 已经提交的生成任务不会被取消，仍会继续跑完并按实际用量计费。</summary>
    public async Task<bool> ConfirmClearAsync()
    {
        var dialog = new ContentDialog
        {
            Title = "清空当前项目",
            Content = new TextBlock { Text = "参考视频、参考图、出镜人物、背景、配饰和分段计划都会清掉，等于新建一个项目。\n\n已经提交的生成任务不会被取消，仍会继续跑完并按实际用量计费；清空后这里不再跟踪它。", TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = "清空",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = this.XamlRoot,
            RequestedTheme = ElementTheme.Dark,
        };
        // Only the primary button confirms. Close, Escape, and Enter (Close is the default button)
        // all return false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
#endif

    #endregion

    #region 新开项目确认（换参考视频 = 起新项目）

#if false // second copy: OnPickReferenceVideo asks through ConfirmReferenceVideoChangeAsync (.xaml.cs), which warns of the analysis fee and the untracked segments too
    /// <summary>换参考视频 = 切到一个新项目。当前计划/段落/剪辑/成片都在本地工区保留，可从「打开项目」切回。</summary>
    public async Task<bool> ConfirmNewProjectAsync()
    {
        // When there is no plan and no analysis or generation running, there is nothing to lose
        // and no dialog is shown.
        if (!Project.HasPlan && !Project.IsAnalyzing && !Project.IsGenerating) return true;
        var dialog = new ContentDialog
        {
            Title = "开始新项目",
            Content = new TextBlock
            {
                Text = "更换参考视频会开始一个新项目。\n"
                    + "当前项目的分段计划、已生成分段、剪辑和成片都会保存在本地，之后可从「打开项目」切回。\n"
                    + (Project.IsAnalyzing ? "正在进行的分析会被取消，已产生的分析费不退。\n" : "")
                    + (Project.IsGenerating ? "已在云端生成的分段任务会继续完成，但这里不再跟踪。\n" : "")
                    + "继续？",
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = "开始新项目",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = this.XamlRoot,
            RequestedTheme = ElementTheme.Dark,
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
#endif

    #endregion
}
