namespace AIVideoStudio.Core.Models;

/// <summary>The cloud video workflow (视频工作流) a job was made from.</summary>
public sealed record OriginalVideoWorkflow(string WorkflowId);
