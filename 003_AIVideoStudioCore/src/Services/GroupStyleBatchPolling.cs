namespace AIVideoStudio.Core.Services;

public static class GroupStyleBatchPolling
{
    /// <summary>A group-style job or batch status that no longer changes.</summary>
    public static bool Terminal(string? status) =>
        (status ?? "").ToLowerInvariant() is "completed" or "partial" or "failed" or "cancelled" or "discarded";
}
