namespace AIVideoStudio.Core.Services;

/// <summary>How a director session plans looks.</summary>
public enum DirectorPlanMode
{
    /// <summary>Every role of every look is planned in one pass.</summary>
    DirectorFull,
}
