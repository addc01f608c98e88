namespace AIVideoStudio.Core.Services;

/// <summary>One plan the video workflow's analysis recommends.</summary>
public sealed record VideoWorkflowChoice(string Id, string Title, string Summary, string Scene, string Action, string Script);
