using AIVideoStudio.App.Platform;
using Microsoft.UI.Xaml;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    /// <summary>Opens the model/look picker and keeps a look (妆发图) pick; a plain model pick or a cancel gives null.</summary>
    public static async Task<ModelGroomingPreview?> PickLookAsync(XamlRoot root) =>
        (await ModelIdentityLookPicker.PickAsync(root, false, "选择妆发图"))?.Look;
}
