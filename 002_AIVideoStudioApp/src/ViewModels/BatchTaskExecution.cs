using AIVideoStudio.Core.Models;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// One planned video of a batch as it is run: the job it is made as (its id is the job's),
/// how it is handed to the queue, where it stands and why it failed.
/// </summary>
public sealed class BatchTaskExecution(JobRecord record, Func<CancellationToken, Task> submit)
{
    public string Id => Record.Id;
    public JobRecord Record { get; } = record;
    /// <summary>Prepares the job's reference video and queues the job.</summary>
    public Func<CancellationToken, Task> Submit { get; } = submit;
    public TaskState State { get; set; } = TaskState.Pending;
    public string? Error { get; set; }
    /// <summary>Set once the task has ended, however it ended.</summary>
    public Task? Completion { get; set; }
}
