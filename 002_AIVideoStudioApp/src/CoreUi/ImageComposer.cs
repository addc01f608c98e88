using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using static AIVideoStudio.App.Services;

namespace AIVideoStudio.Core.Services;

/// <summary>Shows generated images in the page that asked for them.</summary>
public static class ImageComposer
{
    /// <summary>
    /// Loads the image (<paramref name="load"/> may render it first) and shows it at full size in a flyout on
    /// the clicked element; nothing opens when no file comes back. Failures are logged, since callers do not wait.
    /// </summary>
    public static async Task ShowFullImageNearSenderAsync(object sender, XamlRoot root, Func<Task<string?>> load)
    {
        if (sender is not FrameworkElement anchor) return;
        try
        {
            var path = await load();
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
            var image = new Image
            {
                Source = new BitmapImage(new Uri(path)),
                Stretch = Stretch.Uniform,
                MaxWidth = root.Size.Width * 0.8,
                MaxHeight = root.Size.Height * 0.8,
            };
            new Flyout { Content = image }.ShowAt(anchor);
        }
        catch (Exception error)
        {
            Logger.Write("大图预览失败：" + error.Message);
        }
    }
}
