using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The recipe batch settings dialog (ConfigureRecipeSettingsAsync): its size follows the window,
// its view loads previews only while it is open, and its confirm button needs a valid recipe.
public sealed partial class StyleLibraryPage : Page
{
    static void FitRecipeSettingsDialog(ContentDialog dialog, RecipeBatchSettingsView view, XamlRoot root)
    {
        view.Root.Width = Math.Max(1, Math.Min(1240, root.Size.Width - 96));
        view.Root.MaxHeight = Math.Max(1, root.Size.Height - 220);
        dialog.MaxHeight = Math.Max(1, root.Size.Height - 48);
    }

    static void OnRecipeSettingsRootChanged(ContentDialog dialog, RecipeBatchSettingsView view, XamlRoot root, XamlRootChangedEventArgs args) =>
        FitRecipeSettingsDialog(dialog, view, root);

    void OnRecipeSettingsOpened(ContentDialog dialog, RecipeBatchSettingsView view, ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        _activeDialog = dialog;
        view.Activate();
    }

    static void OnRecipeSettingsClosed(ContentDialog dialog, RecipeBatchSettingsView view, ContentDialog sender, ContentDialogClosedEventArgs args) =>
        view.Deactivate();

    // The dialog stays open, with the reason shown, until the recipe passes the review.
    void OnRecipeSettingsSecondaryClick(ContentDialog dialog, RecipeBatchSettingsView view, ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        try
        {
            StylingBatchReview.Validate(view.Request(_selected?.StyleId ?? ""));
            view.Error.Text = "";
        }
        catch (InvalidOperationException ex)
        {
            view.Error.Text = ex.Message;
            args.Cancel = true;
        }
    }
}
