using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

// What a narration request (.Cloud.cs NarrationRequest) asks its dialog state for.
public sealed partial class ComposerPage
{
    private sealed partial class DialogState
    {
        /// <summary>The cloud client the narration's price is asked from.</summary>
        public CloudVideoWorkflowClient client = null!;
    }
}
