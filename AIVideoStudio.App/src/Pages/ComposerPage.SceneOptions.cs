using AIVideoStudio.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// The scene-options dialog (.SceneOptionsDialog.cs) runs in its own session (SceneOptionsSession, .SceneOptionsControls/.36.xaml.cs): one per opening,
// reaching the page through `page`.
public sealed partial class ComposerPage
{
    private Task ShowVideoSceneOptionsAsync(string initialMode) => new SceneOptionsSession { page = this }.ShowVideoSceneOptionsAsync(initialMode);

    private sealed partial class SceneOptionsSession
    {
        private ComposerViewModel ViewModel => page.ViewModel;
        private XamlRoot? XamlRoot => page.XamlRoot;
        private double ActualWidth => page.ActualWidth;
        private double ActualHeight => page.ActualHeight;

        private FrameworkElement WorkflowMaterialsPreview(MediaPlayerElement video, bool compact, bool enlarged) =>
            page.WorkflowMaterialsPreview(video, compact, enlarged);

        private Task PickSingleReferenceVideoAsync() => page.PickSingleReferenceVideoAsync();

        /// <summary>A secondary line of the dialog: wrapped and dimmed.</summary>
        private static TextBlock Muted(string text) => new() { Text = text, TextWrapping = TextWrapping.Wrap, Opacity = .72 };
    }
}
