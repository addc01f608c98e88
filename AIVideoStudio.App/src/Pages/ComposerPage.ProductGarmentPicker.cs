using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// What the product garment picker (.ProductGarmentDialog.cs) takes from the scope that opens it: the shared dialog
// and the widget the pick is for.
public sealed partial class ComposerPage
{
    private sealed partial class AccountScope
    {
        public ContentDialog dialog = null!;
        public FrameworkElement? widget;
    }

    /// <summary>The slot of a garment video; a pick for it lists outfit videos instead of outfit images.</summary>
    private sealed class GarmentVideoPlaceholder : ContentControl;
}
