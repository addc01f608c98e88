using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // The public accessory view's "带入拍视频/拍照": the dialog closes and the accessory goes to
    // the composer like one of the user's own.
    void BringPublicAccessory(ContentDialog dialog, StyleLibraryItem item, PublicStyle owner, bool forVideo)
    {
        dialog.Hide();
        _ = ImportStylingItemAsync(item, owner, forVideo);
    }
}
