using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

// What a narration request (.Cloud.cs NarrationRequest) asks its dialog state for. The state is the
// long-video narration dialog's closure, whose full copy is OpenLongVideoNarrationAsync (.NarrationDialog.cs); the
// decompiled copy that created it (.GeometryResilience.cs) is left out, so these are set by whoever
// creates the state: the confirmation (ShowConfirmation there) and the paid synthesis (SynthesizeAsync).
public sealed partial class ComposerPage
{
    private sealed partial class DialogState
    {
        /// <summary>The cloud client the narration's price is asked from.</summary>
        public CloudVideoWorkflowClient client = null!;
        public CancellationTokenSource lifetime = null!;
        /// <summary>Shows a confirmation; the action runs once the user confirms.</summary>
        public Action<string, Func<Task>> confirm = null!;
        /// <summary>Synthesizes the text in the voice (its label shown) at the speed, for the quoted cents.</summary>
        public Func<string, string, string, double, int, Task> synthesize = null!;
    }
}
