using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

public static class HistoryResultFiles
{
    /// <summary>The result files a local job recorded: its images, its videos, then its look card.</summary>
    public static IEnumerable<string> LocalOutputs(JobRecord? job) => job is null
        ? []
        : job.ImageOutputPaths.Concat(job.OotdVideoPaths).Append(job.OutputVideoPath).Append(job.LookCardPath)
            .Where(path => !string.IsNullOrWhiteSpace(path)).Select(path => path!);
}
