using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// Captured state of the release-feature tip (.SceneOptionsControls.cs ReleaseFeatureTipState, its tip built in .ScriptDetails.cs) and the
// scene dialog's text rows (.SceneOptionsControls.cs SceneOptionsSession).
public sealed partial class ComposerPage
{
    private sealed partial class ReleaseFeatureTipState
    {
        public ComposerPage page = null!;
        public TeachingTip tip = null!;
        public ReleaseFeature feature = null!;
        public bool accessories;
        public bool needsReferenceMode;
        public Control target = null!;
    }

    private sealed partial class SceneOptionsSession
    {
        private static TextBlock SceneText(string? text) => new() { Text = text ?? "", TextWrapping = TextWrapping.Wrap };
    }
}
