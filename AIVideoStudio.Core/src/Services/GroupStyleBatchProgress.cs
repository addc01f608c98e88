using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>What a group-style batch's counts mean for the user.</summary>
public static class GroupStyleBatchProgress
{
    /// <summary>Items in work, a notice about the batch, and whether (and with what label) it can be continued.</summary>
    public sealed record State(int Active, string Notice, string ButtonText, bool CanContinue);

    private static int Count(JsonElement batch, string name) =>
        batch.ValueKind == JsonValueKind.Object && batch.TryGetProperty(name, out var value) && value.TryGetInt32(out var count) ? count : 0;

    public static State From(JsonElement batch)
    {
        // Older answers call running work "processing".
        var active = Count(batch, "queued") + Count(batch, batch.ValueKind == JsonValueKind.Object && batch.TryGetProperty("running", out _) ? "running" : "processing");
        var items = batch.ValueKind == JsonValueKind.Object && batch.TryGetProperty("items", out var list) && list.ValueKind == JsonValueKind.Array ? list.EnumerateArray().ToArray() : [];
        var unknown = items.Count(item => item.TryGetProperty("state", out var state) && state.ToString() == "UNKNOWN");
        var failed = Count(batch, "failed");
        // Skipped rows were never planned, so they do not count against the plan.
        var remaining = Count(batch, "generate_count") - Count(batch, "succeeded") - failed - active;
        var notice = unknown > 0 ? $"有 {unknown} 项结果待确认，续查后再决定是否重试。"
            : failed > 0 ? $"{failed} 项失败，可单独重试。"
            : "";
        if (active > 0) return new State(active, notice, "处理中…", false);
        if (unknown > 0) return new State(0, notice, "续查结果", true);
        return remaining > 0 ? new State(0, notice, $"继续生成剩余 {remaining} 张", true) : new State(0, notice, "已全部处理", false);
    }

    /// <summary>The batches made with the given style.</summary>
    public static IEnumerable<JsonElement> ForStyle(IEnumerable<JsonElement> batches, string styleId) =>
        batches.Where(batch => batch.ValueKind == JsonValueKind.Object && batch.TryGetProperty("style_id", out var id) && id.ToString() == styleId);
}
