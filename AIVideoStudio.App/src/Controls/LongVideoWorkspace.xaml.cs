using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Path = System.IO.Path;

namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace : UserControl, INotifyPropertyChanged
{
    public LongVideoWorkspaceViewModel Project { get; } = new();

    public LongVideoWorkspace()
    {
        InitializeComponent();
        TimelineCanvas.RightTapped += OnTimelineRightTapped;
        Settings = App.ViewModel?.Settings;
        Project.Segments.CollectionChanged += OnSegmentsChanged;
        Project.PropertyChanged += OnProjectPropertyChanged;
        // A 120 ms tick drives the playhead and every position-dependent panel; it runs only
        // between Loaded and Unloaded.
        _playheadTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
        _playheadTimer.Tick += (_, _) =>
        {
            UpdatePlayhead();
            UpdatePreviewControls();
            UpdateSegmentContext();
            UpdateFinalControls();
        };
        Loaded += (_, _) =>
        {
            _playheadTimer.Start();
            RenderTimeline();
            UpdateFinalPreview();
            UpdatePreviewPanelsHeight();
        };
        SizeChanged += OnWorkspaceSizeChanged;
        Unloaded += (_, _) => _playheadTimer.Stop();
    }

    private readonly DispatcherTimer _playheadTimer;
    private MediaPlayer? _player;
    private Rectangle? _playhead;
    private Border? _playheadTimeLabel;
    private TextBlock? _playheadTimeText;
    private Rectangle? _dragGuide;
    private TextBlock? _dragTimeText;
    private long _lastBoundarySeekTicks;
    private Window? _videoWindow;
    private LongVideoSegmentItem? _contextSegment;
    private LongVideoSubLook? _contextSubLook;
    private string? _finalPreviewPath;
    private SettingsViewModel? _settings;
    private bool _manualPreviewHeight;
    private bool _splitterDragging;
    private double _splitterStartY;
    private double _splitterStartHeight;
    private int _dragBoundaryIndex = -1;
    private double _dragBoundarySeconds;
    /// <summary>
    /// Vertical position and height of the segment track on the timeline canvas, in pixels.
    /// </summary>
    private double _timelineTrackTop = 34d; private double _timelineTrackHeight = 34d;

    public SettingsViewModel? Settings
    {
        get => _settings;
        set
        {
            if (ReferenceEquals(_settings, value)) return;
            _settings = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Settings)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? ResolutionChanged;
    public event EventHandler? ConfigureAccessoriesRequested;
    public event EventHandler? CatalogImagesRequested;
    public event EventHandler? AccessoryCenterRequested;
    public event EventHandler? AnalyzeRequested;
    public event EventHandler? LoadLastAnalysisRequested;
    public event EventHandler? GenerateRequested;
    public event EventHandler<int>? RetrySegmentRequested;
    public event EventHandler? ReferenceVideoReplacing;
    public event EventHandler? ProjectClearing;
    public event EventHandler? RebuildFinalRequested;
    public event EventHandler? NarrationRequested;
    public event EventHandler<int>? RegenerateSegmentRequested;

    private void OnResolutionChanged(object sender, SelectionChangedEventArgs e) => ResolutionChanged?.Invoke(this, EventArgs.Empty);

    public void SetAccessoriesSummary(string label) => Project.SetAccessoriesSummary(label);

    private async void OnAddImages(object sender, RoutedEventArgs e)
    {
        try
        {
            var picked = await FilePickerHelpers.PickImagesAsync(App.MainWindowHandle);
            if (picked.Count == 0) return;

            var screening = ComposerViewModel.ScreenImagePaths(picked);
            int before = Project.Images.Count;
            Project.AddImages(screening.Accepted);
            int added = Project.Images.Count - before;
            FooterStatusText.Text = added == 0
                ? "没有新增图片。"
                : $"已添加 {added} 张参考图（共 {Project.Images.Count} 张）。";
            if (screening.ProblemText.Length > 0)
                FooterStatusText.Text += " " + screening.ProblemText;
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = $"添加图片失败：{ex.Message}";
        }
    }

    private async void OnPickReferenceVideo(object sender, RoutedEventArgs e)
    {
        try
        {
            var path = await FilePickerHelpers.PickVideoAsync(App.MainWindowHandle);
            if (string.IsNullOrWhiteSpace(path)) return;

            var (source, trimmed, originalSeconds) = await PrepareReferenceWithinLimitAsync(path);
            if (string.IsNullOrWhiteSpace(source)) return;

            // 已有分段计划或分析、生成进行中时换视频：确认后清空作废。
            bool replacing = Project.HasPlan || Project.IsAnalyzing || Project.IsGenerating;
            // The confirmation is shown even when nothing will be cleared; cancelling at this
            // point keeps the current video and plan.
            if (!await ConfirmReferenceVideoChangeAsync()) return;
            if (replacing)
            {
                // Listeners are notified before the project is reset so they can stop work tied to
                // the old plan while it still exists.
                ReferenceVideoReplacing?.Invoke(this, EventArgs.Empty);
                Project.ResetForReferenceVideoChange();
            }
            SetReferenceVideoSource(source);
            var notes = new List<string>();
            if (trimmed) notes.Add($"原视频 {FormatTime(originalSeconds)}，已截取前 {LongVideoLimits.MaxReferenceLabel} 使用（原文件未修改）");
            if (replacing) notes.Add("原分段计划已清空，请重新分析");
            FooterStatusText.Text = notes.Count > 0 ? string.Join("；", notes) + "。" : "参考视频已选择：" + Path.GetFileName(source);
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = $"选择参考视频失败：{ex.Message}";
        }
    }

    private async void OnClearProject(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!await ConfirmClearProjectAsync()) return;
            // Raised before anything is cleared so listeners can pause running work first; the
            // source is released before the project reset so the timeline renders empty.
            ProjectClearing?.Invoke(this, EventArgs.Empty);
            ClearReferenceVideoSource();
            Project.ResetForNewProject();
            _contextSegment = null;
            PreviewTimeText.Text = "00:00 / --:--";
            PreviewPlayPauseIcon.Glyph = "\uE768";
            FooterStatusText.Text = "已清空当前项目，可以重新选择参考视频。";
        }
        catch (Exception ex)
        {
            FooterStatusText.Text = $"清空项目失败：{ex.Message}";
        }
    }

    private async Task<bool> ConfirmClearProjectAsync()
    {
        // With no XamlRoot a dialog cannot be shown, so both confirmations proceed as if the user
        // had agreed.
        if (XamlRoot == null) return true;
        var dialog = new ContentDialog
        {
            Title = "清空长视频项目",
            PrimaryButtonText = "清空",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };
        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(new TextBlock
        {
            Text = LongVideoTaskRun.Current == null
                ? "这会移除当前进度，并保留项目文件夹里的素材。"
                : "清空前会先暂停长视频任务；已取消的任务可以继续。"
        });
        if (LongVideoTaskRun.Current == null)
            stack.Children.Add(new TextBlock { Text = "清空前会先确认当前进度已经保存。" });
        stack.Children.Add(new TextBlock
        {
            Text = "这会移除当前进度，不会删除已生成文件。",
            Opacity = 0.66,
            FontSize = 12
        });
        stack.Children.Add(new TextBlock { Text = "已经提交的生成任务不会被取消，仍会继续跑完并按实际用量计费；清空后这里不再跟踪它。", TextWrapping = TextWrapping.Wrap, Opacity = 0.66, FontSize = 12 });
        stack.Children.Add(new TextBlock
        {
            Text = "缺的内容可以随时在编辑页补上。",
            Opacity = 0.66,
            FontSize = 12
        });
        dialog.Content = stack;
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private async Task<(string? Source, bool Trimmed, double OriginalSeconds)> PrepareReferenceWithinLimitAsync(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return (null, false, 0);
        EnsureFfmpegBundled();
        string source;
        try
        {
            // Normalization is best effort: if the importer throws, the original file's full path
            // is used as is and the length check below still runs on it.
            source = await ReferenceVideoImporter.NormalizeAsync(path, CancellationToken.None);
        }
        catch
        {
            source = Path.GetFullPath(path);
        }

        double originalSeconds = 0;
        // Duration is probed after normalization, so the limit applies to the file that will
        // actually be used, not to the picked one.
        var info = await VideoProbe.GetInfoAsync(source);
        if (info.HasDuration)
        {
            originalSeconds = info.Seconds;
            if (info.Seconds > LongVideoLimits.MaxReferenceSeconds)
            {
                // PrepareReferenceVideoForUseAsync (.EditDialogs) asks before the trim and says when it fails; an
                // empty path (declined or failed) makes the caller abort the pick.
                var (prepared, cut, _) = await PrepareReferenceVideoForUseAsync(source);
                return (prepared.Length == 0 ? null : prepared, cut, originalSeconds);
#if false // the trim without asking; PrepareReferenceVideoForUseAsync (.EditDialogs) asks first and reports a failed trim
                var trimmed = await TrimReferenceVideoAsync(source);
                // A null path signals that no trimmed file exists; the caller treats an empty
                // source as "abort the pick", so a failed trim leaves the current reference video
                // untouched.
                return (trimmed, trimmed != null, originalSeconds);
#endif
            }
        }
        else if (BundledFfmpeg.Locate() == null)
        {
            // 探测不出时长又没有 ffmpeg：放行，由提取器按上限截取
            FooterStatusText.Text = "没有本地 ffmpeg，暂时无法确认视频长度；将按 3 分钟上限提取，超出部分会被截断。";
        }
        return (source, false, originalSeconds);
    }

    /// <summary>
    /// 把超长参考视频截成前 3 分钟，落在长视频工作区目录（原文件不动）。
    /// 优先流复制；复制失败时转码兜底。截取失败返回 null。
    /// </summary>
    private static async Task<string?> TrimReferenceVideoAsync(string source)
    {
        var ffmpeg = BundledFfmpeg.Locate();
        if (ffmpeg == null) return null;
        var dir = Path.Combine(AppPaths.RootDirectory, "long-video-trim");
        Directory.CreateDirectory(dir);
        var ext = Path.GetExtension(source);
        if (string.IsNullOrWhiteSpace(ext)) ext = ".mp4";
        // Output name is "<name>-3min<ext>" in one shared folder, so two sources with the same
        // file name map to the same trimmed file.
        var output = Path.Combine(dir, Path.GetFileNameWithoutExtension(source) + "-3min" + ext);

        // The trim length is fixed at 180 seconds here rather than read from LongVideoLimits; the
        // invariant culture keeps the decimal point stable for the ffmpeg argument.
        string seconds = 180d.ToString("0.###", CultureInfo.InvariantCulture);
        // The first attempt copies streams without re-encoding, which is fast but may fail for
        // some containers or codecs; "-y" lets a trim of the same file name overwrite an earlier
        // output.
        var copy = await BundledFfmpeg.RunAsync(ffmpeg, new[]
        {
            "-y", "-hide_banner", "-loglevel", "error",
            "-i", source, "-t", seconds,
            "-c", "copy", "-avoid_negative_ts", "make_zero",
            output
        }, CancellationToken.None);
        // A zero exit code alone is not enough; the output file must also exist before it is
        // trusted.
        if (copy.Started && copy.ExitCode == 0 && File.Exists(output)) return output;

        // Fallback run: re-encode to H.264/AAC with yuv420p so the trimmed clip opens in common
        // players, writing to the same output path.
        var reencode = await BundledFfmpeg.RunAsync(ffmpeg, new[]
        {
            "-y", "-hide_banner", "-loglevel", "error",
            "-i", source, "-t", seconds,
            "-c:v", "h264_mf", "-b:v", "8M", "-pix_fmt", "yuv420p",
            "-c:a", "aac_mf", "-b:a", "128k",
            output
        }, CancellationToken.None);
        return reencode.Started && reencode.ExitCode == 0 && File.Exists(output) ? output : null;
    }

    private async Task<bool> ConfirmReferenceVideoChangeAsync()
    {
        if (XamlRoot == null) return true;
        var dialog = new ContentDialog
        {
            Title = "换掉参考视频",
            PrimaryButtonText = "换掉重选",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };
        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(new TextBlock { Text = "已有参考时间轴、正在进行的步骤，以及生成计划。现在换掉参考视频，会清空这些进度。" });
        if (Project.IsAnalyzing) stack.Children.Add(new TextBlock { Text = "正在进行的分析会被取消，已产生的分析费不退。" });
        if (Project.IsGenerating) stack.Children.Add(new TextBlock { Text = "已在云端生成的分段任务会继续完成，但这里不再跟踪。" });
        stack.Children.Add(new TextBlock { Text = "可继续加参考素材，再重新识别时间轴。", Opacity = 0.66, FontSize = 12 });
        stack.Children.Add(new TextBlock { Text = "取消将保留当前参考视频和计划。", Opacity = 0.66, FontSize = 12 });
        dialog.Content = stack;
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private void SetReferenceVideoSource(string path)
    {
        Project.SetReferenceVideo(path);
        PreviewErrorBanner.Visibility = Visibility.Collapsed;
        _contextSegment = null;
        RenderTimeline();
        UpdateSegmentContext();
        PreviewPlayPauseIcon.Glyph = "\uE768";
        PreviewTimeText.Text = "00:00 / --:--";
        ReferenceVideoPlayer.Source = MediaSource.CreateFromUri(FileUri(path));
        // The element's MediaPlayer may not exist yet right after setting Source, so hooking is
        // tried now and again on the next dispatcher pass; HookPlayer ignores a player it has
        // already hooked.
        HookPlayer();
        DispatcherQueue.TryEnqueue(HookPlayer);
    }

    private void ClearReferenceVideoSource()
    {
        try
        {
            // Errors while detaching the source are swallowed so the project state below is
            // cleared regardless.
            Player?.Pause();
            ReferenceVideoPlayer.Source = null;
        }
        catch
        {
        }
        Project.ClearReferenceVideo();
        RenderTimeline();
    }

    public void LoadAnalysisSnapshot(LongVideoAnalysisSnapshot snapshot, string referenceVideoPath)
    {
        // The project is reset first so the images, subjects and plan below replace rather than
        // merge with earlier state.
        Project.ResetForLoadedAnalysis();
        if (!string.IsNullOrWhiteSpace(referenceVideoPath) && File.Exists(referenceVideoPath))
            SetReferenceVideoSource(referenceVideoPath);
        else
            ClearReferenceVideoSource();
        if (!string.IsNullOrWhiteSpace(snapshot.Project.IdentityImagePath)
            && File.Exists(snapshot.Project.IdentityImagePath))
        {
            Project.SetIdentity(snapshot.Project.IdentityImagePath!, "上次分析的身份图");
        }
        // Image paths that no longer exist on disk are skipped silently.
        Project.AddImages(snapshot.Project.ImagePaths.Where(File.Exists));
        if (snapshot.Project.Subjects.Count > 0)
            Project.ApplySubjects(snapshot.Project.Subjects, invalidateSegments: false);
        else if (snapshot.Project.PetImagePaths.Count > 0)
            Project.ApplySubjects(new[] { new JobSubject { Kind = "pet", Label = "宠物", ImagePaths = snapshot.Project.PetImagePaths.ToList() } }, invalidateSegments: false);
        Project.ApplyPlan(
            snapshot.Plan,
            snapshot.Project.IdentityIncluded,
            snapshot.Project.IdentityImagePath,
            snapshot.Directory);
        RenderTimeline();
    }

    public void SetFooterStatus(string text) => FooterStatusText.Text = text;

    // ---- 预览 ----

    private MediaPlayer? Player => ReferenceVideoPlayer.MediaPlayer ?? _player;

    private void HookPlayer()
    {
        var player = ReferenceVideoPlayer.MediaPlayer;
        // Returns early when there is no player or it is already hooked, so handlers are never
        // attached twice.
        if (player == null || ReferenceEquals(player, _player)) return;
        // Handlers are removed from the previous player so events from a replaced player stop
        // updating this view.
        if (_player != null)
        {
            _player.MediaOpened -= OnMediaOpened;
            _player.MediaFailed -= OnMediaFailed;
        }
        _player = player;
        _player.MediaOpened += OnMediaOpened;
        _player.MediaFailed += OnMediaFailed;
    }

    private void OnMediaOpened(MediaPlayer sender, object args)
    {
        // MediaPlayer events arrive off the UI thread, so the values are read here and applied
        // through the dispatcher.
        var duration = sender.PlaybackSession.NaturalDuration;
        var width = sender.PlaybackSession.NaturalVideoWidth;
        var height = sender.PlaybackSession.NaturalVideoHeight;
        DispatcherQueue.TryEnqueue(() =>
        {
            Project.SetReferenceDuration(duration, width, height);
            PreviewErrorBanner.Visibility = Visibility.Collapsed;
            RenderTimeline();
            UpdatePreviewControls();
            UpdateSegmentContext();
        });
    }

    private void OnMediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            PreviewErrorText.Text = $"无法预览此视频（可能是 HEVC 编码，系统缺少解码器）：{args.ErrorMessage}";
            PreviewErrorBanner.Visibility = Visibility.Visible;
            FooterStatusText.Text = "视频已选择，但本机预览解码失败；分析与生成不依赖本机预览。";
        });
    }

    // ---- 参考图 ----

    private void OnZoomSelectedImage(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        var path = Project.SelectedImagePath;
        if (string.IsNullOrWhiteSpace(path)) return;
        e.Handled = true;
        var paths = Project.Images.Select(image => image.Path).ToList();
        // IndexOf returns -1 if the selected path is no longer in the list; Math.Max falls back to
        // the first image.
        ImageViewer.ShowAsync(XamlRoot, paths, Math.Max(0, paths.IndexOf(path)), "参考图");
    }

    private void OnZoomTileImage(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement element && element.DataContext is LongVideoImageTile tile && !string.IsNullOrWhiteSpace(tile.Path))
        {
            e.Handled = true;
            Project.SelectedImage = tile;
            var paths = Project.Images.Select(image => image.Path).ToList();
            ImageViewer.ShowAsync(XamlRoot, paths, Math.Max(0, paths.IndexOf(tile.Path)), "参考图");
        }
    }

    private void OnZoomIdentity(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        var path = Project.IdentityImagePath;
        if (string.IsNullOrWhiteSpace(path)) return;
        e.Handled = true;
        ImageViewer.ShowAsync(XamlRoot, path, "出镜人物");
    }

    // ---- 时间轴渲染 ----

    private void OnSegmentsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
            foreach (var item in e.NewItems.OfType<LongVideoSegmentItem>())
                item.PropertyChanged += OnSegmentItemChanged;
        if (e.OldItems != null)
            foreach (var item in e.OldItems.OfType<LongVideoSegmentItem>())
                item.PropertyChanged -= OnSegmentItemChanged;
        RenderTimeline();
        // Every collection change drops the context segment, since the old reference may no longer
        // be in the list.
        _contextSegment = null;
        UpdateSegmentContext();
        UpdateSelectAllSegments();
    }

    private void OnSegmentItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(LongVideoSegmentItem.Status) or
            nameof(LongVideoSegmentItem.GeneratedOutputPath) or nameof(LongVideoSegmentItem.CanRetry))
        {
            RenderTimeline();
        }

        // 勾选 / 提交 / 可选状态变化时刷新全选框。
        if (e.PropertyName is nameof(LongVideoSegmentItem.IsSelected) or
            nameof(LongVideoSegmentItem.IsSubmitted) or nameof(LongVideoSegmentItem.CanSelect))
        {
            UpdateSelectAllSegments();
        }
    }

    private async void OnEditSegment(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: LongVideoSegmentItem segment }) await EditSegmentAsync(segment);
    }

    private void OnEditActiveSegment(object sender, RoutedEventArgs e)
    {
        var segment = _contextSegment;
        if (segment is not { HasGeneratedVideo: true })
        {
            FooterStatusText.Text = "先把播放头移到已生成的段，或从右侧分段计划点「剪辑」。";
            return;
        }
        _ = EditSegmentAsync(segment);
    }

    private async Task EditSegmentAsync(LongVideoSegmentItem segment)
    {
        // The orchestrator state is read before any checks and handed to the editor, which may
        // refuse to open while it is running.
        var orchestratorRunning = IsLongVideoOrchestratorRunning();

        if (string.IsNullOrWhiteSpace(segment.GeneratedOutputPath) || !File.Exists(segment.GeneratedOutputPath))
        {
            FooterStatusText.Text = "这段还没有视频可剪辑。";
            return;
        }

        // The clip editor does not open while orchestration runs; the only message shown for that
        // case asks the user to wait for orchestration to pause or finish.
        if (orchestratorRunning)
            FooterStatusText.Text = "请先等「长视频编排」暂停或完成，再剪辑分镜。";
        else await EditClip(segment);
    }
}
