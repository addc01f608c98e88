/*
 * Lets registered image input areas take a clipboard image on Ctrl+V. Attach stores each area's
 * callback, tracks hover, and installs one key handler on the window content that also receives
 * already-handled events; areas attached with focusOnHover get their own key handler as well. On
 * Ctrl+V, OnKeyDown picks the area (the local one, or the one under the cursor found by a Win32
 * cursor read and a XAML hit test) and skips when a text control has focus. PasteAsync then turns
 * the clipboard into an image file path and passes it to the callback, with shared static flags
 * keeping a doubly dispatched key press to one paste.
 */
using System.Runtime.InteropServices;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;

namespace AIVideoStudio.App.Controls;

/// <summary>
/// 让图片输入区支持 Ctrl+V 粘贴剪贴板图片。
/// 在窗口内容上登记按键监听（包括已处理的事件），按下 Ctrl+V 时取鼠标下方的图片输入区；
/// 悬停即聚焦的输入区另在自身登记监听。
/// </summary>
internal static class ClipboardImagePaste
{
    /// <summary>
    /// Maps each attached area to its paste callback; OnKeyDown and TargetUnderCursor use its keys
    /// to decide whether an element is a paste target.
    /// </summary>
    private static readonly Dictionary<FrameworkElement, Func<string, Task>> Targets = new();
    /// <summary>
    /// Keeps a second Attach on the same element from adding duplicate pointer and key handlers.
    /// </summary>
    private static readonly HashSet<FrameworkElement> Attached = new();

    // 最近一次悬停的图片输入区；为空表示鼠标不在任何输入区上
    private static FrameworkElement? _hover;
    /// <summary>
    /// Set only once the window-level handler is installed, so a Hook that found no window content
    /// is retried on the next Attach.
    /// </summary>
    private static bool _hooked;

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT { public int X; public int Y; }

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT point);

    [DllImport("user32.dll")]
    private static extern bool ScreenToClient(IntPtr hWnd, ref POINT point);

    public static void Attach(FrameworkElement target, Func<string, Task> onPasted, bool focusOnHover = false)
    {
        // A repeated Attach returns here, so the first callback and focusOnHover setting stay in
        // effect.
        if (!Attached.Add(target))
        {
            return;
        }

        Targets[target] = onPasted;
        target.PointerEntered += (_, _) =>
        {
            _hover = target;
            if (focusOnHover)
            {
                target.Focus(FocusState.Programmatic);
            }
        };
        target.PointerExited += (_, _) =>
        {
            if (ReferenceEquals(_hover, target))
            {
                _hover = null;
            }
        };

        // 悬停时无需用户先点一下输入区才能粘贴
        if (focusOnHover)
        {
            target.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler((_, e) => OnKeyDown(e, target)), handledEventsToo: true);
        }

        // Called on every Attach; Hook itself returns early after the first successful install.
        Hook();
    }

    private static void Hook()
    {
        if (_hooked)
        {
            return;
        }

        if (App.Window?.Content is not { } root)
        {
            Logger.Write("剪贴板粘贴：窗口内容尚未就绪，按键监听未安装");
            return;
        }

        // 已被子元素处理过的按键也要接住，所以登记 handledEventsToo
        root.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler((_, e) => OnKeyDown(e, localTarget: null)), handledEventsToo: true);
        _hooked = true;
        Logger.Write($"剪贴板粘贴：已安装按键监听（{root.GetType().Name}）");
    }

    private static async void OnKeyDown(KeyRoutedEventArgs e, FrameworkElement? localTarget)
    {
        if (e.Key != VirtualKey.V)
        {
            return;
        }

        // Ctrl 必须真的按着；之后取鼠标下方的图片输入区
        if ((InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control) & CoreVirtualKeyStates.Down) == 0)
        {
            return;
        }

        // A null localTarget means the call came from the window handler, so the area is found by
        // hit testing the cursor position.
        var target = localTarget ?? TargetUnderCursor();
        if (target is null || !Targets.ContainsKey(target))
        {
            return;
        }

        // 文本框里 Ctrl+V 粘贴文字，不拦截
        if (IsTextInput(FocusManager.GetFocusedElement(target.XamlRoot)))
        {
            return;
        }

        // Handled is set before the await because the handler yields there and the routed event
        // continues without it.
        e.Handled = true;
        await PasteAsync(target);
    }

    /// <summary>按当前鼠标位置找到命中的图片输入区。</summary>
    private static FrameworkElement? TargetUnderCursor()
    {
        if (App.Window?.Content is not { XamlRoot: not null } root)
        {
            return null;
        }

        // 屏幕坐标 → 客户端物理像素 → 逻辑坐标
        if (!GetCursorPos(out var cursor))
        {
            return null;
        }
        // ScreenToClient gives physical pixels relative to the main window's client area; dividing
        // by the rasterization scale yields logical units, e.g. at scale 1.5 the client point
        // (300, 150) becomes (200, 100).
        if (!ScreenToClient(App.MainWindowHandle, ref cursor))
        {
            return null;
        }
        var scale = root.XamlRoot.RasterizationScale;
        // A non-positive scale would break the division, so it falls back to 1.
        if (scale <= 0)
        {
            scale = 1;
        }

        var logical = new Point(cursor.X / scale, cursor.Y / scale);
        try
        {
            foreach (var hit in VisualTreeHelper.FindElementsInHostCoordinates(logical, root))
            {
                // 命中的可能是输入区的子元素，沿父链向上找
                DependencyObject? node = hit;
                while (node is not null)
                {
                    if (node is FrameworkElement fe && Targets.ContainsKey(fe))
                    {
                        return fe;
                    }
                    node = VisualTreeHelper.GetParent(node);
                }
            }
        }
        catch
        {
        }

        // Reached when no hit has a registered area in its parent chain or the hit test threw, and
        // the key press is then ignored.
        return null;
    }

    /// <summary>
    /// Focus in any of these controls leaves Ctrl+V to its normal text paste.
    /// </summary>
    private static bool IsTextInput(object? focused) =>
        focused is TextBox or RichEditBox or PasswordBox or AutoSuggestBox or NumberBox;

    private static bool _pasting;
    private static DateTime _lastPasteAt;

    private static async Task PasteAsync(FrameworkElement target)
    {
        if (!Targets.TryGetValue(target, out var handler))
        {
            return;
        }

        // Ctrl+V 可能派发两遍（输入区监听 + 窗口监听），粘贴动作只做一次
        if (_pasting || (DateTime.UtcNow - _lastPasteAt).TotalMilliseconds < 350)
        {
            return;
        }
        // _pasting blocks re-entry while awaiting; _lastPasteAt is stamped in finally, even after
        // an empty clipboard or a failure, so a second dispatch within 350 ms is dropped.
        _pasting = true;
        try
        {
            var path = await TryGetImageAsync();
            if (string.IsNullOrWhiteSpace(path))
            {
                Logger.Write("剪贴板粘贴：剪贴板里没有可用图片（需要图片位图，或 jpg/png/bmp/webp/gif 文件）");
                if (App.ViewModel is not null)
                {
                    App.ViewModel.StatusBar = "剪贴板里没有可用图片：请复制图片本身，或复制 jpg/png/bmp/webp/gif 图片文件。";
                }
                return;
            }

            Logger.Write($"剪贴板粘贴图片：{Path.GetFileName(path)} → 图片输入区");
            await handler(path);
        }
        catch (Exception error)
        {
            // Errors from reading the clipboard or from the callback are only logged, since the
            // caller is async void.
            Logger.Write($"剪贴板粘贴图片失败：{error.Message}");
        }
        finally
        {
            _lastPasteAt = DateTime.UtcNow;
            _pasting = false;
        }
    }

    /// <summary>
    /// BMP 表头声明的像素偏移小于常规偏移（14 + 信息头尺寸）时，按常规偏移重算表头；
    /// 拿不准就原样返回。
    /// </summary>
    internal static byte[] RepairBmpHeader(byte[] bytes)
    {
        // Needs at least 54 bytes, the 14-byte file header plus a 40-byte info header, and the
        // "BM" signature.
        if (bytes.Length < 54 || bytes[0] != (byte)'B' || bytes[1] != (byte)'M')
        {
            return bytes;
        }

        // The info header size at offset 14 must fall between 40 and 512, or the data is returned
        // unchanged.
        var headerSize = BitConverter.ToInt32(bytes, 14);
        if (headerSize < 40 || headerSize > 512)
        {
            return bytes;
        }

        var normalPixelsOffset = 14 + headerSize;
        // Only a declared offset from 14 up to just below the normal one is rewritten: with a
        // 40-byte info header the normal offset is 54, so a declared 40 becomes 54 while 54 or
        // more is left alone.
        var declaredOffset = BitConverter.ToInt32(bytes, 10);
        if (declaredOffset >= normalPixelsOffset || declaredOffset < 14 || bytes.Length < normalPixelsOffset)
        {
            return bytes;
        }

        // The rewrite goes into a clone, so the caller's array is not changed.
        var copy = (byte[])bytes.Clone();
        BitConverter.GetBytes(normalPixelsOffset).CopyTo(copy, 10);
        return copy;
    }

    /// <summary>读取剪贴板里的图片（或图片文件），返回一个图片文件路径；没有可用图片返回 null。</summary>
    public static async Task<string?> TryGetImageAsync()
    {
        // A bitmap on the clipboard takes priority; file items are checked only when no bitmap
        // format is present.
        var package = Clipboard.GetContent();

        if (package.Contains(StandardDataFormats.Bitmap))
        {
            var reference = await package.GetBitmapAsync();
            using IRandomAccessStreamWithContentType stream = await reference.OpenReadAsync();
            // Sizes of zero or above 60 MiB return null without looking at file items.
            if (stream.Size is > 0 and <= 60L * 1024 * 1024)
            {
                using var reader = new DataReader(stream.GetInputStreamAt(0));
                await reader.LoadAsync((uint)stream.Size);
                var decoded = new byte[(int)stream.Size];
                reader.ReadBytes(decoded);

                // 按剪贴板字节的真实头部判定格式，不要一律按 .png 保存
                string extension;
                // The detected extension is used only when Skia cannot decode the bytes below.
                switch (ImagePreviewFactory.Detect(decoded))
                {
                    case ImageFormatKind.Jpeg: extension = ".jpg"; break;
                    case ImageFormatKind.WebP: extension = ".webp"; break;
                    case ImageFormatKind.Gif: extension = ".gif"; break;
                    case ImageFormatKind.Bmp: extension = ".bmp"; break;
                    default: extension = ".png"; break;
                }

                // 先修正 BMP 表头再解码：能解出来就转成 PNG，否则保留原始字节。
                decoded = RepairBmpHeader(decoded);

                try
                {
                    using var decodedBitmap = SKBitmap.Decode(decoded);
                    if (decodedBitmap is not null)
                    {
                        using var normalized = SKImage.FromBitmap(decodedBitmap);
                        using var png = normalized.Encode(SKEncodedImageFormat.Png, 100);
                        if (png is not null)
                        {
                            decoded = png.ToArray();
                            // Any bitmap Skia can decode and encode is saved as PNG regardless of
                            // its source format.
                            extension = ".png";
                        }
                    }
                }
                catch
                {
                    // 解码归一失败时保留原始剪贴板字节
                }

                var dir = Path.Combine(AppPaths.RootDirectory, "clipboard");
                Directory.CreateDirectory(dir);
                // The timestamp plus a GUID keeps each saved paste under a unique name.
                var target = Path.Combine(dir, $"paste-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}{extension}");
                await File.WriteAllBytesAsync(target, decoded);
                return target;
            }

            return null;
        }

        if (package.Contains(StandardDataFormats.StorageItems))
        {
            var items = await package.GetStorageItemsAsync();
            // Folders are skipped, and the first file whose path passes IsImagePath is returned in
            // place, without copying.
            foreach (var file in items.OfType<StorageFile>())
            {
                if (ImageViewer.IsImagePath(file.Path))
                {
                    return file.Path;
                }
            }
        }

        return null;
    }
}
