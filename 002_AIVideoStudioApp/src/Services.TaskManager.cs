using System.Collections.Concurrent;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>
    /// Runs the executions of a batch through the job queue and reports how each ended, as the
    /// queue's updates of its job say.
    /// </summary>
    public static class TaskManager
    {
        private static readonly ConcurrentDictionary<string, BatchTaskExecution> Executions = new();
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<BatchTaskResult>> Results = new();
        private static int _watching;

        /// <summary>Hands the execution to the queue; a submission that fails ends the execution as failed.</summary>
        public static async Task SubmitBatchAsync(BatchTaskExecution execution)
        {
            if (Interlocked.Exchange(ref _watching, 1) == 0) Runner.JobUpdated += OnJobUpdated;
            Executions[execution.Id] = execution;
            execution.State = TaskState.Running;
            try { await execution.Submit(CancellationToken.None); }
            catch (Exception error)
            {
                End(execution, error is OperationCanceledException ? TaskState.Cancelled : TaskState.Failed, error.Message, null);
            }
        }

        public static Task<BatchTaskResult> WhenCompletedAsync(string id) => Result(id).Task;

        /// <summary>Why the job stopped before its cloud check passed: the job's own message, if it has one.</summary>
        public static Task<string?> GetCredentialFailureDetailAsync(string id) =>
            Task.FromResult(Detail(id) ?? "视频任务没有通过人物与素材核对。");

        /// <summary>Why the job stopped before it was rendered.</summary>
        public static Task<string?> GetRenderFailureDetailAsync(string id) =>
            Task.FromResult(Detail(id) ?? "视频任务没有开始生成。");

        /// <summary>Stops following the executions once their batch is over.</summary>
        public static Task ReleaseAsync(IEnumerable<string> ids)
        {
            foreach (var id in ids)
            {
                Executions.TryRemove(id, out _);
                Results.TryRemove(id, out _);
            }
            return Task.CompletedTask;
        }

        private static void OnJobUpdated(JobRecord job)
        {
            if (!Executions.TryGetValue(job.Id, out var execution)) return;
            var state = job.Status switch
            {
                JobStatus.Completed => TaskState.Succeeded,
                JobStatus.Failed => TaskState.Failed,
                JobStatus.Cancelled => TaskState.Cancelled,
                _ => (TaskState?)null,
            };
            if (state is { } ended) End(execution, ended, job.ErrorMessage, job.OutputVideoPath);
        }

        private static void End(BatchTaskExecution execution, TaskState state, string? error, string? output)
        {
            execution.State = state;
            execution.Error = state == TaskState.Succeeded ? null : error;
            var result = Result(execution.Id);
            execution.Completion = result.Task;
            result.TrySetResult(new BatchTaskResult(state == TaskState.Succeeded, output));
        }

        private static TaskCompletionSource<BatchTaskResult> Result(string id) =>
            Results.GetOrAdd(id, _ => new(TaskCreationOptions.RunContinuationsAsynchronously));

        private static string? Detail(string id) =>
            Runner.Jobs.FirstOrDefault(job => job.Id == id) is { } job && (job.ErrorMessage ?? job.StatusDetail) is { Length: > 0 } text
                ? text : null;
    }

    /// <summary>How a batch execution ended, and the video it made.</summary>
    public sealed record BatchTaskResult(bool Success, string? ResultPath);
}
