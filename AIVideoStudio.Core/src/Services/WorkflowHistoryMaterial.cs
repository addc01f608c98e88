namespace AIVideoStudio.Core.Services;

/// <summary>An input file of a cloud video workflow, as listed for the history's detail pane.</summary>
public sealed record WorkflowHistoryMaterial(string Id, string Caption, bool IsVideo, string FileName, string Url);
