using AIVideoStudio.App.Platform;
using Microsoft.UI.Xaml;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage
{
    /// <summary>Picks one of the saved model looks (妆发图), downloaded again when its file is gone; a cancel gives null.</summary>
    public static Task<ModelGroomingPreview?> PickLookAsync(XamlRoot root) => PickGroomingPreviewAsync(root);
}
