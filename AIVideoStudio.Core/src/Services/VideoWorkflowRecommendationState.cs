using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The selected plan (Scenario) of a workflow as speech sees it: the script actually spoken (the
/// narration when written, else the plan's), its voices, and the tokens of the speech measured for
/// it (the measurement's result and the audio asset it made).
/// </summary>
public sealed record VideoWorkflowRecommendationState(string Scenario, string EffectiveScript, IReadOnlyList<string> VoiceIds, string SpeechResultToken)
{
    public string SpeechToken { get; init; } = "";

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
        var timing = Field(workflow, "speechTiming");
        return new VideoWorkflowRecommendationState(id, script.Trim(), voice.Length > 0 ? [voice] : [], Text(timing, "resultToken"))
        {
            SpeechToken = Text(timing, "assetToken"),
        };
    }

    /// <summary>Throws when <paramref name="expected"/> is another plan, so speech is never applied to the wrong one.</summary>
    public void EnsureMatches(VideoWorkflowRecommendationState expected)
    {
        if (Scenario != expected.Scenario)
            throw new InvalidOperationException("所选方案已变化，请重新试听并测时。");
    }
}
