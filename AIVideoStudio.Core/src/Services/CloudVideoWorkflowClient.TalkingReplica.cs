/*
 * Posts the talking video's details, with the script, voice and length of the chosen speech, to
 * the workflow service's speech quotes endpoint. It then reduces the returned quote to a
 * fingerprint and a few text fields. Callers compare that fingerprint with
 * ComposedSpeech.QuoteFingerprint to see whether the price moved.
 */
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

public sealed partial class CloudVideoWorkflowClient
{
    /// <summary>Prices the talking video again with the speech made for it; the quote's fingerprint tells whether the price moved.</summary>
    public async Task<WorkflowQuote> RequoteComposedSpeechAsync(string videoPath, ComposedSpeech speech, string? materialPath,
        string? materialPolicyJson, string? scriptJson, IEnumerable<string>? models, bool verticalVideo,
        string selectedAudioSource = "original", string executionBackend = "", CancellationToken cancellationToken = default)
    {
        // Duration falls back to 0 when the probe gives none, and only file names are sent, never
        // full paths.
        var root = await JsonAsync(HttpMethod.Post, "speech/quotes", new
        {
            video = Path.GetFileName(videoPath),
            durationSeconds = MediaFileProbe.GetDurationSeconds(videoPath) ?? 0,
            material = materialPath is null ? null : Path.GetFileName(materialPath),
            materialPolicy = materialPolicyJson,
            script = scriptJson,
            models = models?.ToArray() ?? [],
            verticalVideo,
            executionBackend,
            audioSource = selectedAudioSource,
            text = speech.Script,
            voiceId = speech.SpeakerId,
            audioSeconds = speech.Seconds,
        }, cancellationToken);
        // GetProperty throws when the answer has no "quote". The three text fields become null
        // when they are missing or are not strings.
        return new WorkflowQuote
        {
            Fingerprint = ComposedSpeech.Fingerprint(root.GetProperty("quote")),
            ResolvedModelName = Text(root, "resolvedModelName"),
            TargetLanguage = Text(root, "targetLanguage"),
            OutputType = Text(root, "outputType"),
        };

        static string? Text(JsonElement value, string name) =>
            value.TryGetProperty(name, out var text) && text.ValueKind == JsonValueKind.String ? text.GetString() : null;
    }
}
