using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The speech of a talking-video workflow: sourceVoice.mode says whether the video keeps its own
/// voice ("original") or gets new narration; narration holds the text and voice, audio the result.
/// </summary>
public static class VideoWorkflowSpeech
{
    public static bool Replica(JsonElement workflow) => Field(workflow, "sourceVoice").ValueKind == JsonValueKind.Object;

    public static bool Original(JsonElement workflow) => Text(Field(workflow, "sourceVoice"), "mode") == "original";

    /// <summary>The audio is made and made from exactly this text and voice.</summary>
    public static bool Ready(JsonElement workflow, string text, string? voiceId)
    {
        var narration = Field(workflow, "narration");
        return Text(Field(workflow, "audio"), "state") == "ready"
            && Text(narration, "text") == (text ?? "").Trim()
            && !string.IsNullOrEmpty(voiceId) && Text(narration, "voiceId") == voiceId;
    }

    private static JsonElement Field(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) ? field : default;

    private static string Text(JsonElement value, string name) =>
        Field(value, name) is { ValueKind: JsonValueKind.String } text ? text.GetString()! : "";
}
