using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Platform;

public static partial class UiResources
{
    /// <summary>Shows a dialog with a primary and a close button and returns which one ended it.</summary>
    public static async Task<ContentDialogResult> ChooseAsync(string title, object content, string primaryText, string closeText, XamlRoot? xamlRoot) =>
        await new ContentDialog
        {
            Title = title,
            Content = content,
            PrimaryButtonText = primaryText,
            CloseButtonText = closeText,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = xamlRoot
        }.ShowAsync();
}
