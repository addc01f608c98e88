/*
 * Declares the composer page's working state as fields that any member of this partial page class
 * can read and write: flags, stored file paths, cancellation sources, a timer, a media player and
 * overlay grids. One static style-list cache is shared by every instance of the page. The only
 * method is a routed-event handler that hands off to ConfigureAccessoryRemovalAsync.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Windows.Input;
using Windows.Media.Playback;
using Windows.Media.Core;
using SkiaSharp;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using WinRT;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

/// <summary>真正的任务创建页——视频和图片都只在这里创建，不再跳转。</summary>
public sealed partial class ComposerPage : Page
{
    private bool _accessoryRemovalDialogOpen;
    private bool _syncingPublicBuyerShowBatches;
    /// <summary>
    /// MinValue sorts before every real timestamp, so it stands for "never synced" until a real
    /// time is stored.
    /// </summary>
    private DateTimeOffset _lastPublicBuyerShowSync = DateTimeOffset.MinValue;
    private bool _catalogPicking;
    private long _lastClientShootSubmitTick;
    private SubmissionFeedbackViewModel _precheckFeedback;
    private LibraryModel _styleIdentityModel;
    private ModelGroomingPreview _identityLookPreview;
    private bool _dropSubscribed;
    private int _thumbnailGeneration;
    private bool _plainPhotoHeadless;
    private bool _photoIdentityFaceMayBeCovered;
    private bool _liveVideoSubmitting;
    private Action<IReadOnlyList<string>> _longVideoImageSink;
    private CancellationTokenSource _longVideoPriceCts;
    private CancellationTokenSource _longVideoAnalysisCts;
    private int _longVideoAnalysisVersion;
    private LongVideoGenerationSession _longVideoGeneration;
    private bool _longVideoNarrationOpen;
    /// <summary>
    /// Compile-time constants, so every reference gets the same model name and instruction text,
    /// and changing them needs a rebuild.
    /// </summary>
    private const string LongVideoNarrationModel = "qwen-audio-3.1-tts-plus";
    private const string LongVideoNarrationInstruction = "像朋友聊天一样自然，语气松弛，语速稍快，句子之间连贯，不要每句停顿。";
    private bool _ownVoiceOpen;
    private StyleShootSelection _styleShootSelection;
    private StyleShootReference _styleShootPrepared;
    private string _restoredCoverAttempt;
    private string _styleShootMakeupPath;
    private string _styleShootMakeupDescription;
    private bool _styleMakeupAvailable;
    private string _styleShootOriginalReferencePath;
    private bool _styleShootHalfBodyHeroCrop;
    private string _styleShootFullBodyPath;
    private string _styleShootBodyReferencePath;
    private ShootBodyMetrics _styleShootBodyMetrics;
    private string _styleShootCaptureEvidencePath;
    private CaptureLook? _styleShootSuggestedCapture;
    private bool _styleShootSuggestedHeadless;
    /// <summary>
    /// Static, so the cached value outlives any single page instance and is seen by all of them.
    /// Null means nothing is cached. Besides the private and public style lists, the tuple stores a
    /// token, a base URL and a timestamp, so the cached lists can be matched to the account and
    /// server they came from and aged out.
    /// </summary>
    private static (string Token, string BaseUrl, DateTimeOffset At, List<StyleLibraryStyle> Private, List<PublicStyle> Public)? _styleListCache;
    private DispatcherQueueTimer _productVideoTimer;
    private bool _productVideoRestored;
    private string _productVideoPlayerUrl;
    private ScrollViewer _railScrollViewer;
    /// <summary>
    /// Starts at DateTime.MinValue, which is earlier than any real time, so this guard holds no
    /// recent time until one is assigned.
    /// </summary>
    private DateTime _railLoadGuard = DateTime.MinValue;
    // 列表聚焦时的 SelectionChanged 不会改参考视频（否则会和用户正在点的条目赛跑）
    private bool _suppressReferenceVideoListSync;
    private TeachingTip _releaseFeatureTip;
    private string _releaseFeatureMode;
    /// <summary>
    /// Nullable gives a third "not yet decided" value besides wide and narrow, like
    /// _imageWorkspaceIsWide below.
    /// </summary>
    private bool? _videoWorkspaceIsWide;
    private string _playingReferencePath;
    private bool _lastIsVideoTask;
    private string _longPreviewRepairPath;
    private MediaPlayer _referencePreviewMedia;
    private bool _referencePreviewFailed;
    private int _referencePreviewGeneration;
    private const string VideoIdentityDialogTitle = "需要指定出镜人物";
    private bool _videoWorkflowOpen;
    private bool _originalWorkflowProbeStarted;
    private Grid _whiteModelOverlay;
    private Grid _whiteModelOverlayHost;
    private CancellationTokenSource _whiteModelLifetime;
    private WhiteModelJobState _whiteModelJob;
    /// <summary>附件用临时路径，专用于服饰/图片参考。</summary>
    private string _photoClothingPath, _photoReferencePath, _photoReferencePreviewPath;
    private bool _resizeQueued;
    /// <summary>工作台是否经过一次真实探测（隐藏标签里读不到 VisualState）</summary>
    private bool _workspaceProbeStarted;
    /// <summary>上次应用的工作台模式（null = 未知，强制应用一次）。</summary>
    private bool? _imageWorkspaceIsWide;
    private IReadOnlyList<string> _lastImageSnapshot;
    private bool _imageLimitNoticeOpen;

    /// <summary>
    /// Event handlers must return void, so this handler is async void and awaits the task. Any
    /// exception from ConfigureAccessoryRemovalAsync is rethrown on the UI synchronization context
    /// instead of reaching whoever raised the event.
    /// </summary>
    private async void OnConfigureAccessoryRemoval(object sender, RoutedEventArgs e) =>
        await ConfigureAccessoryRemovalAsync();
}
