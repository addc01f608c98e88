/*
 * Shows one image or a list of images in a separate preview window that takes the main window's
 * bounds and goes full screen, and returns only when that window closes. The public entry first
 * drops missing and non-image paths and loads the starting image. It then builds the overlay,
 * toolbars and input handlers as local closures that share one CompositeTransform, the current
 * index and a load cancellation source. Wheel, double tap, drag and the reset button all change
 * that transform, and SnapBack clamps its translation after pans and zooms. Arrow keys, arrow
 * buttons and swipes all reach ShowImage, which cancels any earlier load before starting the next.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using System.Runtime.InteropServices;
using Windows.Storage.Streams;
using WinRT.Interop;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Controls;

/// <summary>大图预览窗口：支持滚轮缩放、拖动平移、左右切换、双击缩放/复位、复制与另存。</summary>
internal static class ImageViewer
{
    /// <summary>
    /// Zoom bounds for the wheel. A scale of 1 is the Uniform fit, so zooming out never goes below
    /// the fitted size.
    /// </summary>
    private const double MinScale = 1d;
    private const double MaxScale = 8d;

    /// <summary>
    /// Index passed to SetWindowLongPtrW. On a top-level window it sets the owner rather than a
    /// child parent.
    /// </summary>
    const int GwlpHwndParent = -8;
    /// <summary>
    /// SetWindowPos flags that keep the window's size and position and show it.
    /// </summary>
    const uint SwpNoSize = 0x0001, SwpNoMove = 0x0002, SwpShowWindow = 0x0040;

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern IntPtr SetWindowOwner(IntPtr window, int index, IntPtr owner);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(
        IntPtr window,
        IntPtr insertAfter,
        int x,
        int y,
        int width,
        int height,
        uint flags);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr window);

    /// <summary>
    /// ShowAsync calls this right after Activate and again when the overlay loads. Any failure is
    /// only logged, so the preview still opens.
    /// </summary>
    private static void BringPreviewToFront(Microsoft.UI.Xaml.Window window)
    {
        try
        {
            var handle = WindowNative.GetWindowHandle(window);
            // A zero handle means there is no native window yet, so there is nothing to raise.
            if (handle == IntPtr.Zero) return;
            const uint flags = SwpNoSize | SwpNoMove | SwpShowWindow;
            // 先置顶再取消置顶，把窗口抬到最前但不常驻顶层，然后设为前台窗口。
            SetWindowPos(handle, new IntPtr(-1), 0, 0, 0, 0, flags); // HWND_TOPMOST
            SetWindowPos(handle, new IntPtr(-2), 0, 0, 0, 0, flags); // HWND_NOTOPMOST
            SetForegroundWindow(handle);
        }
        catch (Exception ex) { Logger.Write("图片预览置前失败：" + ex.Message); }
    }

    /// <summary>
    /// The match ignores case and includes the dot, so "A.PNG" passes. Null, empty and
    /// extensionless paths fail.
    /// </summary>
    public static bool IsImagePath(string path) =>
        path is { Length: > 0 } && new[] { ".jpg", ".jpeg", ".png", ".webp", ".bmp", ".gif" }.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A null path becomes an empty list, and the main overload returns at once on an empty list.
    /// </summary>
    public static Task ShowAsync(XamlRoot root, string path, string? title = null)
        => ShowAsync(root, path is null ? Array.Empty<string>() : new[] { path }, 0, title);

    public static async Task ShowAsync(
        XamlRoot root,
        IReadOnlyList<string> paths,
        int index,
        string? title = null)
    {
        // Each path keeps its original position, so the requested index can still be mapped after
        // files are dropped.
        var images = paths.Select((path, order) => (Path: path, Order: order))
            .Where(item => File.Exists(item.Path) && IsImagePath(item.Path))
            .ToList();
        if (images.Count == 0) return;
        // Starts at the first kept image at or after the requested position. For example, paths
        // [missing, b.png, c.png] with index 0 give images [b(1), c(2)] and start 0. An index past
        // every kept item falls back to 0.
        var start = images.FindIndex(item => item.Order >= index);
        if (start < 0) start = 0;

        BitmapImage bitmap;
        try
        {
            // This load runs before any window exists, so a read failure ends the call with a log
            // entry and no window.
            bitmap = await LocalBitmap.LoadAsync(images[start].Path, 2200);
        }
        catch (Exception ex)
        {
            Logger.Write("大图预览读取失败：" + ex.Message);
            return;
        }

        // ScaleX and ScaleY are always set together, so the rest of the code reads ScaleX as the
        // zoom level.
        var transform = new CompositeTransform();
        var current = start;
        // Hit testing is off so pointer input reaches the surface grid beneath the transformed
        // image.
        var image = new Microsoft.UI.Xaml.Controls.Image
        {
            Source = bitmap,
            Stretch = Stretch.Uniform,
            RenderTransform = transform,
            RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5),
            IsHitTestVisible = false
        };
        // A title supplied by the caller is used for every image. Otherwise the file name at that
        // position is shown.
        string TitleFor(int at)
        {
            if (!string.IsNullOrWhiteSpace(title)) return title;
            return Path.GetFileName(images[at].Path);
        }
        // Adds "n/total" only when there is more than one image; the third of five reads "name
        // 3/5".
        string TitleWithIndex(int at) =>
            images.Count <= 1 ? TitleFor(at) : $"{TitleFor(at)}  {at + 1}/{images.Count}";
        // The background is Transparent rather than null so the empty area around the image still
        // receives pointer and tap input.
        var surface = new Grid { Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent) };
        surface.Children.Add(image);
        // Placeholder clip until the first SizeChanged. The clip stops a zoomed image from drawing
        // over the rest of the window.
        surface.Clip = new RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, 480, 360) };
        surface.SizeChanged += (_, e) => surface.Clip = new RectangleGeometry
        {
            Rect = new Windows.Foundation.Rect(0, 0, e.NewSize.Width, e.NewSize.Height)
        };

        var titleText = new TextBlock
        {
            Text = TitleWithIndex(start),
            FontSize = 12,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 16, 0),
            MaxWidth = 520
        };
        var zoomText = new TextBlock
        {
            Text = "100%",
            FontSize = 11,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 38,
            TextAlignment = TextAlignment.Right
        };
        // Shows ScaleX as a rounded percentage. Two wheel steps give 1.3225, shown as "132%".
        void UpdateZoomText() => zoomText.Text = $"{Math.Round(transform.ScaleX * 100)}%";
        // The swipe and arrow instructions appear only when there is another image to switch to.
        var hint = new TextBlock
        {
            Text = (images.Count > 1 ? "← / → 或左右拖动切换 · " : "") + "滚轮缩放 · 拖动平移 · 双击复位 · Esc 关闭",
            FontSize = 11,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(200, 255, 255, 255)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 0, 0)
        };
        var reset = new Button
        {
            Content = "复位",
            FontSize = 11,
            Padding = new Thickness(10, 3, 10, 3),
            MinHeight = 0,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(60, 255, 255, 255)),
            BorderThickness = new Thickness(0),
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.White)
        };
        // Builds the shared style for the text buttons in the bottom bar.
        Button Chip(string text)
            => new()
            {
                Content = text, FontSize = 11, Padding = new Thickness(10, 3, 10, 3),
                MinHeight = 0, Background = new SolidColorBrush(Windows.UI.Color.FromArgb(60, 255, 255, 255)),
                BorderThickness = new Thickness(0), Foreground = new SolidColorBrush(Microsoft.UI.Colors.White)
            };

        var copy = Chip("复制");
        var saveAs = Chip("另存为");
        AutomationProperties.SetName(copy, "复制图片到剪贴板");
        AutomationProperties.SetName(saveAs, "图片另存为");

        var close = new Button
        {
            Content = new FontIcon { Glyph = "\uE711", FontSize = 14 },
            Width = 36,
            Height = 36,
            Padding = new Thickness(0),
            CornerRadius = new CornerRadius(18),
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(80, 0, 0, 0)),
            BorderThickness = new Thickness(0),
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(16, 12, 16, 0)
        };

        var topBar = new Grid
        {
            Height = 52,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(110, 8, 10, 14)),
            VerticalAlignment = VerticalAlignment.Top
        };
        topBar.Children.Add(titleText);

        var bottomBar = new Grid
        {
            Height = 46,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(110, 8, 10, 14)),
            VerticalAlignment = VerticalAlignment.Bottom,
            Padding = new Thickness(0, 0, 16, 0)
        };
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition()); // 提示占剩余空间
        // Four auto columns follow, holding the zoom text, copy, save-as and reset in that order.
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bottomBar.Children.Add(hint);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(zoomText, 1);
        bottomBar.Children.Add(zoomText);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(copy, 2);
        copy.Margin = new Thickness(10, 0, 0, 0);
        bottomBar.Children.Add(copy);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(saveAs, 3);
        saveAs.Margin = new Thickness(6, 0, 0, 0);
        bottomBar.Children.Add(saveAs);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(reset, 4);
        reset.Margin = new Thickness(6, 0, 0, 0);
        bottomBar.Children.Add(reset);

        // Cancelled on close and replaced on every image switch, so a stale load cannot overwrite
        // the shown image.
        var loadLifetime = new CancellationTokenSource();
        var overlay = new Grid
        {
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(242, 10, 12, 16)),
            IsTabStop = true,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        // Children added later draw on top, so the bars, close button and arrows float above the
        // image surface.
        overlay.Children.Add(surface);
        overlay.SizeChanged += (_, e) =>
            overlay.Clip = new RectangleGeometry
            {
                Rect = new Windows.Foundation.Rect(0, 0, e.NewSize.Width, e.NewSize.Height)
            };
        overlay.Children.Add(topBar);
        overlay.Children.Add(bottomBar);
        overlay.Children.Add(close);

        var window = new Microsoft.UI.Xaml.Window
        {
            Title = "图片预览 · " + TitleWithIndex(start),
            Content = overlay
        };
        // Completes when the window closes, and ShowAsync awaits it at the end. Asynchronous
        // continuations keep the caller's code from running inside the Closed handler.
        var closedSignal = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            // 只绑定 owner，不把它设为父窗口。
            var previewHandle = WindowNative.GetWindowHandle(window);
            var mainHandle = App.MainWindowHandle;
            if (previewHandle != IntPtr.Zero && mainHandle != IntPtr.Zero)
                SetWindowOwner(previewHandle, GwlpHwndParent, mainHandle);
        }
        catch (Exception ex) { Logger.Write("独立预览窗口设置 owner 失败：" + ex.Message); }
        try
        {
            // Matches the main window's bounds before switching to full screen. If any step
            // throws, the window keeps its normal presenter.
            var appWindow = App.Window?.AppWindow;
            if (appWindow is not null)
            {
                window.AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(
                    appWindow.Position.X, appWindow.Position.Y,
                    appWindow.Size.Width, appWindow.Size.Height));
            }
            window.AppWindow.SetPresenter(Microsoft.UI.Windowing.AppWindowPresenterKind.FullScreen);
        }
        catch (Exception ex) { Logger.Write("独立预览窗口全屏失败，改用普通窗口：" + ex.Message); }

        Button? prev = null;
        Button? next = null;
        // Arrow buttons exist only for lists; otherwise prev and next stay null, which is why the
        // click wiring checks them.
        if (images.Count > 1)
        {
            prev = new Button
            {
                Content = new FontIcon { Glyph = "\uE76B", FontSize = 16 },
                Width = 42, Height = 42, Padding = new Thickness(0), CornerRadius = new CornerRadius(21),
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(150, 8, 10, 14)),
                BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(80, 255, 255, 255)),
                BorderThickness = new Thickness(1), Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
                HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(16, 0, 0, 0)
            };
            AutomationProperties.SetName(prev, "上一张");
            next = new Button
            {
                Content = new FontIcon { Glyph = "\uE76C", FontSize = 16 },
                Width = 42, Height = 42, Padding = new Thickness(0), CornerRadius = new CornerRadius(21),
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(150, 8, 10, 14)),
                BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(80, 255, 255, 255)),
                BorderThickness = new Thickness(1), Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 16, 0)
            };
            AutomationProperties.SetName(next, "下一张");
            overlay.Children.Add(prev);
            overlay.Children.Add(next);
        }

        // Set by both Close and the Closed handler, so a second close request does nothing.
        var closed = false;
        async Task Show(int delta)
        {
            if (images.Count < 2) return;
            // Wraps in both directions. With 3 images, current 0 and delta -1 give ((-1 % 3) + 3)
            // % 3 = 2, the last image.
            var at = ((current + delta) % images.Count + images.Count) % images.Count;
            await ShowImage(at);
            // Returns focus to the overlay so arrows and Esc keep working after a button click.
            overlay.Focus(FocusState.Programmatic);
        }

        // MinValue lets the first navigation through.
        var lastNavigationAt = DateTimeOffset.MinValue;
        async Task Navigate(int delta)
        {
            // Drops any request within 150 ms of the previous one. This also absorbs the second
            // call when one key press reaches both the KeyDown handler and an arrow accelerator.
            if (DateTimeOffset.Now - lastNavigationAt < TimeSpan.FromMilliseconds(150)) return;
            lastNavigationAt = DateTimeOffset.Now;
            await Show(delta);
        }

        if (prev is not null) prev.Click += async (_, _) => await Navigate(-1);
        if (next is not null) next.Click += async (_, _) => await Navigate(1);

        // Cancels any pending load and closes the window; the Closed handler does the cleanup. If
        // Close throws, this method clears the image and completes the signal itself, so ShowAsync
        // still returns.
        void Close()
        {
            if (closed) return;
            closed = true;
            loadLifetime.Cancel();
            try { window.Close(); }
            catch (Exception ex)
            {
                Logger.Write("关闭独立预览窗口失败：" + ex.Message);
                image.Source = null;
                closedSignal.TrySetResult();
            }
        }

        // Runs for every way the window closes, including the system close. It releases the bitmap
        // and lets ShowAsync finish.
        window.Closed += (_, _) =>
        {
            closed = true;
            loadLifetime.Cancel();
            image.Source = null;
            closedSignal.TrySetResult();
        };

        Windows.Foundation.Point dragStart = default;
        double startX = 0, startY = 0;
        bool dragging = false, swipeCandidate = false, swipeHorizontal = false;
        surface.PointerPressed += (_, e) =>
        {
            var point = e.GetCurrentPoint(surface);
            // Only the left button starts a drag. Capturing the pointer keeps move and release
            // events coming after it leaves the surface.
            if (!point.Properties.IsLeftButtonPressed) return;
            dragging = true;
            dragStart = point.Position;
            startX = transform.TranslateX; startY = transform.TranslateY;
            // A drag can switch images only when there are several and the view is at fit size.
            // The 1.01 allows for rounding left after zooming in and back out with the wheel.
            swipeCandidate = images.Count > 1 && transform.ScaleX <= 1.01;
            swipeHorizontal = false;
            surface.CapturePointer(e.Pointer);
            e.Handled = true;
        };
        // Limits translation to half the overflow so no gap opens at the edges. A width of 800 at
        // scale 2 allows TranslateX in [-400, 400]; at scale 1 it is forced to 0.
        void SnapBack()
        {
            double ow = Math.Max(0, surface.ActualWidth * transform.ScaleX - surface.ActualWidth) / 2;
            double oh = Math.Max(0, surface.ActualHeight * transform.ScaleY - surface.ActualHeight) / 2;
            transform.TranslateX = Math.Clamp(transform.TranslateX, -ow, ow);
            transform.TranslateY = Math.Clamp(transform.TranslateY, -oh, oh);
        }
        surface.PointerMoved += (_, e) =>
        {
            if (!dragging) return;
            var p = e.GetCurrentPoint(surface).Position;
            var dx = p.X - dragStart.X;
            var dy = p.Y - dragStart.Y;
            // In swipe mode the image never pans. Moves are marked handled only after a horizontal
            // gesture is recognised.
            if (swipeCandidate)
            {
                if (!swipeHorizontal)
                {
                    // 必须先出现水平的明确动作，避免普通点击或竖向滚动误判为切图。
                    if (Math.Abs(dx) < 12) return;
                    // For example, dx 20 with dy 15 passes (20 > 18), while dx 20 with dy 17 does
                    // not.
                    if (Math.Abs(dx) <= Math.Abs(dy) * 1.2) return;
                    swipeHorizontal = true;
                }
                e.Handled = true;
                return;
            }
            // Pans from the translation at press time by the total drag offset, then clamps.
            transform.TranslateX = startX + dx;
            transform.TranslateY = startY + dy;
            SnapBack();
            e.Handled = true;
        };
        surface.PointerReleased += async (_, e) =>
        {
            if (!dragging) return;
            dragging = false;
            var p = e.GetCurrentPoint(surface).Position;
            var dx = p.X - dragStart.X;
            // A swipe needs a recognised horizontal gesture and at least 60 px of net travel.
            // Dragging left (negative dx) shows the next image and dragging right the previous
            // one. Swipes call Show directly, so they skip the 150 ms throttle.
            var swipe = swipeCandidate && swipeHorizontal && Math.Abs(dx) >= 60;
            swipeCandidate = false;
            swipeHorizontal = false;
            surface.ReleasePointerCapture(e.Pointer);
            e.Handled = true;
            if (swipe) await Show(dx < 0 ? 1 : -1);
        };
        // Clears the gesture state when capture is taken away, so the next press starts clean.
        surface.PointerCaptureLost += (_, _) => { dragging = false; swipeCandidate = false; swipeHorizontal = false; };
        // Registered on the overlay with handled events included, so wheel input arrives even
        // after a child handled it.
        overlay.AddHandler(UIElement.PointerWheelChangedEvent,
            new PointerEventHandler((sender, e) =>
            {
                var point = e.GetCurrentPoint(surface);
                var delta = point.Properties.MouseWheelDelta;
                if (delta == 0) return;
                var oldScale = transform.ScaleX;
                // Each notch multiplies or divides the scale by 1.15, clamped to 1..8. At scale 1
                // a downward notch clamps back to 1, and the change check exits early.
                var factor = delta > 0 ? 1.15 : 1 / 1.15;
                var newScale = Math.Clamp(oldScale * factor, MinScale, MaxScale);
                if (Math.Abs(newScale - oldScale) < 0.001) return;
                // 以指针所在点为缩放中心，保持该点在预览画面中的相对位置不变。
                double cx = surface.ActualWidth / 2;
                double cy = surface.ActualHeight / 2;
                double px = point.Position.X - cx;
                double py = point.Position.Y - cy;
                var ratio = newScale / oldScale;
                // Keeps the point under the pointer fixed. With an offset px of 100 from the
                // centre and scale going from 1 to 1.15, TranslateX 0 becomes 100 - 100 × 1.15 =
                // -15.
                transform.TranslateX = px - (px - transform.TranslateX) * ratio;
                transform.TranslateY = py - (py - transform.TranslateY) * ratio;
                transform.ScaleX = transform.ScaleY = newScale;
                // 缩放后重新钳制平移，避免留白
                SnapBack();
                UpdateZoomText();
                e.Handled = true;
            }), true);
        surface.DoubleTapped += (_, e) =>
        {
            // Double tap toggles the view. Any zoom resets to fit; at fit it zooms to 2.5 around
            // the tapped point.
            if (transform.ScaleX > 1.01)
            {
                transform.ScaleX = transform.ScaleY = 1;
                transform.TranslateX = transform.TranslateY = 0;
            }
            else
            {
                var point = e.GetPosition(surface);
                double cx = surface.ActualWidth / 2;
                double cy = surface.ActualHeight / 2;
                double px = point.X - cx, py = point.Y - cy;
                transform.ScaleX = transform.ScaleY = 2.5;
                // Uses the wheel's fixed-point rule with old scale 1 and translation 0. px 100
                // gives -150, which SnapBack then clamps (the limit is 600 at width 800).
                transform.TranslateX = px - px * 2.5;
                transform.TranslateY = py - py * 2.5;
                SnapBack();
            }
            UpdateZoomText();
            e.Handled = true;
        };
        // Called after each image switch so every new image starts at fit size.
        void ResetView()
        {
            transform.ScaleX = transform.ScaleY = 1;
            transform.TranslateX = transform.TranslateY = 0;
            UpdateZoomText();
        }
        reset.Click += (_, _) =>
        {
            transform.ScaleX = transform.ScaleY = 1;
            transform.TranslateX = transform.TranslateY = 0;
            UpdateZoomText();
        };
        close.Click += (_, _) => Close();

        // Saved once so Flash can restore the normal hint text.
        string defaultHint = hint.Text;
        async Task Flash(string message)
        {
            hint.Text = message;
            await Task.Delay(2400);
            // Restores the hint only if no later message has replaced this one, so overlapping
            // flashes do not wipe out a newer message early.
            if (hint.Text == message) hint.Text = defaultHint;
        }
        async Task CopyCurrent()
        {
            try
            {
                // Places the image file on the clipboard, not the rendered view, so zoom and pan
                // do not affect what is copied.
                var file = await StorageFile.GetFileFromPathAsync(images[current].Path);
                var package = new DataPackage();
                package.SetBitmap(RandomAccessStreamReference.CreateFromFile(file));
                Clipboard.SetContent(package);
                // Flush keeps the clipboard content available after the app exits.
                Clipboard.Flush();
                await Flash("已复制到剪贴板");
            }
            catch (Exception ex)
            {
                Logger.Write("预览复制失败：" + ex.Message);
                await Flash("复制失败：" + ex.Message);
            }
        }
        async Task SaveCurrent()
        {
            try
            {
                var source = images[current].Path;
                // Suggests the source's name and extension. A null result ends with no save and no
                // message.
                var file = await FilePickerHelpers.PickSaveImageAsync(
                    App.MainWindowHandle,
                    Path.GetFileNameWithoutExtension(source),
                    Path.GetExtension(source));
                if (file is null) return;
                // Tries a direct file copy first. If that throws, the storage API copy runs
                // instead, and any failure there reaches the outer catch.
                try { File.Copy(source, file.Path, overwrite: true); }
                catch
                {
                    var sourceFile = await StorageFile.GetFileFromPathAsync(source);
                    await sourceFile.CopyAndReplaceAsync(file);
                }
                await Flash("已另存为：" + file.Name);
            }
            catch (Exception ex)
            {
                Logger.Write("预览另存为失败：" + ex.Message);
                await Flash("另存为失败：" + ex.Message);
            }
        }

        copy.Click += async (_, _) => await CopyCurrent();
        saveAs.Click += async (_, _) => await SaveCurrent();

        // 轻量右键菜单（仅复制/另存），直接挂在容器上。
        var menu = new MenuFlyout();
        var menuCopy = new MenuFlyoutItem { Text = "复制", Icon = new SymbolIcon(Symbol.Copy) };
        menuCopy.Click += async (_, _) => await CopyCurrent();
        var menuSaveAs = new MenuFlyoutItem { Text = "另存为…", Icon = new SymbolIcon(Symbol.SaveLocal) };
        menuSaveAs.Click += async (_, _) => await SaveCurrent();
        menu.Items.Add(menuCopy);
        menu.Items.Add(menuSaveAs);
        // The same menu is set on both elements so right-click works over the image area and over
        // the bars.
        overlay.ContextFlyout = menu;
        surface.ContextFlyout = menu;

        // 键盘快捷键挂在容器上。
        var ctrlC = new KeyboardAccelerator { Key = Windows.System.VirtualKey.C, Modifiers = Windows.System.VirtualKeyModifiers.Control };
        // Ctrl+C copies the current image file.
        ctrlC.Invoked += async (_, e) => { e.Handled = true; await CopyCurrent(); };
        overlay.KeyboardAccelerators.Add(ctrlC);
        // Handled events are included so arrows and Esc work even when a focused child already
        // handled the key. Arrows act only when there are several images.
        overlay.AddHandler(UIElement.KeyDownEvent, new Microsoft.UI.Xaml.Input.KeyEventHandler(async (sender, e) =>
        {
            var key = e.Key;
            if (key is Windows.System.VirtualKey.Left or Windows.System.VirtualKey.Right && images.Count > 1)
            {
                e.Handled = true;
                await Navigate(key == Windows.System.VirtualKey.Left ? -1 : 1);
            }
            else if (key == Windows.System.VirtualKey.Escape)
            {
                e.Handled = true;
                Close();
            }
        }), true);
        // These accelerators give the arrow keys a second route to Navigate.
        if (images.Count > 1)
        {
            var left = new KeyboardAccelerator { Key = Windows.System.VirtualKey.Left };
            left.Invoked += async (_, e) =>
            {
                e.Handled = true;
                await Navigate(-1);
            };
            var right = new KeyboardAccelerator { Key = Windows.System.VirtualKey.Right };
            right.Invoked += async (_, e) =>
            {
                e.Handled = true;
                await Navigate(1);
            };
            overlay.KeyboardAccelerators.Add(left);
            overlay.KeyboardAccelerators.Add(right);
        }
        // Tapping anywhere returns keyboard focus to the overlay.
        overlay.Tapped += (_, _) => overlay.Focus(FocusState.Programmatic);
        overlay.Loaded += (_, _) =>
        {
            BringPreviewToFront(window);
            overlay.Focus(FocusState.Programmatic);
        };

        // Raises and focuses the window now, and again on Loaded. The await below keeps ShowAsync
        // pending until the window closes.
        window.Activate();
        BringPreviewToFront(window);
        overlay.Focus(FocusState.Programmatic);
        await closedSignal.Task;

        async Task ShowImage(int index)
        {
            // The index is clamped. Asking for the image already shown does nothing.
            index = Math.Clamp(index, 0, images.Count - 1);
            if (index == current && image.Source is not null) return;
            // Cancels and disposes the previous source before loading. Close always cancels
            // whichever source is current at that moment.
            loadLifetime.Cancel();
            loadLifetime.Dispose();
            loadLifetime = new CancellationTokenSource();
            var token = loadLifetime.Token;
            try
            {
                var next = await LocalBitmap.LoadAsync(images[index].Path, 2200, token);
                // A load that finishes after a newer switch or a close is thrown away. So current,
                // the titles and the view change only for the latest request.
                if (token.IsCancellationRequested) return;
                current = index;
                image.Source = next;
                titleText.Text = TitleWithIndex(index);
                window.Title = "图片预览 · " + TitleWithIndex(index);
                ResetView();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Logger.Write("大图预览切换失败：" + ex.Message); }
        }
    }

}
