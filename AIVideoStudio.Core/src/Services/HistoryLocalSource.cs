using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>Another data folder whose job history is shown beside this machine's (AIVIDEO_HISTORY_SOURCE_ROOT).</summary>
public static class HistoryLocalSource
{
    private static readonly TimeSpan SameJobWindow = TimeSpan.FromMinutes(10);

    public static List<JobRecord> Read(string root) => JobStore.Read(root);

    /// <summary>
    /// Whether the cloud job with a local job's id is that same job: the same title, made within
    /// minutes of it. A job id alone could also be another account's.
    /// </summary>
    public static bool MatchesVerifiedCloud(JobRecord local, CloudManagedJob cloud) =>
        string.Equals(local.Title, cloud.Title, StringComparison.Ordinal)
        && (local.CreatedAt - DateTimeOffset.FromUnixTimeSeconds(cloud.CreatedAt)).Duration() <= SameJobWindow;
}
