using System.Text.Json.Nodes;

namespace AIVideoStudio.Core.Services;

/// <summary>A saved talking-speech record: its script and where its audio is or which task makes it.</summary>
public static class TalkingSpeechPayload
{
    public static bool IsValid(JsonObject payload) =>
        NonBlank(payload, "script_text") && (NonBlank(payload, "audio_path") || NonBlank(payload, "task_id"));

    private static bool NonBlank(JsonObject payload, string name) =>
        payload[name] is JsonValue value && value.TryGetValue<string>(out var text) && !string.IsNullOrWhiteSpace(text);
}
