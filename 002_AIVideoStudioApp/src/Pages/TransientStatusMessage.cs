namespace AIVideoStudio.App.Pages;

/// <summary>The status-bar lines a running batch leaves when it stops.</summary>
public static class TransientStatusMessage
{
    public static string ForBatchFailure(int completed, bool cancelled, string? detail, int total) =>
        cancelled
            ? $"视频批量已中止，完成 {completed}/{total}。{detail}"
            : $"视频批量第 {completed + 1} 套没有完成（已完成 {completed}/{total}）：{(string.IsNullOrWhiteSpace(detail) ? "原因未知" : detail)}";
}
