/*
 * Switches the detail view to one photo of the selected style and scrolls its original into view,
 * stopping if cancelled or superseded.
 */
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    async Task SelectDetailPhotoAsync(string photoId, CancellationToken ct, int version)
    {
        if (ct.IsCancellationRequested || version != _detailVersion) return;
        if (_selected is null || !_selected.Photos.Any(photo => photo.PhotoId == photoId)) return;
        var styleId = _selected.StyleId;
        var changed = _photoId != photoId;
        // A changed photo counts as one version step, so version 5 must read 6 afterwards; any
        // other value means a newer request ran.
        var expectedVersion = version + (changed ? 1 : 0);
        if (changed)
        {
            _photoId = photoId;
            await ShowDetailSafe();
        }
        if (ct.IsCancellationRequested || _detailVersion != expectedVersion) return;
        if (_selected?.StyleId == styleId && _photoId == photoId)
            _detailOriginal?.StartBringIntoView();
    }
}
