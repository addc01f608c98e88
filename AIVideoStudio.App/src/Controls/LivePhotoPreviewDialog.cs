/*
 * Shows a dark modal dialog for a photo that carries an embedded short video, layering a decoded
 * still under a video player on one stage. The video plays automatically when the dialog opens and
 * again on each button click, and it falls back to the still when playback ends or a timer
 * expires. Local flags shared by nested functions and event handlers coordinate that switching,
 * and a closing flag plus dispatcher queueing keep late events from touching disposed objects. The
 * primary and secondary buttons cancel their own close so the dialog stays up while they copy the
 * video next to the image or reveal the image in Explorer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Converters;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace AIVideoStudio.App.Controls;

/// <summary>实况照片预览：先显示静帧，点「播放实况」播放内嵌的短视频，播完回到静帧。
/// 可把视频导出到图片旁边，或打开图片所在文件夹。</summary>
internal static class LivePhotoPreviewDialog
{
    private const double StageWidth = 560;
    private const double StageHeight = 420;

    public static async Task ShowAsync(XamlRoot root, string jpgPath, string? title = null)
    {
        // A null path means there is nothing to play, so the dialog is never built; the
        // extractor's reason is shown when it gives one.
        string? video = LivePhotoVideo.ExtractVideo(jpgPath, out string? reason);
        if (video is null)
        {
            await AppDialogs.ShowInfoAsync("无法预览实况", reason ?? "这张图里没有可播放的实况视频。", null, null);
            return;
        }

        // AutoPlay stays off so playback starts only through ShowMotion, which also arms the
        // return timer.
        var player = new MediaPlayer
        {
            AutoPlay = false,
            IsLoopingEnabled = false,
            Source = MediaSource.CreateFromUri(new(video))
        };
        // The element starts fully transparent so the still underneath is what shows until motion
        // begins.
        var element = new MediaPlayerElement
        {
            AreTransportControlsEnabled = false,
            Stretch = Stretch.Uniform,
            Opacity = 0
        };
        element.SetMediaPlayer(player);
        var still = new Image
        {
            Stretch = Stretch.Uniform
        };
        try
        {
            // A failed or throwing decode leaves the still empty but does not stop the dialog.
            ImagePreview preview = await ImagePreviewFactory.LoadAsync(
                jpgPath,
                1600,
                CancellationToken.None);
            if (preview.Succeeded)
            {
                still.Source = PathToImageConverter.ThumbnailSource(preview);
            }
        }
        catch (Exception ex)
        {
            Services.Logger.Write("实况静帧解码失败：" + ex.Message);
        }

        var playButton = new Button
        {
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new FontIcon { Glyph = "\uE768", FontSize = 14, Foreground = new SolidColorBrush(Colors.White) },
                    new TextBlock { Text = "播放实况", FontSize = 12, Foreground = new SolidColorBrush(Colors.White) }
                }
            },
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(150, 24, 24, 32)),
            BorderThickness = new(0),
            CornerRadius = new(18),
            Padding = new(14, 8, 14, 8),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Grid draws later children on top, so the still sits at the bottom, the video over it,
        // and the button over both.
        var stage = new Grid { Width = StageWidth, Height = StageHeight };
        stage.Children.Add(still);
        stage.Children.Add(element);
        stage.Children.Add(playButton);
        // The stage starts at 96% around its centre and grows to full size on the first playback.
        var scale = new ScaleTransform { ScaleX = 0.96, ScaleY = 0.96, CenterX = StageWidth / 2, CenterY = StageHeight / 2 };
        stage.RenderTransform = scale;
        var frame = new Border
        {
            Background = new SolidColorBrush(Colors.Black),
            CornerRadius = new(12),
            Child = stage,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        var hint = new TextBlock
        {
            Text = "实况照片：静帧为常态，点「播放实况」看 3 秒动态，播完回到静帧。手机上发微信请勾「实况」。",
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.7,
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        var panel = new StackPanel { Spacing = 10, HorizontalAlignment = HorizontalAlignment.Center };
        panel.Children.Add(frame);
        panel.Children.Add(hint);
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ElementTheme.Dark,
            Title = title ?? Path.GetFileName(jpgPath),
            Content = panel,
            CloseButtonText = "关闭",
            PrimaryButtonText = "导出视频",
            SecondaryButtonText = "打开所在文件夹",
            DefaultButton = ContentDialogButton.Close
        };
        // These flags are captured by the local functions and handlers below and shared between
        // them.
        bool showingStill = false, zoomed = false, closing = false;
        // The 3.4 s interval is the fallback used when the clip length cannot be read or is at
        // most one second.
        var returnTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3.4) };

        // The showingStill guard makes this idempotent, since both MediaEnded and the timer can
        // reach it for the same playback.
        void RestoreStill()
        {
            if (showingStill) return;
            showingStill = true;
            element.Opacity = 0;
            still.Opacity = 1;
            playButton.Visibility = Visibility.Visible;
            try { player.Pause(); } catch { }
        }

        void QueueIfOpen(Action action)
        {
            if (closing) return;
            // Work is posted to the stage's UI queue, and closing is checked again when it runs so
            // anything queued before Closed is skipped.
            stage.DispatcherQueue.TryEnqueue(() => { if (!closing) action(); });
        }

        void ShowMotion()
        {
            // Clearing showingStill lets the next RestoreStill take effect again.
            showingStill = false;
            returnTimer.Stop();
            playButton.Visibility = Visibility.Collapsed;
            element.Opacity = 1;
            still.Opacity = 1;
            try
            {
                TimeSpan duration = player.PlaybackSession.NaturalDuration;
                // For example, a 3 s clip gives 3 s + 350 ms = 3.35 s, while a 0.8 s clip keeps
                // 3.4 s.
                returnTimer.Interval = duration > TimeSpan.FromSeconds(1) ? duration + TimeSpan.FromMilliseconds(350) : TimeSpan.FromSeconds(3.4);
            }
            catch { }

            // 放大只在首次播放时发生一次。
            if (!zoomed)
            {
                zoomed = true;
                var storyboard = new Storyboard();
                foreach (string property in new[] { "ScaleX", "ScaleY" })
                {
                    var animation = new DoubleAnimation
                    {
                        From = 0.96,
                        To = 1,
                        Duration = new(TimeSpan.FromMilliseconds(420)),
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                        EnableDependentAnimation = true
                    };
                    Storyboard.SetTarget(animation, scale);
                    Storyboard.SetTargetProperty(animation, property);
                    storyboard.Children.Add(animation);
                }
                storyboard.Begin();
            }

            // Rewinding lets a replay start from the beginning instead of resuming at the end.
            try { if (player.PlaybackSession.Position > TimeSpan.Zero) player.PlaybackSession.Position = TimeSpan.Zero; } catch { }
            player.Play();
            // The timer restores the still if MediaEnded does not arrive in time.
            returnTimer.Start();
        }

        // Queued so motion starts only after the dialog has opened.
        dialog.Opened += (_, _) => QueueIfOpen(ShowMotion);
        player.MediaEnded += (_, _) => QueueIfOpen(() => { returnTimer.Stop(); RestoreStill(); });
        // DispatcherTimer ticks on the UI thread, so this path needs no queueing.
        returnTimer.Tick += (_, _) => { returnTimer.Stop(); RestoreStill(); };
        playButton.Click += (_, _) => ShowMotion();
        dialog.PrimaryButtonClick += (_, args) =>
        {
            // Cancelling keeps the dialog open so the hint can report the result.
            args.Cancel = true;
            try
            {
                // For example, C:\p\IMG_1.jpg exports to C:\p\IMG_1.mp4, overwriting any existing
                // file.
                string target = Path.Combine(Path.GetDirectoryName(jpgPath) ?? "", Path.GetFileNameWithoutExtension(jpgPath) + ".mp4");
                File.Copy(video, target, true);
                hint.Text = "已导出视频：" + target;
            }
            catch (Exception ex)
            {
                hint.Text = "导出失败：" + ex.Message;
            }
        };
        dialog.SecondaryButtonClick += (_, args) =>
        {
            args.Cancel = true;
            try
            {
                // The /select switch opens the folder with the image highlighted.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + jpgPath + "\"") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Services.Logger.Write("打开实况所在文件夹失败：" + ex.Message);
            }
        };
        dialog.Closed += (_, _) =>
        {
            // Set first so any action still queued through QueueIfOpen is skipped.
            closing = true;
            returnTimer.Stop();
            try { player.Pause(); } catch { }
            // The player is detached from the element before it is disposed.
            try { element.SetMediaPlayer(null); } catch { }
            player.Dispose();
        };
        ContentDialogCentering.CenterOnOpen(dialog);

        // Returns only after the dialog closes and the Closed handler has released the player.
        await dialog.ShowAsync();
    }
}
