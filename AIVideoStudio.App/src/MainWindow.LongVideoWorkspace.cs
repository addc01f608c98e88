using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Media.Core;

namespace AIVideoStudio.App
{
    /// <summary>The windows the long-video workspace opens: a video player and an image album.</summary>
    public sealed partial class MainWindow
    {
        /// <summary>Plays a video in a window of its own, sized by the caller.</summary>
        public static void OpenVideoWindow(string path, string title, int width, int height)
        {
            var player = new MediaPlayerElement
            {
                AreTransportControlsEnabled = true,
                AutoPlay = true,
                Source = MediaSource.CreateFromUri(new Uri(Path.GetFullPath(path))),
            };
            var window = new Window { Title = title, Content = player };
            // Closing the window stops playback rather than leaving the audio running.
            window.Closed += (_, _) => player.MediaPlayer?.Pause();
            window.AppWindow.Resize(new Windows.Graphics.SizeInt32(width, height));
            window.Activate();
        }

        /// <summary>Shows images in the app's viewer on the main window; nothing opens before that window has content.</summary>
        public static void OpenMediaAlbum(IReadOnlyList<string> paths, string title)
        {
            if (App.Window?.Content?.XamlRoot is not { } root || paths.Count == 0) return;
            _ = Controls.ImageViewer.ShowAsync(root, paths, 0, title);
        }
    }
}
