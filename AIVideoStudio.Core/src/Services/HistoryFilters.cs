namespace AIVideoStudio.Core.Services;

/// <summary>The history list's search box and its kind, state and date filters.</summary>
public static class HistoryFilters
{
    /// <summary>A row as the filters see it: its kind and status as shown, when it was made, its title and task id.</summary>
    public readonly record struct Row(string Kind, string State, DateTimeOffset Created, string Title = "", string Id = "");

    /// <summary>
    /// Whether <paramref name="row"/> is listed. Kind: 0 all, 1 images, 2 videos. State: 0 all,
    /// 1 in progress, 2 completed, 3 failed (cancelled ones too). Date: 0 all, 1 the last 30 days, 2 the last 7 days. The
    /// search text must appear in the title, the task id, the kind or the status.
    /// </summary>
    public static bool Matches(Row row, string search, int kind, int state, int date)
    {
        var video = row.Kind is "视频" or "实况";
        var finished = row.State is "已完成" or "失败" or "已取消";
        return (search.Length == 0 || row.Title.Contains(search, StringComparison.OrdinalIgnoreCase)
                                   || row.Id.Contains(search, StringComparison.OrdinalIgnoreCase)
                                   || row.Kind.Contains(search, StringComparison.OrdinalIgnoreCase)
                                   || row.State.Contains(search, StringComparison.OrdinalIgnoreCase))
            && kind switch { 1 => !video, 2 => video, _ => true }
            && state switch { 1 => !finished, 2 => row.State == "已完成", 3 => row.State is "失败" or "已取消", _ => true }
            && date switch
            {
                1 => row.Created >= DateTimeOffset.Now.AddDays(-30),
                2 => row.Created >= DateTimeOffset.Now.AddDays(-7),
                _ => true
            };
    }
}
