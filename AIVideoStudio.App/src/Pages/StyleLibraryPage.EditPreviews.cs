using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using static AIVideoStudio.Core.Services.CloudStyleLibraryClient;

namespace AIVideoStudio.App.Pages;

// Previews of the create/edit style dialog: stored photos, prepared uploads and finished uploads.
public sealed partial class StyleLibraryPage : Page
{
    static nint WindowHandle() => App.MainWindowHandle;

    // A stored photo's thumbnail (LoadThumbnailAsync) from the style that holds it; the cache is
    // keyed by the photo's hash, so an edited photo shows its new version.
    Task LoadVersionedImageAsync(StyleLibraryPhoto photo, Image image)
    {
        var style = _selected is { } selected && selected.Photos.Any(p => p.PhotoId == photo.PhotoId)
            ? selected : _styles.FirstOrDefault(s => s.Photos.Any(p => p.PhotoId == photo.PhotoId));
        return style is null || _client is not { } client ? Task.CompletedTask : LoadThumbnailAsync(image, client, style.StyleId, photo, _lifetime.Token);
    }

    // The prepared (uploadable) form of a picked photo, decoded to prove it is an image; null when
    // it does not decode. With a target the preview is shown there too.
    static async Task<BitmapImage?> LoadInitializationPreviewAsync(StyleLibraryPhoto photo, byte[] prepared, Image? target = null)
    {
        if (prepared.Length == 0) return null;
        try
        {
            using var stream = await ImageStream(prepared);
            var bitmap = new BitmapImage { DecodePixelWidth = 220 };
            await bitmap.SetSourceAsync(stream);
            if (bitmap.PixelWidth <= 0) return null;
            if (target is not null) target.Source = bitmap;
            return bitmap;
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"照片 {photo.PhotoId} 预览解码失败：" + ex.Message);
            return null;
        }
    }

    // A finished upload is read back from the style it joined; null when the service has no copy.
    async Task<string?> LoadChosenPreviewAsync(StyleLibraryPhoto photo, UploadResult finalized, string path)
    {
        try
        {
            var stored = await Client.PhotoAsync(finalized.Style.StyleId, photo, true, _lifetime.Token);
            return File.Exists(stored) && new FileInfo(stored).Length > 0 ? path : null;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Services.Logger.Write("上传后照片读取失败：" + ex.Message);
            return null;
        }
    }
}
