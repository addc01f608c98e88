using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The talking settings dialog's text helper that its .TalkingSettingsEditor.cs part calls and none declares.
public sealed partial class ComposerPage
{
    private sealed partial class WorkflowDialogScope
    {
        private static TextBlock CreateText(string text, double size) =>
            new() { Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap };
    }
}
