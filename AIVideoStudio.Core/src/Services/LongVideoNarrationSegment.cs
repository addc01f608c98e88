namespace AIVideoStudio.Core.Services;

/// <summary>One generated segment as the narration sees it: where it sits in the final video and what it shows.</summary>
public sealed record LongVideoNarrationSegment(int Index, string Look, double Start, double End, double FinalSeconds, string Prompt);
