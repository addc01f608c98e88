using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

using Core = AIVideoStudio.Core.Services;

// What the print center's calibration dialog (PrintCenterPage.BlankCalibrationDialog) sets on the editor: the state,
// the photo, and the AI segmentation mask shown over the photo.
internal sealed partial class PrintCalibrationEditor
{
    private Image? mask;

    internal Core.LPrintCalibrationState? State { set { state = value; firstPoint = false; Draw(); } }

    internal Task SetImageAsync(BitmapImage bitmap)
    {
        if (mask is not null) mask.Source = null;
        SetImage(bitmap, state!);
        return Task.CompletedTask;
    }

    internal async void SetMask(byte[] png)
    {
        if (mask is null)
        {
            mask = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill, IsHitTestVisible = false, Opacity = .45, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            Children.Add(mask);
            // Draw rebuilds the canvas; the mask follows the photo wherever zoom and pan put it.
            image.LayoutUpdated += (_, _) => { mask.Margin = new Thickness(Canvas.GetLeft(image), Canvas.GetTop(image), 0, 0); mask.Width = image.Width; mask.Height = image.Height; };
        }
        using var stream = new InMemoryRandomAccessStream();
        using (var writer = new DataWriter(stream.GetOutputStreamAt(0))) { writer.WriteBytes(png); await writer.StoreAsync(); }
        stream.Seek(0);
        var source = new BitmapImage();
        await source.SetSourceAsync(stream);
        mask.Source = source;
    }
}
