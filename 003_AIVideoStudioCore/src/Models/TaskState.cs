namespace AIVideoStudio.Core.Models;

/// <summary>Where a submitted task stands.</summary>
public enum TaskState
{
    Pending,
    Running,
    Succeeded,
    Failed,
    Cancelled,
}
