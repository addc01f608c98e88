using AIVideoStudio.Core.Models;

namespace AIVideoStudio.App.ViewModels;

/// <summary>One picked unit of a video batch as it is run: its task id, where it stands and why it failed.</summary>
public sealed class BatchTaskExecution(SingleVideoBatchItem item)
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public SingleVideoBatchItem Item { get; } = item;
    public TaskState State { get; set; } = TaskState.Pending;
    public string? Error { get; set; }
    /// <summary>Set once the task has ended, however it ended.</summary>
    public Task? Completion { get; set; }
}
