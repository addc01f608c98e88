/*
 * Builds the clickable tile for one input of a history entry's workflow task: an 88-pixel square
 * picture above a one-line caption. The tile's click, double-tap, unload and image-load handlers
 * all live on a single WorkflowHistoryPreview. That object holds the session, the controls and a
 * material client, so every handler works on the same state.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    /// <summary>One input of the original workflow task: loads its picture when shown, opens the file on click.</summary>
    private FrameworkElement WorkflowInputTile(HistoryEntry entry, WorkflowHistoryMaterial material)
    {
        // The session is read once, so the preview and its client use the same BaseUrl and Token.
        var session = WorkflowHistorySession();
        var image = new Image { Width = 88, Height = 88, Stretch = Stretch.UniformToFill };
        // Video inputs get a "▶ " prefix, and the caption is as wide as the image so long names
        // end in an ellipsis.
        var caption = new TextBlock { Text = (material.IsVideo ? "▶ " : "") + material.Caption, FontSize = 12, Width = 88, TextTrimming = TextTrimming.CharacterEllipsis };
        var button = new Button { Padding = new Thickness(0), Margin = new Thickness(0, 0, 6, 8), Content = new StackPanel { Spacing = 5, Children = { image, caption } } };
        var preview = new WorkflowHistoryPreview
        {
            lifetime = _life, session = session, button = button, page = this, material = material, image = image, caption = caption,
            client = new WorkflowHistoryMaterialClient(Services.HttpClient, session.BaseUrl, session.Token,
                Path.Combine(AppPaths.RootDirectory, "workflow-history-inputs")),
        };
        button.Click += preview.Open_Click;
        button.DoubleTapped += preview.Open_DoubleTapped;
        button.Unloaded += preview.CancelLoading;
        // The picture is fetched from the image's Loaded handler, so no request goes out before
        // the tile is in the visual tree.
        image.Loaded += preview.LoadIfEmpty;
        return button;
    }
}
