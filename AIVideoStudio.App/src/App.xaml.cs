/*
 * Starts the app as a single instance and routes a payment-return link to the main window. The
 * constructor looks for such a link on the command line. A second process hands the link to the
 * running instance, or shows a notice, and then exits. The first process configures services and
 * crash logging, then starts an activation server whose callback is HandlePayReturn. A link can
 * arrive before the main window exists, so HandlePayReturn parks it in _pendingPayReturn under
 * PayReturnGate, and OnLaunched drains it. ApplyPayReturn then runs on the UI thread to raise the
 * window and refresh the account.
 */
using System.Runtime.InteropServices;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Platform.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using WinRT.Interop;

namespace AIVideoStudio.App
{
    public partial class App : Application
    {
        private MainWindow? _window;
        /// <summary>
        /// These statics are shared with MainWindow, whose constructor assigns ViewModel, Window
        /// and MainWindowHandle. The static pay-return path reads them without an App instance.
        /// </summary>
        public static MainViewModel? ViewModel { get; set; }
        public static MainWindow? Window { get; set; }
        public static IntPtr MainWindowHandle { get; set; }

        /// <summary>支付宝回跳该链接、被新进程转交来，但主窗口当时还没建好时先暂存，建好后再办。</summary>
        private static readonly object PayReturnGate = new();
        /// <summary>
        /// Holds at most one link. A newer link arriving before the window exists overwrites the
        /// older one. It is read and written only while PayReturnGate is held.
        /// </summary>
        private static string? _pendingPayReturn;

        // 唤起主窗口要用的系统原语。SW_RESTORE：从最小化里还原，而不只是“让窗口亮相”。
        [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr hWnd);
        private const int SW_RESTORE = 9;

        /// <summary>启动阶段的自检落点。和 Logger 一样是本机本地的，不碰用户数据目录。写失败也不能影响启动。</summary>
        private static void StartupDiagnostic(string message)
        {
            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AIVideoStudio");
                Directory.CreateDirectory(dir);
                // Appends rather than overwrites, so the file keeps lines from every run, each
                // prefixed with the local time in round-trip "O" format.
                File.AppendAllText(Path.Combine(dir, "startup-diagnostic.log"), DateTime.Now.ToString("O") + " " + message + Environment.NewLine);
            }
            catch
            {
            }
        }

        public App()
        {
            StartupDiagnostic("App constructor entered");

            // 单实例：资源管理器会把同一个链接拆成几个参数，整条链接必须在一起，所以从整行命令里找。
            var payReturnFromArgs = PayReturnActivation.FromCommandLine(Environment.GetCommandLineArgs());
            // A process that loses the single-instance check never reaches service setup: it
            // forwards a link if it has one, otherwise shows a notice, and exits either way.
            if (!AppSingleInstance.TryAcquire())
            {
                // If forwarding fails, the link is dropped and the process falls through to the
                // already-running notice instead of handling it itself.
                if (payReturnFromArgs != null && AppSingleInstance.TryForwardActivation(payReturnFromArgs))
                {
                    // 回跳链接已转交给正在运行的实例，本进程退出。
                    Environment.Exit(0);
                    return;
                }

                AppSingleInstance.ShowAlreadyRunningNotice();
                Environment.Exit(0);
                return;
            }

            // Runs before Services.Configure and before the preview cache below reads
            // AppPaths.RootDirectory.
            AppPaths.ApplyPendingDataLocation();
            Services.Configure(new WinRtVideoFrames(), new WinRtFaceLocator());
            // Must follow Services.Configure because it is handed Services.Logger.Write.
            CrashDiagnostics.Install(Services.Logger.Write);
            // No window exists yet, so the launching link is only parked here; OnLaunched drains
            // it.
            if (payReturnFromArgs != null)
            {
                lock (PayReturnGate)
                {
                    _pendingPayReturn = payReturnFromArgs;
                }
                StartupDiagnostic("pay return pending: " + payReturnFromArgs);
            }
            // Started after the launch link is stored. A forwarded link arriving now goes into the
            // same slot through HandlePayReturn and can replace it.
            AppSingleInstance.StartActivationServer(HandlePayReturn);
            StartupDiagnostic("Services configured");
            new ManagementPreviewCache(AppPaths.RootDirectory, null).ScheduleCleanup();
            UnhandledException += OnUnhandledException;

            try
            {
                InitializeComponent();
                StartupDiagnostic("App XAML initialized");
            }
            catch (Exception xamlError)
            {
                StartupDiagnostic("App XAML initialization failed: " + xamlError);
                throw;
            }
        }

        public static string ResolveOutputDirectory()
        {
            return Services.ResolveOutputDirectory();
        }

        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            try
            {
                StartupDiagnostic("MainWindow starting");
                _window = new MainWindow();
                Window = _window;
                _window.Activate();
                StartupDiagnostic("MainWindow activated");

                // 回跳链接若在主窗口就绪前先到，先暂存，这里补办。
                DrainPendingPayReturn();

                // The task is discarded, so launch does not wait for the cloud endpoint and its
                // outcome is not observed here.
                _ = Services.RefreshCloudEndpointAsync();

                var migrationError = AppPaths.DataLocationError;
                // The dialog needs a XamlRoot, which is only ready once the root element has
                // loaded, so showing is deferred to the first Loaded event. The handler removes
                // itself, so the dialog appears once.
                if (migrationError is not null && _window.Content is FrameworkElement rootElement)
                {
                    RoutedEventHandler? onLoaded = null;
                    onLoaded = async (_, _) =>
                    {
                        rootElement.Loaded -= onLoaded;
                        try
                        {
                            await new ContentDialog
                            {
                                XamlRoot = rootElement.XamlRoot,
                                Title = "数据位置未更改",
                                Content = migrationError,
                                CloseButtonText = "知道了",
                            }.ShowAsync();
                        }
                        catch (Exception dialogError)
                        {
                            // A dialog failure is logged together with the migration message and
                            // not rethrown.
                            Services.Logger.Write("数据目录迁移提示：" + migrationError + " " + dialogError.Message);
                        }
                    };
                    rootElement.Loaded += onLoaded;
                }
            }
            catch (Exception failure)
            {
                Services.Logger?.Write($"启动失败：{failure}");
                throw;
            }
        }

        /// <summary>调度线程拿到的只能是一条链接；真正动工作台和视图模型都得回到界面线程。</summary>
        internal static void HandlePayReturn(string uri)
        {
            // May be called on the activation server's thread. Checking Window and storing the
            // link share one lock with DrainPendingPayReturn, so a link is either left for the
            // drain or dispatched, and never lost between the two.
            MainWindow? window;
            lock (PayReturnGate)
            {
                window = Window;
                if (window is null)
                {
                    _pendingPayReturn = uri;
                    return;
                }
            }
            window.DispatcherQueue.TryEnqueue(() => ApplyPayReturn(uri));
        }

        /// <summary>
        /// Takes and clears the slot under the lock, then calls HandlePayReturn outside it. Because
        /// Window is set by then, that call enqueues ApplyPayReturn on the UI thread.
        /// </summary>
        private static void DrainPendingPayReturn()
        {
            string? uri;
            lock (PayReturnGate)
            {
                uri = _pendingPayReturn;
                _pendingPayReturn = null;
            }
            if (uri is not null)
            {
                HandlePayReturn(uri);
            }
        }

        /// <summary>
        /// Activate alone may not lift a minimized window, so when MainWindowHandle is known it
        /// also restores and foregrounds through user32. The uri is only logged: any return link
        /// triggers the same account refresh, and failures go only to the diagnostic file.
        /// </summary>
        private static void ApplyPayReturn(string uri)
        {
            try
            {
                Window?.Activate();
                if (MainWindowHandle != IntPtr.Zero)
                {
                    ShowWindow(MainWindowHandle, SW_RESTORE);
                    SetForegroundWindow(MainWindowHandle);
                }
                if (ViewModel is not null)
                {
                    ViewModel.StatusBar = "充值已到账，余额已刷新。";
                    ViewModel.RefreshAccountCommand.Execute(null);
                }
                StartupDiagnostic("pay return handled: " + uri);
            }
            catch (Exception error)
            {
                StartupDiagnostic("pay return failed: " + error.Message);
            }
        }

        private void OnUnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            // The logger is passed only when Services.Logger exists; otherwise a null logger is
            // passed.
            Action<string>? log = Services.Logger is { } logger ? logger.Write : null;
            CrashDiagnostics.Record("XAML.UnhandledException（UI 线程）", e.Exception, log, terminated: true, handled: true);
        }
    }
}
