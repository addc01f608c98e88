using AIVideoStudio.Core.Models;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// Follows a batch's jobs in the job list: whether a job is listed, when it has got past its cloud
/// check (submitted for generation) and past its rendering, and how many of them have completed.
/// </summary>
public sealed class TaskViewLookup
{
    /// <summary>Whether the job got past the stage, and how many of the followed jobs had completed by then.</summary>
    public sealed record Completion(bool Exists, int Completed);

    private readonly HashSet<string> _followed = [];

    public bool Contains(string id) => Job(id) is not null;

    /// <summary>Waits until the job has passed its checks and was submitted; <paramref name="grace"/> is how long an unlisted job is waited for.</summary>
    public Task<Completion> WhenLookupCompleteAsync(string id, TimeSpan grace) => WhenPastAsync(id, JobStatus.Running, grace);

    /// <summary>Waits until the job's video has been made (it is being checked or has ended).</summary>
    public Task<Completion> WhenRenderingCompleteAsync(string id, TimeSpan grace) => WhenPastAsync(id, JobStatus.Checking, grace);

    /// <summary>Whether a job made with the model <paramref name="name"/> has completed, waiting up to <paramref name="wait"/> for one.</summary>
    public async Task<bool> WhenEverSucceededAsync(string name, TimeSpan wait)
    {
        var until = DateTime.UtcNow + wait;
        while (true)
        {
            if (Services.Runner.Jobs.Any(job => job.Status == JobStatus.Completed
                    && string.Equals(job.ModelDisplayName, name, StringComparison.OrdinalIgnoreCase))) return true;
            if (DateTime.UtcNow >= until) return false;
            await Task.Delay(250);
        }
    }

    private async Task<Completion> WhenPastAsync(string id, JobStatus stage, TimeSpan grace)
    {
        lock (_followed) _followed.Add(id);
        var appearBy = DateTime.UtcNow + grace;
        while (true)
        {
            var job = Job(id);
            if (job is null && DateTime.UtcNow >= appearBy) return new(false, CompletedCount());
            if (job is { Status: JobStatus.Failed or JobStatus.Cancelled or JobStatus.Cancelling or JobStatus.Stopping })
                return new(false, CompletedCount());
            if (job is not null && job.Status >= stage) return new(true, CompletedCount());
            await Task.Delay(250);
        }
    }

    private int CompletedCount()
    {
        lock (_followed) return _followed.Count(id => Job(id) is { Status: JobStatus.Completed });
    }

    private static JobRecord? Job(string id) => Services.Runner.Jobs.FirstOrDefault(job => job.Id == id);
}
