namespace AIVideoStudio.Core.Services;

/// <summary>The history list's search box and its kind, state and date filters.</summary>
public static class HistoryFilters
{
    /// <summary>A row as the filters see it: its kind and status as shown, and when it was made.</summary>
    public readonly record struct Row(string Kind, string State, DateTimeOffset Created);

    /// <summary>
    /// Whether <paramref name="row"/> is listed. Kind: 0 all, 1 images, 2 videos. State: 0 all,
    /// 1 in progress, 2 completed, 3 failed. Date: 0 all, 1 the last 30 days, 2 the last 7 days. The
    /// search text must appear in the kind or the status.
    /// </summary>
    public static bool Matches(Row row, string search, int kind, int state, int date)
    {
        var video = row.Kind is "视频" or "实况";
        var finished = row.State is "已完成" or "失败" or "已取消";
        return (search.Length == 0 || row.Kind.Contains(search, StringComparison.OrdinalIgnoreCase)
                                   || row.State.Contains(search, StringComparison.OrdinalIgnoreCase))
            && kind switch { 1 => !video, 2 => video, _ => true }
            && state switch { 1 => !finished, 2 => row.State == "已完成", 3 => row.State == "失败", _ => true }
            && date switch
            {
                1 => row.Created >= DateTimeOffset.Now.AddDays(-30),
                2 => row.Created >= DateTimeOffset.Now.AddDays(-7),
                _ => true
            };
    }
}
