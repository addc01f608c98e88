using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The selected recommendation of a workflow as speech sees it: the script actually spoken (the
/// narration when written, else the plan's), its voices, and the token of the speech measured for it.
/// </summary>
public sealed record VideoWorkflowRecommendationState(string RecommendationId, string EffectiveScript, IReadOnlyList<string> VoiceIds, string SpeechResultToken)
{
    public static VideoWorkflowRecommendationState Read(JsonElement workflow)
    {
        static string Text(JsonElement value, string name) =>
            value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.String ? field.GetString()! : "";
        static JsonElement Field(JsonElement value, string name) =>
            value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) ? field : default;
        var id = Text(workflow, "selectedRecommendationId");
        var narration = Field(workflow, "narration");
        var script = Text(narration, "text");
        if (script.Length == 0)
            script = VideoWorkflowPresentation.GetChoices(workflow).FirstOrDefault(choice => choice.Id == id)?.Script ?? "";
        var voice = Text(narration, "voiceId");
        return new VideoWorkflowRecommendationState(id, script.Trim(), voice.Length > 0 ? [voice] : [], Text(Field(workflow, "speechTiming"), "resultToken"));
    }

    /// <summary>Throws when <paramref name="expected"/> is another plan, so speech is never applied to the wrong one.</summary>
    public void EnsureMatches(VideoWorkflowRecommendationState expected)
    {
        if (RecommendationId != expected.RecommendationId)
            throw new InvalidOperationException("所选方案已变化，请重新试听并测时。");
    }
}
