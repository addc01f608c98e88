/*
 * Holds only the private state of the sealed partial ShellPage class, with no methods in this
 * part. Its fields cover the first-run guided tour, a counter and cached pages for tour
 * navigation, release records and flags for background and manual upgrades, top-up polling, a
 * single-dialog gate, property-change subscriptions and sub-account management.
 */
using System.ComponentModel;
using System.Threading;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.Core.Services;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// 主框架页：导航、云端账号、充值、对账、升级检查与子账号管理。
/// </summary>
public sealed partial class ShellPage : Page
{
    // 首次引导状态。
    private AIVideoStudio.Core.Services.GuidedTourProgressStore _guideStore;
    private AIVideoStudio.Core.Services.GuidedTourSession _guideSession;
    private bool _guidePaused;
    private bool _guideRehearsal;
    private bool _guideLoaded;
    private bool _guideSignedIn;
    private string _guideMessage;
    // 引导提示气泡。
    private Microsoft.UI.Xaml.Controls.TeachingTip _guideTip;

    // 引导切换页面的代号：每次切换递增，迟到的加载会被丢弃。
    // 引导期间缓存的页面实例。
    private int _guideLocationGeneration;
    private StudioPage _guideStudio;
    private ModelLibraryPage _guideModels;

    private bool _navigating;

    // 千川接入探测的版本号守卫：旧探测不覆盖新状态。
    private int _qianchuanAccessVersion;

    // 启动时升级检查拿到的最新正式版；空表示尚未确认有可装的新版。
    private ClientRelease _pendingRelease;

    // 后台静默升级发现的新版；空表示尚未发现。
    private ClientRelease _pendingAutoUpdate;
    // 后台静默升级状态。
    private bool _autoUpdateRunning;
    private ClientRelease _autoUpdateRelease;
    private string _autoUpdateSetup;
    private bool _autoUpdateDownloading;
    /// <summary>
    /// The background upgrade keeps its own cancellation source as a field, so stopping it can be
    /// requested after the method that started it has returned.
    /// </summary>
    private System.Threading.CancellationTokenSource _autoUpdateCancellation;
    private bool _autoUpdateClosingForRestart;
    private bool _autoUpdateRetryScheduled;

    // 手动检查并安装升级的下载状态。
    private bool _updateDownloading;
    /// <summary>
    /// The manual upgrade download has a cancellation source separate from the background one, so
    /// each can be cancelled on its own.
    /// </summary>
    private System.Threading.CancellationTokenSource _updateDownloadCancellation;
    private bool _updateDialogClosingForUpdate;

    // 会话过期提示已弹出的去重标记。
    private bool _sessionExpiredPromptOpen;
    // 充值弹窗「后台轮询到账」的取消源。
    private CancellationTokenSource _topUpPolling;
    // 最近一笔充值订单号；0 = 尚未拿到。
    private long _topUpOrderId;
    // 充值弹窗打开中。
    private bool _topUpDialogOpen;
    // 统一 ContentDialog 单例闸：WinUI 每个 XamlRoot 同一时刻只允许一个对话框。
    private bool _dialogOpen;
    // 订阅当前可见页面的设置变更。
    private System.ComponentModel.INotifyPropertyChanged _composerNoticed;
    // 订阅余额变更。
    private System.ComponentModel.INotifyPropertyChanged _mainNoticed;
    // 联系客服对话框开着。
    private bool _contactDialogOpen;

    // 子账号管理弹窗的局部状态。
    private bool _admAimingDeleted;
    /// <summary>
    /// As a reference-type field, this starts as null until a sub-account is assigned to it.
    /// </summary>
    private AIVideoStudio.Core.Services.CloudSubaccountInfo _admSelected;
    private bool _admDeleteArmed;
}
