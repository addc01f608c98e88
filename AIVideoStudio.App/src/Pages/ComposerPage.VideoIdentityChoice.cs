using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading.Tasks;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.Graphics.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Asks how to supply the on-screen person when an outfit photo has no single face. Returns
    /// null only on cancel; a pick that yields nothing reopens the dialog with an error line
    /// instead of giving up.
    /// </summary>
    private async Task<VideoIdentityAnswer?> AskVideoIdentityAsync(VideoIdentityRequest request)
    {
        // Holds the submit gate for the whole exchange, including the picker loops, so the gate is
        // only released after an answer or a cancel.
        await _submitInputGate.WaitAsync();
        try
        {
        var reason = request.Batch
            ? $"出镜人物选的是「沿用 01 中的人物」，但有 {request.Names.Count} 套搭配的服装图里没有识别到唯一的脸，没法沿用图中的人物。"
            : $"出镜人物选的是「沿用 01 中的人物」，但 01 的服装图（{request.Names[0]}）里没有识别到唯一的脸，没法沿用图中的人物。";
        var keepText = request.Batch
            ? "这几套只换衣服，沿用参考视频里的人物"
            : "只换衣服，沿用参考视频里的人物";
        string? error = null;
        bool keepChosen;
        int result;
        while (true)
        {
            // Reset on every pass so a stale choice can't leak into a reopened dialog.
            keepChosen = false;
            // Width follows the window minus a 120 margin, clamped to 240..640; a 1000-wide root
            // gives 640, a 300-wide root gives 240.
            var stack = new StackPanel { Spacing = 12, Width = Math.Max(240, Math.Min(640, XamlRoot!.Size.Width - 120)) };
            stack.Children.Add(new TextBlock { Text = reason, TextWrapping = TextWrapping.Wrap });
            if (request.Batch)
            {
                // The user must be able to check that each model shown belongs to the
                // outfit they think it does -- without the list they are confirming blind.
                stack.Children.Add(new ScrollViewer
                {
                    MaxHeight = 160,
                    Content = new TextBlock
                    {
                        Text = string.Join("、", request.Names), TextWrapping = TextWrapping.Wrap,
                        FontSize = 12, Opacity = 0.8,
                    },
                });
            }
            stack.Children.Add(new TextBlock
            {
                Text = "请上传或选择一张模特头像：只取脸和发型，衣服仍按 01 的穿搭替换。",
                TextWrapping = TextWrapping.Wrap,
            });
            // Declared before the link's handler so the lambda can hide the dialog created further
            // down; the null check covers a click before assignment.
            ContentDialog? dialog = null;
            var keep = new HyperlinkButton
            {
                Content = keepText, Padding = new Thickness(0, 2, 0, 2),
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            keep.Click += (_, _) =>
            {
                // The link closes the dialog with Hide(), which ShowAsync reports as None, the
                // same as cancel. This flag is the only way to tell the two apart, so it must be
                // set before hiding and checked before the result.
                keepChosen = true;
                dialog?.Hide();
            };
            stack.Children.Add(keep);
            stack.Children.Add(new TextBlock
            {
                Text = "取消 = 本次不提交。",
                TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.7,
            });
            // Set only after a picker returned nothing, so the first showing has no error line.
            if (error != null)
            {
                stack.Children.Add(new TextBlock { Text = error, TextWrapping = TextWrapping.Wrap, FontSize = 12 });
            }

            dialog = new ContentDialog
            {
                Title = VideoIdentityDialogTitle,
                Content = stack,
                XamlRoot = XamlRoot,
                RequestedTheme = ElementTheme.Dark,
                PrimaryButtonText = "上传模特头像",
                SecondaryButtonText = "从模特库选择",
                CloseButtonText = "取消",
                PrimaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
                SecondaryButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
                DefaultButton = ContentDialogButton.None,
            };
            result = (int)await dialog.ShowAsync();
            if (keepChosen)
            {
                return new VideoIdentityAnswer(ImagePath: null, ModelName: null, KeepFromReference: true);
            }
            if (result == (int)ContentDialogResult.Primary)
            {
                var picked = await PickUploadedVideoIdentityAsync();
                if (picked is { } image)
                {
                    return new VideoIdentityAnswer(image.Path, image.Name, KeepFromReference: false);
                }
                error = "没有选到可用的图片，请重新选择。";
                continue;
            }
            if (result == (int)ContentDialogResult.Secondary)
            {
                var model = await PickVideoIdentityFromLibraryAsync();
                if (model is { } chosen)
                {
                    return new VideoIdentityAnswer(chosen.Path, chosen.Name, KeepFromReference: false);
                }
                error = "没有选到可用的模特，请重新选择。";
                continue;
            }
            return null;
        }
        }
        finally
        {
            _submitInputGate.Release();
        }
    }

#if false // second copy: the page's notices open AppDialogs.ShowInfoAsync (Controls/AppDialogs.cs)
    private async Task PageDialogAsync(string? title, string message)
    {
        // Without a XamlRoot the dialog can't be shown, so the message is dropped silently.
        if (XamlRoot is null)
        {
            return;
        }
        var dialog = new ContentDialog
        {
            Title = title,
            Content = new ScrollViewer
            {
                Content = new TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap,
                    IsTextSelectionEnabled = true,
                },
                MaxHeight = 320,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            },
            CloseButtonText = "知道了",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot,
            RequestedTheme = ElementTheme.Dark,
        };
        // Raises the dialog's width cap so long messages wrap less.
        dialog.Resources["ContentDialogMaxWidth"] = 640.0;
        // ShowAsync throws if another ContentDialog is already open; that failure is swallowed and
        // the message is lost.
        try
        {
            await dialog.ShowAsync();
        }
        catch
        {
        }
    }
#endif

    /// <summary>
    /// Renders the element at its current on-screen size and writes it as PNG; an existing file at
    /// path is overwritten.
    /// </summary>
    private static async Task SaveElementPngAsync(FrameworkElement element, string path)
    {
        var bitmap = new RenderTargetBitmap();
        await bitmap.RenderAsync(element);
        var pixels = await bitmap.GetPixelsAsync();
        using var stream = File.Create(path);
        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream.AsRandomAccessStream());
        // RenderTargetBitmap pixels are premultiplied BGRA8, so format and alpha mode must match
        // or colours come out wrong.
        encoder.SetPixelData(
            BitmapPixelFormat.Bgra8,
            BitmapAlphaMode.Premultiplied,
            (uint)bitmap.PixelWidth,
            (uint)bitmap.PixelHeight,
            96,
            96,
            pixels.ToArray());
        await encoder.FlushAsync();
    }
}
