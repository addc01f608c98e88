using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

public partial class ComposerViewModel
{
    /// <summary>
    /// Uses a confirmed original workflow for the next video. The audio mode is "none",
    /// "narration" or "native"; the quoted audio price and a local plan edit were already sent to
    /// the workflow, so only the workflow and its audio mode are kept.
    /// </summary>
    public void ApplyVideoWorkflow(JsonElement workflow, string audioMode, int? audioCent, VideoWorkflowRecommendationEdit? edit) =>
        ApplyVideoWorkflow(workflow, audioMode, audioCent ?? 0, null);

    public sealed partial record ImageAppendResult
    {
        public bool AnythingAccepted => Accepted > 0;
    }
}
