namespace AIVideoStudio.Core.Services;

/// <summary>What a group-style job's status leaves the user to do.</summary>
public static class GroupStyleBatchResolution
{
    public static bool TerminalSnapshot(string? status) => GroupStyleBatchPolling.Terminal(status);

    public static string ActionLabel(string? status) => (status ?? "").ToLowerInvariant() switch
    {
        "completed" => "已全部完成",
        "partial" => "继续补齐",
        "failed" => "重新预览",
        "cancelled" or "discarded" => "已取消",
        _ => "刷新进度",
    };
}
