using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>Reads the jobs saved in the data folder.</summary>
public static class JobHistoryStore
{
    /// <summary>The newest image job whose id is not in <paramref name="before"/>, or null.</summary>
    public static Task<JobRecord?> FindNewImageJobAsync(IReadOnlySet<string> before) => Task.Run(() =>
        JobStore.Read(AppPaths.RootDirectory)
            .Where(job => job.TaskKind is JobTaskKind.Image or JobTaskKind.ClientShoot or JobTaskKind.StyleImage && !before.Contains(job.Id))
            .MaxBy(job => job.CreatedAt));
}
