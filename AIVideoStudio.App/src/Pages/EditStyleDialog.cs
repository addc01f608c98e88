/*
 * Builds a dialog of three text boxes prefilled from a StyleLibraryUpdate, and copies their
 * trimmed text back into that same object only when the primary button is clicked, so the caller
 * reads the result from the update once the dialog closes.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// Edits a style's name, description and type. Saving writes them into the update it was given;
/// cancelling leaves that untouched.
/// </summary>
public sealed class EditStyleDialog : ContentDialog
{
    public EditStyleDialog(StyleLibraryUpdate update)
    {
        var name = new TextBox { Header = "名称", Text = update.Name, MaxLength = 60 };
        var type = new TextBox { Header = "类型", Text = update.Style ?? "", MaxLength = 40 };
        var description = new TextBox
        {
            Header = "描述",
            Text = update.Description ?? "",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 96,
            MaxLength = 2000
        };
        Title = "编辑风格";
        Content = new StackPanel { Spacing = 12, MinWidth = 360, Children = { name, type, description } };
        PrimaryButtonText = "保存";
        CloseButtonText = "取消";
        DefaultButton = ContentDialogButton.Primary;
        // A style always keeps a name.
        IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(name.Text);
        // The check reruns on every keystroke, so a name of only spaces disables saving.
        name.TextChanged += (_, _) => IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(name.Text);
        PrimaryButtonClick += (_, _) =>
        {
            update.Name = name.Text.Trim();
            // A blank type or description is stored as null rather than an empty string; the
            // constructor shows null as "".
            update.Style = string.IsNullOrWhiteSpace(type.Text) ? null : type.Text.Trim();
            update.Description = string.IsNullOrWhiteSpace(description.Text) ? null : description.Text.Trim();
        };
    }
}
