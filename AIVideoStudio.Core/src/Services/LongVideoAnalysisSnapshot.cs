namespace AIVideoStudio.Core.Services;

/// <summary>A saved long-video analysis: its folder, its inputs and its plan.</summary>
public sealed record LongVideoAnalysisSnapshot(string Directory, LongVideoAnalysisProject Project, LongVideoIntentPlan Plan, DateTime CreatedAt);
