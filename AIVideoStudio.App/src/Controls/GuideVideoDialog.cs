/*
 * Plays one guide video in a modal dialog. It builds a MediaPlayer from the video URL, hosts it in
 * a player element above a caption line, and shows both in a ContentDialog. If the URL is bad, it
 * logs the error, shows an info dialog and returns without opening the player dialog. When the
 * dialog closes, its Closed handler pauses, detaches and disposes the player. After that, if the
 * primary button was pressed, the same URL is handed to the system browser.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.System;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.App.Controls;
// 操作视频点开播放（视频不嵌进按钮气泡），关闭对话框即暂停并释放播放器。
// 地址无效时提示重试；需要时可改在浏览器里打开链接。
internal static class GuideVideoDialog
{
    public static async Task ShowAsync(XamlRoot root, GuideVideo video)
    {
        // AutoPlay starts playback as soon as a source is attached. On the normal path the player
        // is released by the Closed handler below.
        var player = new MediaPlayer { AutoPlay = true, IsLoopingEnabled = false };
        try
        {
            // new Uri throws on a malformed or relative string, so building the source sits inside
            // the try. The catch logs the error and returns before any dialog is built.
            player.Source = MediaSource.CreateFromUri(new Uri(video.Url));
        }
        catch (Exception ex)
        {
            Logger.Write($"操作视频地址无效：{video.Url} {ex.Message}");
            await AppDialogs.ShowInfoAsync("视频打不开", "这条视频的地址无效，请稍后在引导中心重试。");
            return;
        }
        var element = new MediaPlayerElement
        {
            AreTransportControlsEnabled = true,
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
            Width = 720, Height = 405,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // The element renders the player created above instead of owning one, so it must be
        // detached before that player is disposed.
        element.SetMediaPlayer(player);
        AutomationProperties.SetAutomationId(element, "GuideVideoPlayer");
        AutomationProperties.SetName(element, video.Title);
        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(new Border
        {
            CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 0, 0)),
            Child = element
        });
        panel.Children.Add(new TextBlock
        {
            Text = $"{video.Duration} · {video.Summary}",
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.8
        });
        var dialog = new ContentDialog
        {
            Title = video.Title,
            Content = panel,
            PrimaryButtonText = "在浏览器打开",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = root
        };
        AutomationProperties.SetAutomationId(dialog, "GuideVideoDialog");
        // Raises the dialog's width cap so the 720-pixel player plus padding fits. Otherwise the
        // default cap would narrow the content.
        dialog.Resources["ContentDialogMaxWidth"] = 780d;
        // Set only inside the Closed handler. The browser launch checks it, so the link opens only
        // after the player has been released.
        var closed = false;
        dialog.Closed += (_, _) =>
        {
            closed = true;
            // Order matters: pause, unhook the element, then dispose, so the element never holds a
            // disposed player. Failures are only logged because the dialog is already gone.
            try { player.Pause(); element.SetMediaPlayer(null); player.Dispose(); }
            catch (Exception ex) { Logger.Write($"操作视频释放失败：{ex.Message}"); }
        };
        var result = await dialog.ShowAsync();
        if (closed && result == ContentDialogResult.Primary)
        {
            await OpenInBrowserAsync(video.Url);
        }
    }

    private static async Task OpenInBrowserAsync(string url)
    {
        try
        {
            await Launcher.LaunchUriAsync(new Uri(url));
        }
        catch (Exception ex)
        {
            Logger.Write($"打开操作视频链接失败：{ex.Message}");
            await AppDialogs.ShowInfoAsync("打不开浏览器", $"可以手动复制视频地址在浏览器里打开：{url}");
        }
    }
}
