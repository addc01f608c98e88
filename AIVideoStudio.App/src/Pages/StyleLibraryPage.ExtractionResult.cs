using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// How the paid extraction (ExtractAsync) tells the user how a payment ended.
public sealed partial class StyleLibraryPage : Page
{
    static class ErrorText
    {
        // The message as one sentence, followed by what to do next when given.
        public static string Sentence(string message, string? then = null) =>
            message.Trim().TrimEnd('。', '.', '！', '!') + "。" + (string.IsNullOrWhiteSpace(then) ? "" : then.Trim().TrimEnd('。') + "。");
    }

    async Task ShowResultAsync(string title, string message, string status, bool succeeded)
    {
        Status.Text = status;
        var dialog = Dialog(title, new InfoBar
        {
            IsOpen = true, IsClosable = false, Message = message,
            Severity = succeeded ? InfoBarSeverity.Success : InfoBarSeverity.Warning
        });
        dialog.CloseButtonText = "知道了";
        await dialog.ShowAsync();
    }
}
