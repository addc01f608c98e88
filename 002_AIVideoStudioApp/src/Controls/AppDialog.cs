using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Controls;

/// <summary>A plain yes/no question on a given XamlRoot, for pages that ask before a paid or lasting step.</summary>
public static class AppDialog
{
    public static async Task<bool> ConfirmAsync(XamlRoot root, string title, string message, string confirmText)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = confirmText,
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };
        // Only the confirm button counts as consent; Escape and Cancel both answer no.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }
}
