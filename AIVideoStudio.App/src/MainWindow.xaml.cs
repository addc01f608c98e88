/*
 * Builds the main window. It applies a backdrop, title-bar colours, a dark caption and an icon,
 * with each step falling back or logging instead of failing. It then creates the MainViewModel and
 * navigates RootFrame to ShellPage. The constructor publishes the native handle, the view model
 * and the window itself through App's static properties, which App's pay-return handling reads.
 * Every activation asks the view model to recheck pending and stale running jobs, and OnClosed
 * calls its Shutdown.
 */
using System.Runtime.InteropServices;
using AIVideoStudio.App.Pages;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.App.Platform;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Windowing;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace AIVideoStudio.App
{
    public sealed partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = "冒泡AI素材创作平台";
            // Content extends into the caption area, so SetTitleBar below must name AppTitleBar as
            // the drag region.
            ExtendsContentIntoTitleBar = true;
            ApplyWindowBackdrop();
            // Set before the icon, title-bar, dark-caption and drop-target helpers, because each
            // of them resolves the window through App.MainWindowHandle.
            App.MainWindowHandle = WindowNative.GetWindowHandle(this);
            SetTitleBar(AppTitleBar);
            ApplyWindowIcon();
            ApplyTitleBarAppearance();
            // Captured by the Activated handler. The ?. calls there tolerate an activation seen
            // before ViewModel is assigned later in this constructor.
            var darkTitleBarApplied = false;
            Activated += (_, _) =>
            {
                // 窗口每被激活一次都重新核对任务状态；深色标题栏只需设置一次。
                ViewModel?.RecheckPendingJobs();
                ViewModel?.ReconcileStaleRunningJobs();
                if (darkTitleBarApplied)
                {
                    return;
                }
                darkTitleBarApplied = true;
                // The dark caption is set once more on first activation, on top of the attempt
                // made during construction; later activations return early above.
                ApplyDarkImmersiveTitleBar(App.MainWindowHandle);
            };
            WindowDropTarget.Attach(App.MainWindowHandle);
            // The view model receives a dispatcher wrapping this window's DispatcherQueue.
            ViewModel = new MainViewModel(new DispatcherQueueUiDispatcher(DispatcherQueue), new WinUiAssetPicker(), false);
            App.ViewModel = ViewModel;
            App.Window = this;
            // Navigation comes last, after App.ViewModel and App.Window are published.
            RootFrame.Navigate(typeof(ShellPage));
        }

        public MainViewModel ViewModel { get; }

        /// <summary>
        /// Tries Mica in its BaseAlt variant first, then desktop acrylic. If both throw, the window
        /// is left without a system backdrop and nothing is logged.
        /// </summary>
        private void ApplyWindowBackdrop()
        {
            try
            {
                SystemBackdrop = new MicaBackdrop { Kind = Microsoft.UI.Composition.SystemBackdrops.MicaKind.BaseAlt };
            }
            catch (Exception)
            {
                try
                {
                    SystemBackdrop = new DesktopAcrylicBackdrop();
                }
                catch (Exception)
                {
                }
            }
        }

        private void ApplyTitleBarAppearance()
        {
            try
            {
                // The caption buttons use translucent white overlays. Hover alpha 36/255 is about
                // 14%, and pressed 56/255 is about 22%. Text is near-white (242,243,245) when
                // active and grey (162,167,176) when inactive. Any exception leaves the system
                // defaults and is only logged.
                var titleBar = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(App.MainWindowHandle)).TitleBar;
                titleBar.BackgroundColor = Colors.Transparent;
                titleBar.InactiveBackgroundColor = Colors.Transparent;
                titleBar.ForegroundColor = Windows.UI.Color.FromArgb(255, 242, 243, 245);
                titleBar.InactiveForegroundColor = Windows.UI.Color.FromArgb(255, 162, 167, 176);
                var hoverBackground = Windows.UI.Color.FromArgb(36, 255, 255, 255);
                var pressedBackground = Windows.UI.Color.FromArgb(56, 255, 255, 255);
                titleBar.ButtonBackgroundColor = Colors.Transparent;
                titleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
                titleBar.ButtonHoverBackgroundColor = hoverBackground;
                titleBar.ButtonPressedBackgroundColor = pressedBackground;
                titleBar.ButtonForegroundColor = Windows.UI.Color.FromArgb(255, 242, 243, 245);
                titleBar.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(255, 162, 167, 176);
                titleBar.ButtonHoverForegroundColor = Windows.UI.Color.FromArgb(255, 255, 255, 255);
                titleBar.ButtonPressedForegroundColor = Windows.UI.Color.FromArgb(255, 255, 255, 255);
                ApplyDarkImmersiveTitleBar(App.MainWindowHandle);
            }
            catch (Exception themeError)
            {
                Services.Logger?.Write("设置标题栏配色失败（已降级为系统默认）：" + themeError.Message);
            }
        }

        // 先试窗口属性 20，失败再退回旧系统上的属性 19。
        private static void ApplyDarkImmersiveTitleBar(IntPtr hwnd)
        {
            // A zero handle means no native window is known yet, so the call is skipped rather
            // than made.
            if (hwnd == IntPtr.Zero)
            {
                Services.Logger?.Write("标题栏深色：窗口句柄还是 0，跳过。");
                return;
            }
            var dark = 1;
            // The value 1 turns the attribute on, and its size is sizeof(int), 4 bytes. A nonzero
            // HRESULT triggers the retry with attribute 19, and both results are logged.
            var result = DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkMode, ref dark, sizeof(int));
            if (result != 0)
            {
                var fallback = DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkModeBefore20H1, ref dark, sizeof(int));
                Services.Logger?.Write($"标题栏深色：属性 20 返回 {result}，退回属性 19 返回 {fallback}。");
                return;
            }
            Services.Logger?.Write("标题栏深色：已按深色设置（属性 20）。");
        }

        private const int DwmwaUseImmersiveDarkMode = 20;
        private const int DwmwaUseImmersiveDarkModeBefore20H1 = 19;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        private void ApplyWindowIcon()
        {
            try
            {
                var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(App.MainWindowHandle));
                // 优先用 Assets/avideo.ico。
                var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "avideo.ico");
                if (File.Exists(iconPath))
                {
                    appWindow.SetIcon(iconPath);
                    Services.Logger?.Write("已设置窗口图标：" + iconPath);
                    return;
                }
                // 找不到时退回 exe 自身的图标。
                var exeIcon = Environment.ProcessPath;
                // ProcessPath can be null. If neither the asset icon nor the exe exists, no icon
                // is set and only a log line remains.
                if (!string.IsNullOrEmpty(exeIcon) && File.Exists(exeIcon))
                {
                    appWindow.SetIcon(exeIcon);
                    Services.Logger?.Write("Assets 下未找到图标，改用 exe 自身：" + exeIcon);
                }
                else
                {
                    Services.Logger?.Write("未能设置窗口图标：找不到可用的图标文件。");
                }
            }
            catch (Exception iconError)
            {
                Services.Logger?.Write("设置窗口图标失败：" + iconError.Message);
            }
        }

        private void OnClosed(object sender, WindowEventArgs args)
        {
            // When the window closes, teardown is handed to the view model through Shutdown.
            ViewModel.Shutdown();
        }
    }
}
