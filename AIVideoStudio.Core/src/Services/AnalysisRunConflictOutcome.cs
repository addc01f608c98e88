namespace AIVideoStudio.Core.Services;

/// <summary>How a style edit made during an analysis run ended.</summary>
public enum AnalysisRunConflictOutcome
{
    /// <summary>The edit was saved.</summary>
    Updated,
    /// <summary>The style was busy, and its current state came back instead.</summary>
    ReturnedLatest,
    /// <summary>The style was busy and could not be read either.</summary>
    NotCompleted,
}
