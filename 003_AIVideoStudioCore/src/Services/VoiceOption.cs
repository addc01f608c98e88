namespace AIVideoStudio.Core.Services;

/// <summary>A voice offered for narration, with the state the service reports for it.</summary>
public sealed record VoiceOption(string Id, string Name, string Status)
{
    public override string ToString() => Name;
}
