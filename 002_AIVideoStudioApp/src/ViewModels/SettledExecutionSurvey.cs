using AIVideoStudio.Core.Models;

namespace AIVideoStudio.App.ViewModels;

/// <summary>What the ended executions of a batch show.</summary>
public static class SettledExecutionSurvey
{
    /// <summary>True when one of the executions succeeded; otherwise what <paramref name="otherwise"/> finds.</summary>
    public static async Task<bool> AnySucceededInAsync(IEnumerable<BatchTaskExecution> executions, Func<Task<bool>> otherwise) =>
        executions.Any(execution => execution.State == TaskState.Succeeded) || await otherwise();
}
