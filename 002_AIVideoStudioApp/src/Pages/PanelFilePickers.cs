using Microsoft.UI.Xaml;
using Microsoft.Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

/// <summary>Pickers for panels and dialogs, parented to the window that hosts their XamlRoot.</summary>
public static class PanelFilePickers
{
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".webp"];

    public static async Task<(IReadOnlyList<Uri> Uris, bool Cancelled)> OpenMultipleImagesAsync(XamlRoot root)
    {
        var picker = new FileOpenPicker(root.ContentIslandEnvironment.AppWindowId)
        {
            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            ViewMode = PickerViewMode.Thumbnail
        };
        foreach (var extension in ImageExtensions)
            picker.FileTypeFilter.Add(extension);
        var files = await picker.PickMultipleFilesAsync();
        return files is { Count: > 0 } ? (files.Select(file => new Uri(file.Path)).ToArray(), false) : ([], true);
    }

    /// <summary>
    /// The bytes of a picked file. A file that is still being written or synced is tried again
    /// shortly; null when it stays unreadable.
    /// </summary>
    public static async Task<byte[]?> ReadWithRetryAsync(this Uri uri)
    {
        for (var attempt = 1; ; attempt++)
        {
            try { return await File.ReadAllBytesAsync(uri.LocalPath); }
            catch (IOException) when (attempt < 3) { await Task.Delay(200 * attempt); }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException) { return null; }
        }
    }
}
