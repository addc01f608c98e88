namespace AIVideoStudio.Core.Services;

/// <summary>One time range of the reference video as the analysis planned it.</summary>
public sealed class LongVideoIntentSegment
{
    /// <summary>1-based, in time order.</summary>
    public int Index { get; init; }
    public double Start { get; init; }
    public double End { get; init; }
    public string Look { get; init; } = "";
    /// <summary>"look", "intro_live" or "bridge".</summary>
    public string Type { get; init; } = "look";
    /// <summary>Seconds to generate; the range's length, at most one call's 15 s.</summary>
    public double GenerateSeconds { get; init; }
    public string Reason { get; init; } = "";
    public string GenerationPrompt { get; init; } = "";
}
