using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

public static class HistoryResultFiles
{
    /// <summary>The result files a local job recorded: its images, its videos, then its look card.</summary>
    public static IEnumerable<string> LocalOutputs(JobRecord? job) => job is null
        ? []
        : job.ImageOutputPaths.Concat(job.OotdVideoPaths).Append(job.OutputVideoPath).Append(job.LookCardPath)
            .Where(path => !string.IsNullOrWhiteSpace(path)).Select(path => path!);

    /// <summary>Whether the cloud file is one the local job already holds: its saved copy or a result of the same name.</summary>
    public static bool MatchesLocal(JobRecord? job, CloudJobAsset asset) =>
        LocalOutputs(job).Any(path =>
            string.Equals(path, asset.LocalPath, StringComparison.OrdinalIgnoreCase)
            || !string.IsNullOrWhiteSpace(asset.FileName)
            && string.Equals(Path.GetFileName(path), Path.GetFileName(asset.FileName), StringComparison.OrdinalIgnoreCase));
}
