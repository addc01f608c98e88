using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>Keys whose deletion question is on screen: asking again for the same content while it is open keeps it.</summary>
    readonly HashSet<string> _deletionQuestions = [];

    /// <summary>Asks whether to delete (or archive) the content named by <paramref name="key"/>; only the
    /// confirming button deletes, closing the dialog in any other way keeps the content.</summary>
    async Task<ContentDeletionDecision> ConfirmContentDeletionAsync(XamlRoot root, string key, string title, string message)
    {
        if (!_deletionQuestions.Add(key)) return ContentDeletionDecision.Keep;
        try
        {
            var dialog = new ContentDialog
            {
                Title = title, Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, XamlRoot = root,
                RequestedTheme = ElementTheme.Dark, PrimaryButtonText = "取消", SecondaryButtonText = "确认", DefaultButton = ContentDialogButton.Primary,
            };
            return await dialog.ShowAsync() == ContentDialogResult.Secondary ? ContentDeletionDecision.Delete : ContentDeletionDecision.Keep;
        }
        finally { _deletionQuestions.Remove(key); }
    }

    /// <summary>Shows a dialog the caller does not wait on; it closes through its own buttons.</summary>
    static void ShowDialog(ContentDialog dialog) => _ = dialog.ShowAsync();

    /// <summary>A notice raised inside an open dialog goes to the page's message bar, as WinUI shows one dialog at a time.</summary>
    void ShowMessage(string title, string text) => Message(title + "：" + text, InfoBarSeverity.Warning);

    /// <summary>A failure inside an open dialog: WinUI shows one dialog at a time, so it goes to the page's message bar.</summary>
    Task ShowErrorAsync(Exception error)
    {
        Services.Logger.Write("商品库操作失败：" + error);
        Message(error.Message, InfoBarSeverity.Error);
        return Task.CompletedTask;
    }
}
