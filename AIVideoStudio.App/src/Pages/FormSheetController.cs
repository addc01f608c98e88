using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// Shows a code-built dialog as a form sheet over the main window. <paramref name="companion"/> (such as
/// the media player element that plays its audio) joins the dialog's content, so it is in the visual
/// tree for as long as the sheet is open.
/// </summary>
internal sealed class FormSheetController(ContentDialog dialog, UIElement companion)
{
    public async Task ShowAsync(bool wide = false)
    {
        var body = new Grid();
        if (dialog.Content is UIElement content)
        {
            dialog.Content = null;
            body.Children.Add(content);
        }
        body.Children.Add(companion);
        dialog.Content = body;
        dialog.XamlRoot ??= (App.Window?.Content as FrameworkElement)?.XamlRoot;
        if (dialog.XamlRoot is null) return;
        if (wide)
        {
            dialog.Resources["ContentDialogMaxWidth"] = 960d;
            body.MinWidth = 720;
        }
        await dialog.ShowAsync();
    }
}
