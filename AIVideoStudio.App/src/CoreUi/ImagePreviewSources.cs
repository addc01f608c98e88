using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The WinUI side of <see cref="ImagePreview"/>: the core decodes pixels anywhere, these turn them
/// into bitmaps, on the UI thread.
/// </summary>
public static class ImagePreviewSources
{
    extension(ImagePreview preview)
    {
        /// <summary>A new bitmap holding the preview's pixels; null when the preview failed.</summary>
        public ImageSource? Image
        {
            get
            {
                if (preview.Bgra8888 is null) return null;
                var bitmap = new WriteableBitmap(preview.Width, preview.Height);
                using (var pixels = bitmap.PixelBuffer.AsStream()) pixels.Write(preview.Bgra8888);
                bitmap.Invalidate();
                return bitmap;
            }
        }
    }
}
