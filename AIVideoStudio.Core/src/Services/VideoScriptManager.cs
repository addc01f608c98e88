using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The scripts a workflow's progress reports, with what the talking pass did to each.</summary>
public static class VideoScriptManager
{
    public sealed record Script(string Id, bool TalkingProcessed, bool TalkingOriginalUnchanged);

    public static IReadOnlyList<Script> Scripts(JsonElement progress) =>
        progress.ValueKind == JsonValueKind.Object && progress.TryGetProperty("scripts", out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.Object).Select(item => new Script(
                item.TryGetProperty("id", out var id) ? id.ToString() : "",
                item.TryGetProperty("talkingProcessed", out var processed) && processed.ValueKind == JsonValueKind.True,
                item.TryGetProperty("talkingOriginalUnchanged", out var unchanged) && unchanged.ValueKind == JsonValueKind.True)).ToList()
            : [];
}
