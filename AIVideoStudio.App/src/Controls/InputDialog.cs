/*
 * Shows a modal dialog with a text box and an optional hint, and reruns the caller's accepts check
 * on every edit to turn the save button on or off; it returns the typed text on save and null on
 * any other close.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Controls;

/// <summary>Asks for one line (or a few lines) of text; the save button stays off while the text is not accepted.</summary>
public static class InputDialog
{
    /// <summary>The text as typed when saved; null when cancelled.</summary>
    public static async Task<string?> ShowAsync(XamlRoot root, string title, string hint, string initial, int maxLength,
        bool multiline, Func<string, bool> accepts)
    {
        // A SelectionStart equal to the text length puts the caret after the initial text.
        var box = new TextBox
        {
            Text = initial,
            MaxLength = maxLength,
            AcceptsReturn = multiline,
            TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap,
            MinHeight = multiline ? 96 : 0,
            SelectionStart = initial.Length
        };
        var panel = new StackPanel { Spacing = 8, MinWidth = 320 };
        panel.Children.Add(box);
        if (!string.IsNullOrWhiteSpace(hint))
            panel.Children.Add(new TextBlock { Text = hint, FontSize = 12, Opacity = 0.7, TextWrapping = TextWrapping.Wrap });
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = panel,
            PrimaryButtonText = "保存",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = accepts(initial)
        };
        box.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled = accepts(box.Text);
        // Focus waits for Opened, once the box is part of the shown dialog.
        dialog.Opened += (_, _) => box.Focus(FocusState.Programmatic);
        return await dialog.ShowAsync() == ContentDialogResult.Primary ? box.Text : null;
    }
}
