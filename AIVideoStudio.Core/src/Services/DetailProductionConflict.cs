namespace AIVideoStudio.Core.Services;

/// <summary>Two sources that disagree about a field.</summary>
public sealed record DetailProductionConflict(string Field, string Message);
