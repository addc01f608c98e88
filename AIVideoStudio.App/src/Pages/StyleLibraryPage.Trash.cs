using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // The card's delete/restore button: a listed style moves to the trash once confirmed, a
    // trashed one comes back (ConfirmDeleteSelectedAsync, StyleLibraryPage.ProbeAndConfirms.cs).
    Task ChangeTrash(StyleLibraryStyle style) => ConfirmDeleteSelectedAsync(style);

    // The plain detail view points at a photo by its 1-based number; without one the detail is
    // drawn again as it is.
    async Task ShowLegacyDetailAsync(StyleLibraryStyle style, int? photoNumber, int version)
    {
        if (version != _detailVersion || _selected?.StyleId != style.StyleId) return;
        if (photoNumber is int number && number >= 1 && number <= style.Photos.Count)
            await SelectDetailPhotoAsync(style.Photos[number - 1].PhotoId, _lifetime.Token, version);
        else await ShowDetailSafe();
    }
}
