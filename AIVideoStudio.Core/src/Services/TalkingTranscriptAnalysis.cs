using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>What a talking video says and what the cloud proposes for its new speech.</summary>
public sealed record TalkingTranscriptAnalysis(
    string Option,
    JsonElement Quote,
    IReadOnlyList<TalkingTranscriptAnalysis.Voice> Voices,
    string Transcript,
    bool TranscriptUnreadable,
    string TranscriptFailure,
    TalkingTranscriptAnalysis.Script InitialScript,
    bool EstimatedFallback,
    string FallbackReason)
{
    /// <summary>A voice to speak in; its text is its id, which the editor sends back.</summary>
    public sealed record Voice(string Id, string Name, bool AlreadyCloned)
    {
        public override string ToString() => Id;
    }

    public sealed record Script(string Display);
}
