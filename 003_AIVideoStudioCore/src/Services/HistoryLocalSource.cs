using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>Another data folder whose job history is shown beside this machine's (AIVIDEO_HISTORY_SOURCE_ROOT).</summary>
public static class HistoryLocalSource
{
    public static List<JobRecord> Read(string root) => JobStore.Read(root);
}
