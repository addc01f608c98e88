/*
 * Handles removal of photo and video sources, lays out the video and photo workspaces for narrow
 * or wide windows, builds the page, and wires its view-model callbacks. ResizeWorkspacePreviews is
 * the layout hub. It picks a compact flag from the video card width and rewrites the hint texts
 * from the view-model mode flags. It then calls ConfigureLeftColumn and ApplyPhotoCaptureLayout
 * (which delegates to PositionWorkspace) before setting heights read from scroll viewers'
 * ActualHeight, so it relies on a prior layout pass. Probe routines driven by environment settings
 * switch modes in a fixed order, wait for layout, and then capture state or assert reference-video
 * playback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// The removal takes effect only when the clicked button's Tag holds an ExtraImageSlot. The
    /// image set is remembered before the slot is removed, so the saved state still includes this
    /// slot.
    /// </summary>
    private void OnRemovePhotoClothingTile(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: ExtraImageSlot slot }) return;
        RememberImageSet();
        // The primary slot has its own removal path; every other slot is removed by reference.
        if (slot.IsPrimary) ViewModel.RemovePrimaryImage();
        else ViewModel.RemoveImageSlot(slot);
        RefreshPhotoGallery();
        // The removal is reported after the gallery refresh, so the report runs against the
        // already-updated gallery.
        ReportPhotoClothingRemoved(slot);
    }
    private void OnRemovePhotoReference(object sender, RoutedEventArgs e)
    {
        // The reference is matched by path against _photoReferencePath; with no match nothing is
        // removed, but the gallery is still refreshed.
        var image = ViewModel.StyleReferenceImages.FirstOrDefault(i => i.Path == _photoReferencePath);
        if (image is not null) ViewModel.RemoveStyleReferenceImage(image);
        RefreshPhotoGallery();
    }
    private void OnRemoveSelectedVideoSource(object sender, RoutedEventArgs e)
    {
        // With no previewed source path this does nothing.
        var path = ViewModel.VideoSourcePreviewPath;
        if (path is not null) ViewModel.RemoveVideoSource(path);
    }

    private void ResizeWorkspacePreviews()
    {
        // Compact means the card has been measured (width above 0) and is narrower than 440. An
        // unmeasured card at width 0 counts as wide. For example, at width 400, columns 2 and 3
        // collapse to zero, the two buttons drop to row 1 in columns 0 and 1, and the summary
        // moves to row 2 spanning 2 columns.
        var compact = VideoCard.ActualWidth > 0 && VideoCard.ActualWidth < 440;
        for (var column = 2; column < 4; column++)
        {
            VideoCaptureOptions.ColumnDefinitions[column].Width = compact
                ? new GridLength(0)
                : new GridLength(1, GridUnitType.Star);
        }
        Grid.SetColumn(OriginalWorkflowButton, compact ? 0 : 2);
        Grid.SetRow(OriginalWorkflowButton, compact ? 1 : 0);
        Grid.SetColumn(SelfDirectedModeChoice, compact ? 1 : 3);
        Grid.SetRow(SelfDirectedModeChoice, compact ? 1 : 0);
        Grid.SetRow(VideoSceneEditSummary, compact ? 2 : 1);
        Grid.SetColumnSpan(VideoSceneEditSummary, compact ? 2 : 4);

        VideoDetailsHint.Text = ViewModel.IsVideoSingle ? "可拖入图片" : "仅单套使用";
        // The checks run in order: group, then collection, then single mode with more than one
        // image, so a group setting wins over a collection setting.
        VideoSourcesSubtitle.Text = ViewModel.IsVideoGroup
            ? "每张图是一位出镜人物，至少添加两位。"
            : ViewModel.IsVideoCollection
                ? "每张图是一套穿搭，按照片顺序逐段展示。"
                : ViewModel.AllImagePaths.Count > 1
                    ? "当前按单套处理：多张图只算同一套的角度/细节；要两套都展示请选「多套合集」。"
                    : "全身照=整套可见穿搭；半身照=可见部分；同套角度/细节也放这里。";
        VideoIdentityHeading.Text = ViewModel.IsVideoGroup
            ? "02  同框人物"
            : ViewModel.IsVideoCollection
                ? "02  穿搭顺序"
                : "02  出镜人物（只给脸 / 发型）";
        // Live video picks its note first; otherwise keeping the reference identity outranks a
        // specified model, and the self-directed flag only chooses between the two wording
        // variants.
        VideoIdentityNote.Text = ViewModel.IsLiveVideo
            ? (ViewModel.VideoUsesSpecifiedModel
                ? "只取指定人物的脸、完整头、发型；不取身体、衣服、配饰、背景。身体和穿搭来自 01 的素材。"
                : "沿用 01 / 参考图里的人物；01 只有商品时用 03 参考图里的人物。")
            : ViewModel.VideoPreservesReferenceIdentity
                ? "保留参考视频原人物：脸、发型、身体都不换；客户图片只提供服装。"
                : ViewModel.VideoUsesSpecifiedModel
                    ? (ViewModel.IsSelfDirectedVideo
                        ? "只取脸、完整头、发型；身体和穿搭来自第1张穿搭素材。"
                        : "只取脸、完整头、发型；不取身体、衣服、配饰、背景。身体、肤色、体型来自参考视频。")
                    : ViewModel.IsSelfDirectedVideo
                        ? "沿用第1张穿搭照片的人物；平铺图请指定模特。"
                        : "从 01 的主商品/穿搭图里取人物；只取脸和发型。01 的衣服仍按主穿搭替换。01 里没有识别到脸时，提交前会请你指定模特头像。";
        VideoReferenceNote.Text = ViewModel.IsSelfDirectedVideo
            ? "参考视频可选：按视频的动作、镜头与节奏编排，不添加固定标题。"
            : ViewModel.IsVideoCollection
                ? "参考视频提供动作与镜头；按照片顺序安排分段，一段展示一套。"
                : ViewModel.IsVideoGroup
                    ? "所有人物在同一画面出镜；建议参考视频与上传人物数量一致。"
                    : ViewModel.IsOriginalMode
                        ? "参考视频提供动作、场景和镜头思路，结合当前穿搭拍摄新片。"
                        : "参考视频只提供动作、运镜和场景，人物和穿搭来自前两栏。";
        VideoSourceAddButton.Content = "从文件夹选择";
        VideoDetailsButton.Content = "添加搭配";
        PhotoDetailsButton.Content = "添加细节图";
        VideoReferenceErrors.Visibility = ViewModel.Video.HasErrors ? Visibility.Visible : Visibility.Collapsed;

        // A null wide flag reads as false, so a workspace is laid out narrow until the flag has
        // been set.
        var videoWide = _videoWorkspaceIsWide.GetValueOrDefault();
        var imageWide = _imageWorkspaceIsWide.GetValueOrDefault();
        // The minimum left-column height is 320 for video and 290 for photos; it only applies in
        // wide mode.
        ConfigureLeftColumn(VideoLeftScroll, VideoLeftColumn, VideoBodyViewport, VideoIdentityScroll, videoWide, 320);
        ApplyPhotoCaptureLayout();
        ConfigureLeftColumn(ImageLeftScroll, ImageLeftColumn, ImageBodyViewport, ImageIdentityScroll, imageWide, 290);

        // Height NaN lets the element size to its content in narrow mode; in wide mode it matches
        // the scroll viewer's measured height.
        VideoClothingBorder.Height = videoWide ? VideoClothingScroll.ActualHeight : double.NaN;
        PhotoClothingBorder.Height = imageWide ? ImageClothingScroll.ActualHeight : double.NaN;
        AppearanceCard.MinHeight = 0;
        // In wide mode the identity card is at least 300 high, or the full body viewport height if
        // that is larger.
        ImageIdentityCard.MinHeight = imageWide ? Math.Max(300, ImageBodyViewport.ActualHeight) : 0;
        // Product video keeps an auto-height card and an always-visible scrollbar, so long content
        // scrolls instead of being clipped to the viewport.
        VideoCard.Height = videoWide && !ViewModel.IsProductVideo ? VideoPhotographyScroll.ActualHeight : double.NaN;
        VideoPhotographyScroll.VerticalScrollBarVisibility = ViewModel.IsProductVideo
            ? ScrollBarVisibility.Visible
            : ScrollBarVisibility.Auto;
        PhotoReferenceBorder.Height = double.NaN;
        // Narrow layouts use fixed gallery and player heights (240, 360, 340) because the stacked
        // columns give them no bounded space to stretch into.
        VideoSourceGallery.Height = videoWide ? double.NaN : 240;
        PhotoClothingGallery.Height = imageWide ? double.NaN : 240;
        PhotoBatchGallery.Height = imageWide ? double.NaN : 360;
        VideoReferencePlayer.Height = videoWide ? double.NaN : 340;
        PhotoReferenceGallery.Height = imageWide ? PhotoReferenceGalleryHeight() : 340;
        LiveReferenceGallery.Height = videoWide ? double.NaN : 340;
    }

    /// <summary>
    /// Computes the height left for the reference gallery in the wide photo layout. It returns NaN
    /// (auto) when the border's child is not a Grid or nothing is measured yet, and never less than
    /// 220.
    /// </summary>
    private double PhotoReferenceGalleryHeight()
    {
        if (PhotoReferenceBorder.Child is not Grid grid) return double.NaN;
        // ViewportHeight is preferred; ActualHeight is the fallback when the viewport has not
        // reported a size.
        var available = ImagePhotographyScroll.ViewportHeight > 0
            ? ImagePhotographyScroll.ViewportHeight
            : ImagePhotographyScroll.ActualHeight;
        if (available <= 0) return double.NaN;

        var used = PhotoReferenceBorder.Padding.Top + PhotoReferenceBorder.Padding.Bottom;
        for (var row = 0; row < grid.RowDefinitions.Count; row++)
        {
            // Row 2 is the row that absorbs the remaining space, so its own height is left out of
            // the sum.
            if (row != 2) used += grid.RowDefinitions[row].ActualHeight;
        }
        // Spacing is counted once between each pair of rows, so 4 rows add 3 spacings.
        used += Math.Max(0, grid.RowDefinitions.Count - 1) * grid.RowSpacing;
        used += ImagePhotographyCard.RowSpacing;
        used += ImagePhotographyCard.RowDefinitions[0].ActualHeight;
        // For example, with 800 available and 300 used, the result is 800 − 300 − 12 = 488. With
        // 400 available, 400 − 300 − 12 = 88, which is raised to 220.
        return Math.Max(220, available - used - 12);
    }

    private void ApplyPhotoCaptureLayout()
    {
        var wide = _imageWorkspaceIsWide.GetValueOrDefault();
        // For product photos, hideIdentity collapses the identity column and row.
        PositionWorkspace(ImageColumns, ImageBodyViewport, ImageLeftScroll, ImageIdentityScroll,
            ImagePhotographyScroll, wide, ImageBodyViewport.ActualHeight, ViewModel.IsProductPhoto);
        // The photography column gets a permanent scrollbar only in wide mode; narrow mode
        // disables it because the outer viewport scrolls instead.
        ImagePhotographyScroll.VerticalScrollBarVisibility = wide
            ? ScrollBarVisibility.Visible
            : ScrollBarVisibility.Disabled;
    }

    /// <summary>
    /// In wide mode the grid is at least minimumClothingHeight tall: with viewport 250 and minimum
    /// 320 it becomes 320. Row 0 takes the star share and the scroll viewer scrolls itself. In
    /// narrow mode everything is auto-sized and scrolling is disabled.
    /// </summary>
    private static void ConfigureLeftColumn(ScrollViewer scroll, Grid grid, ScrollViewer viewport,
        ScrollViewer identity, bool wide, double minimumClothingHeight)
    {
        grid.Height = wide ? Math.Max(viewport.ActualHeight, minimumClothingHeight) : double.NaN;
        grid.RowDefinitions[0].Height = wide ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        // The row span is reset to 1 on every pass, so any span left from an earlier layout does
        // not persist.
        Grid.SetRowSpan(scroll, 1);
        scroll.VerticalScrollMode = wide ? ScrollMode.Enabled : ScrollMode.Disabled;
        scroll.VerticalScrollBarVisibility = wide ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
    }

    /// <summary>
    /// Wide mode places clothing, identity, and photography side by side in columns 0, 1, and 2 of
    /// a single row, each scrolling on its own while the outer viewport is frozen. Narrow mode
    /// stacks them in rows 0–2 of column 0 and lets only the outer viewport scroll.
    /// </summary>
    private static void PositionWorkspace(Grid columns, ScrollViewer viewport, ScrollViewer clothing,
        ScrollViewer identity, ScrollViewer photography, bool wide, double height, bool hideIdentity = false)
    {
        columns.Height = wide ? height : double.NaN;
        columns.RowSpacing = wide ? 0 : 14;
        viewport.VerticalScrollBarVisibility = wide ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
        viewport.VerticalScrollMode = wide ? ScrollMode.Disabled : ScrollMode.Enabled;

        columns.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
        // The identity column is a fixed 176 wide; it is 0 when narrow or when identity is hidden.
        columns.ColumnDefinitions[1].Width = wide && !hideIdentity ? new GridLength(176) : new GridLength(0);
        columns.ColumnDefinitions[2].Width = wide ? new GridLength(0.85, GridUnitType.Star) : new GridLength(0);
        columns.RowDefinitions[0].Height = wide ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        columns.RowDefinitions[1].Height = hideIdentity ? new GridLength(0) : GridLength.Auto;
        // In wide mode row 2 collapses because photography moves to row 0, column 2.
        columns.RowDefinitions[2].Height = wide ? new GridLength(0) : GridLength.Auto;

        Grid.SetColumn(clothing, 0);
        Grid.SetRow(clothing, 0);

        // When the identity viewer sits inside a Grid named VideoIdentityHost, the host is moved
        // instead, so the viewer stays inside it.
        FrameworkElement identityHost = identity.Parent is Grid { Name: "VideoIdentityHost" } host
            ? host
            : identity;
        Grid.SetColumn(identityHost, wide ? 1 : 0);
        Grid.SetRow(identityHost, wide ? 0 : 1);
        if (identityHost is Grid hostGrid)
        {
            hostGrid.RowDefinitions[0].Height = wide ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        }

        Grid.SetColumn(photography, wide ? 2 : 0);
        Grid.SetRow(photography, wide ? 0 : 2);
        Grid.SetRowSpan(photography, 1);

        // The clothing viewer never scrolls itself in either mode.
        clothing.VerticalScrollMode = ScrollMode.Disabled;
        clothing.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        identity.VerticalScrollMode = wide ? ScrollMode.Enabled : ScrollMode.Disabled;
        identity.VerticalScrollBarVisibility = wide ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        photography.VerticalScrollMode = wide ? ScrollMode.Enabled : ScrollMode.Disabled;
        photography.VerticalScrollBarVisibility = wide ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
    }

    /// <summary>
    /// Initial and maximum count of 1, so only one holder can be inside at a time.
    /// </summary>
    private readonly SemaphoreSlim _submitInputGate = new(1, 1);
    public ViewModels.LiveVideoViewModel LiveVideo { get; } = new();
    private IReadOnlyList<string> _styleShootBackgroundPaths = Array.Empty<string>();
    private bool _useStyleMakeup = true;
    private IReadOnlyList<string> _styleShootActionEvidencePaths = Array.Empty<string>();
    /// <summary>
    /// Each per-player entry keeps its handler delegate, because detaching an event in C# requires
    /// the same delegate instance.
    /// </summary>
    private readonly Dictionary<MediaPlayerElement, (PhotoBatchSelection Item, PropertyChangedEventHandler Handler)> _batchVideoPlayers = new();
    private readonly Dictionary<MediaPlayerElement, string> _batchVideoPlayerPaths = new();
    private readonly Dictionary<MediaPlayerElement, (Windows.Media.Playback.MediaPlaybackSession Session, TypedEventHandler<Windows.Media.Playback.MediaPlaybackSession, object> Handler)> _batchVideoPlaybackEvents = new();
    private readonly Dictionary<MediaPlayerElement, (Windows.Media.Playback.MediaPlayer Player, TypedEventHandler<Windows.Media.Playback.MediaPlayer, Windows.Media.Playback.MediaPlayerFailedEventArgs> Handler)> _batchVideoFailureHandlers = new();
    /// <summary>
    /// Ticks every second once started.
    /// </summary>
    private readonly DispatcherTimer _submissionFeedbackTimer = new() { Interval = TimeSpan.FromSeconds(1) };

    public ComposerPage()
    {
        // When no application view model exists, standalone view models are created so the page
        // can still be constructed.
        ViewModel = App.ViewModel?.Composer ?? new ComposerViewModel(_ => { });
        ShootingSettings = App.ViewModel?.Settings ?? new SettingsViewModel();
        ViewModel.EnableSubmissionFeedback = true;
        // XamlRoot is read when the prompt is requested, not when the page is constructed.
        ViewModel.ReferenceVideoTrimPromptRequested = prompt => ShowVideoTrimPromptAsync(XamlRoot, prompt);
        // Cached navigation keeps this page instance, and the view-model hooks set here, across
        // navigations.
        NavigationCacheMode = NavigationCacheMode.Enabled;

        ProductVideo = new ProductVideoViewModel(
            Services.HttpClient,
            ProductVideoEndpoint,
            AppPaths.RootDirectory,
            Services.Logger.Write,
            Services.ResolveOutputDirectory);
        InitializeComponent();
        // These callbacks are assigned after InitializeComponent, so the named controls they use
        // already exist.
        ViewModel.BeforeImageSubmitAsync = BeforeComposerSubmitAsync;
        // Batch video submit reuses the normal submit click handler, with the footer button as
        // sender.
        ViewModel.VideoBatchSubmitRequested = () => Submit_Click(VideoFooterSubmit, new RoutedEventArgs());
        ViewModel.VideoIdentityHeadRequested =
            request => RequestVideoIdentityHeadAsync(request);
        ViewModel.VideoIdentityRequested = AskVideoIdentityAsync;
        // Ctrl+Z puts back the images the last removal took (the removals remember the set).
        var undo = new KeyboardAccelerator { Key = Windows.System.VirtualKey.Z, Modifiers = Windows.System.VirtualKeyModifiers.Control };
        undo.Invoked += OnUndoRemove;
        KeyboardAccelerators.Add(undo);
        WarnIfElevated();
        ProductVideoRailList.Loaded += (_, _) => HookProductVideoRailScroll();
        ApplyPresetPathsFromEnvironment();
        // Product-video polling stops whenever the page leaves the visual tree.
        Unloaded += (_, _) => StopProductVideoPolling();
    }

    public SettingsViewModel ShootingSettings { get; }

    /// <summary>
    /// Selects the reference video, warns on the status bar if its container needs a compatible
    /// copy, then runs the timestamp check and returns its result. App.ViewModel must be non-null
    /// here.
    /// </summary>
    async Task<bool> SetVideoPathAndCheckAsync(string path)
    {
        ViewModel.SetVideoPath(path);
        var compatibility = ReferenceVideoCompatibility.Inspect(path);
        if (compatibility.NeedsNormalization)
        {
            App.ViewModel!.StatusBar =
                $"视频封装不兼容当前线路要求（{string.Join("、", compatibility.Reasons)}），正在生成 H.264/AAC-LC 兼容副本…";
        }
        var ok = await ViewModel.CheckSelectedVideoTimestampAsync();
        if (!ok)
        {
            // If the path survived the check, the failure shows the submit error or a generic
            // re-select message. A cleared path means the selection was cancelled without
            // trimming.
            App.ViewModel!.StatusBar = ViewModel.Video.Path is not null
                ? (ViewModel.HasSubmitError ? ViewModel.SubmitError! : "参考视频尚未完成选入，请重新选择。")
                : "未截取视频，已取消这次选入；可重新选择 15 秒以内的视频。";
        }
        return ok;
    }

    private void OnImageIdentityChecked(object sender, RoutedEventArgs e)
    {
        // A radio button's string Tag must parse as an integer mode index, or the change is
        // ignored.
        if (sender is not RadioButton { IsChecked: true, Tag: string tag }
            || !int.TryParse(tag, out var index)) return;
        // Index 0 clears both the look preview and the specified identity, and returns without
        // storing the mode index.
        if (index == 0)
        {
            _identityLookPreview = null;
            _styleIdentityModel = null;
            ViewModel.SetIdentityLookActive(false);
            ViewModel.ClearSpecifiedIdentity();
            return;
        }
        else if (index == 3)
        {
            // Same-person mode deliberately ignores a saved AI identity.
            _identityLookPreview = null;
            _styleIdentityModel = null;
            ViewModel.SetIdentityLookActive(false);
            // Index 3 also drops any appearance image, then falls through to store the index like
            // the other modes.
            if (ViewModel.HasAppearanceImage) ViewModel.ClearAppearanceImage();
        }
        ViewModel.ImageIdentityModeIndex = index;
    }

    private void OnIdentityPreviewSizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    /// <summary>
    /// Captures UI snapshots into the folder named by AIVIDEO_STUDIO_PROBE_SHOT, which must be set.
    /// The delays let layout settle after each mode switch before capture. The last step leaves
    /// image mode with appearance mode on.
    /// </summary>
    private async Task CaptureWorkspaceProbeAsync()
    {
        var folder = Environment.GetEnvironmentVariable("AIVIDEO_STUDIO_PROBE_SHOT")!;
        Directory.CreateDirectory(folder);
        var video = Path.Combine(folder, "video.json");
        var image = Path.Combine(folder, "image.json");
        var live = Path.Combine(folder, "live.json");

        ViewModel.IsImageMode = false; ViewModel.VideoPresentationIndex = 0; ViewModel.IsAppearanceMode = false;
        ViewModel.VideoCaptureIndex = 3; await Task.Delay(700);
        await VideoStudioShot.CaptureAsync(this, video);

        ViewModel.IsImageMode = false; ViewModel.VideoPresentationIndex = 0;
        ViewModel.VideoCaptureIndex = 3; ViewModel.IsAppearanceMode = true;
        await Task.Delay(300);
        await VideoStudioShot.CaptureAsync(this, Path.Combine(folder, "video-appearance.json"));
        ViewModel.IsAppearanceMode = false;

        ViewModel.IsImageMode = false; ViewModel.VideoPresentationIndex = 3;
        ViewModel.VideoCaptureIndex = 3; await Task.Delay(300);
        await VideoStudioShot.CaptureAsync(this, Path.Combine(folder, "live-standby.json"));

        ViewModel.IsImageMode = true; await Task.Delay(200);
        await VideoStudioShot.CaptureAsync(this, image);

        ViewModel.IsImageMode = true; ViewModel.IsAppearanceMode = true;
        await Task.Delay(300);
        await VideoStudioShot.CaptureAsync(this, Path.Combine(folder, "image-appearance.json"));
    }

    /// <summary>
    /// Runs a fixed sequence of reference-preview checks, throwing InvalidOperationException at the
    /// first failure. evidence.json is written only if every check passed, which is why its flags
    /// are written as constants.
    /// </summary>
    private async Task CaptureReferencePreviewProbeAsync(string folder, string path)
    {
        ViewModel.IsImageMode = false;
        ViewModel.VideoPresentationIndex = 0;
        ViewModel.VideoCaptureIndex = 2;
        await Task.Delay(700);

        await SetVideoPathAndCheckAsync(path);
        var player = VideoReferencePlayer.MediaPlayer
            ?? throw new InvalidOperationException("Missing native player");
        player.IsMuted = true;
        var retry = 0;
        // Polls up to 80 × 100 ms (8 seconds) for the player to report a duration.
        while (retry < 80 && player.PlaybackSession.NaturalDuration.TotalSeconds <= 0)
        {
            await Task.Delay(100);
            retry++;
        }

        var duration = player.PlaybackSession.NaturalDuration.TotalSeconds;
        if (VideoReferencePlayer.Source is null || duration <= 0 || player.PlaybackSession.NaturalVideoWidth == 0)
            throw new InvalidOperationException("Lookbook selected reference did not decode");

        var previousSource = VideoReferencePlayer.Source;
        // Refreshing with an unchanged path must keep the same Source instance, not reload it.
        UpdateVideoReferencePlayer();
        if (!ReferenceEquals(previousSource, VideoReferencePlayer.Source))
            throw new InvalidOperationException("Unchanged reference reset");

        // Playback must advance within 1.2 seconds of Play.
        player.Play();
        await Task.Delay(1200);
        var position = player.PlaybackSession.Position.TotalSeconds;
        player.Pause();
        if (position <= 0)
            throw new InvalidOperationException("Lookbook native playback did not advance");

        ViewModel.SetVideoPath(null);
        UpdateVideoReferencePlayer();
        if (VideoReferencePlayer.Source is not null)
            throw new InvalidOperationException("Cleared reference retained source");
        await SetVideoPathAndCheckAsync(path);
        if (VideoReferencePlayer.Source is null)
            throw new InvalidOperationException("Reselected reference missing");

        // With capture index 0, setting the path directly must show the placeholder and no source
        // until the timestamp check has prepared the video.
        ViewModel.VideoCaptureIndex = 0;
        await Task.Delay(100);
        ViewModel.SetVideoPath(path);
        UpdateVideoReferencePlayer();
        var heldRawSource = VideoReferencePlayer.Source is null;
        var showingPlaceholder = VideoReferenceFallback.Visibility == Visibility.Visible;
        if (!heldRawSource || !showingPlaceholder)
            throw new InvalidOperationException("Raw reference was previewed before preparation");

        if (!await ViewModel.CheckSelectedVideoTimestampAsync())
            throw new InvalidOperationException(
                $"Reference-follow preparation failed: {ViewModel.SubmitError}");
        await Task.Delay(200);
        UpdateVideoReferencePlayer();
        if (VideoReferencePlayer.Source is null)
            throw new InvalidOperationException("Required reference missing");

        ViewModel.VideoCaptureIndex = 2;
        await Task.Delay(200);
        if (VideoReferencePlayer.Source is null)
            throw new InvalidOperationException("Returning to Lookbook lost reference");

        // Switching to image mode must drop the video source.
        ViewModel.IsImageMode = true;
        await Task.Delay(200);
        if (VideoReferencePlayer.Source is not null)
            throw new InvalidOperationException("Photo retained video source");

        await File.WriteAllTextAsync(Path.Combine(folder, "evidence.json"),
            JsonSerializer.Serialize(new
            {
                duration,
                position,
                visiblyPlaying = true,
                sourceStable = true,
                requiredReferencePreserved = true,
                lookbookReturnKept = true,
                heldRawSource,
                showingPlaceholder,
                photoRetainedVideo = false
            }));
    }

    /// <summary>
    /// The element counts as fitting if its transformed bounds lie within the viewport height, with
    /// 1 pixel of tolerance at each edge. For example, Y −0.5 and height 100 in a 100-high viewport
    /// ends at 99.5 ≤ 101, so it fits.
    /// </summary>
    private static bool FitsViewport(FrameworkElement element, FrameworkElement viewport)
    {
        var bounds = element.TransformToVisual(viewport)
            .TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        return bounds.Y >= -1 && bounds.Y + bounds.Height <= viewport.ActualHeight + 1;
    }

    /// <summary>
    /// Returns true only when the user picks the primary (trim) button; closing or cancelling
    /// returns false. The maximum seconds are shown with no decimals.
    /// </summary>
    internal static async Task<bool> ShowVideoTrimPromptAsync(
        XamlRoot root, ReferenceVideoTrimPrompt prompt)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = $"将视频剪到 {prompt.MaximumSeconds:0} 秒内？",
            Content = $"原视频时长 {prompt.SourceDurationText}。Studio 会从视频开头保留前 {prompt.MaximumSeconds:0} 秒，画幅和原始清晰度保持不变。",
            PrimaryButtonText = "保存前15秒并继续",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
}
