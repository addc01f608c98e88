namespace AIVideoStudio.Core.Services;

/// <summary>How a product's generation requests are shown and when they are queried again.</summary>
public static class GarmentGenerationProgress
{
    private static bool Terminal(string? state) => state is "SUCCEEDED" or "FAILED";

    /// <summary>Whether automatic queries of an unfinished request are paused (the cloud asked for it).</summary>
    public static bool IsPaused(string? state, string? error, bool pollingPaused) => pollingPaused && !Terminal(state);

    /// <summary>Whether the poll timer queries the request: unfinished, not paused and with a known outcome still to come.</summary>
    public static bool ShouldAutoQuery(string? state, string? error, bool pollingPaused) =>
        !Terminal(state) && state != "RESULT_UNKNOWN" && !IsPaused(state, error, pollingPaused);

    /// <summary>Whether the request keeps the product's records refreshing: while it runs, and once it succeeded until its image shows.</summary>
    public static bool ShouldRefresh(string? state, string? error, bool pollingPaused) =>
        state == "SUCCEEDED" || ShouldAutoQuery(state, error, pollingPaused);

    public static string Status(string? state, string? operation, string? error, bool pollingPaused)
    {
        if (IsPaused(state, error, pollingPaused)) return "已暂停自动查询，可手动查询原任务";
        return state switch
        {
            "SUCCEEDED" => "已完成",
            "FAILED" => "失败",
            "RESULT_UNKNOWN" => "结果待确认",
            "RUNNING" => "生成中",
            _ when string.IsNullOrEmpty(operation) => "提交中",
            _ => "排队中",
        };
    }

    /// <summary>The error as one readable line of at most 200 characters.</summary>
    public static string ErrorDetail(string? error)
    {
        var text = string.Join(" ", (error ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        return text.Length <= 200 ? text : text[..199] + "…";
    }

    /// <summary>Whether the user may query the requests now: something to query and nothing else running.</summary>
    public static bool CanQuery(bool busy, bool polling, int activeSubmissions, int requests) =>
        !busy && !polling && activeSubmissions == 0 && requests > 0;
}
