using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Reads a video workflow as the cloud returns it: its state (draft, analyzing, analysis_failed,
/// recommended, generating, …), its recommendations, the selected one and the video's state.
/// </summary>
public static class VideoWorkflowPresentation
{
    public static IReadOnlyList<VideoWorkflowChoice> GetChoices(JsonElement workflow) =>
        Field(workflow, "recommendations") is { ValueKind: JsonValueKind.Array } list
            ? list.EnumerateArray().Where(item => Text(item, "id").Length > 0)
                .Select(item => new VideoWorkflowChoice(Text(item, "id"), Text(item, "title"), Text(item, "summary"),
                    Text(item, "scene"), Text(item, "action"), Text(item, "script"))).ToList()
            : [];

    public static bool IsAnalysisFailure(JsonElement workflow) => Text(workflow, "state") == "analysis_failed";

    /// <summary>A failed analysis may run again only once its pre-authorized charge is settled (released or voided).</summary>
    public static bool CanRetryAnalysis(JsonElement workflow) =>
        IsAnalysisFailure(workflow) && Text(Field(workflow, "analysis"), "authorization") is "" or "released" or "voided";

    /// <summary>A plan can be picked once recommended, until the video has started.</summary>
    public static bool CanSelect(JsonElement workflow) =>
        Text(workflow, "state") is "recommended" or "selected" && Text(Field(workflow, "video"), "state") is "" or "not_started";

    public static bool CanGenerate(JsonElement workflow) =>
        CanSelect(workflow) && GetChoices(workflow).Any(choice => choice.Id == Text(workflow, "selectedRecommendationId"));

    public static string AnalysisFailureText(JsonElement workflow) =>
        "分析失败：" + (Text(Field(workflow, "analysis"), "reason") is { Length: > 0 } reason ? reason : "请重新分析。");

    /// <summary>What the analysis changed in the user's input, such as a script it shortened; "" when nothing.</summary>
    public static string AnalysisCorrectionText(JsonElement workflow) => Text(Field(workflow, "analysis"), "correction");

    /// <summary>The message for the first material the mode lacks, or null when all are there.</summary>
    public static string? MissingMaterial(string mode, IEnumerable<string> roles)
    {
        var present = roles.ToHashSet(StringComparer.Ordinal);
        if (mode == "extend")
            return !present.Contains("prefix_video") ? "请先选择要续写的成片。"
                : !present.Contains("continuation_video") && !present.Contains("end_frame") ? "续写缺少成片的结尾画面，请重新准备。" : null;
        if (!present.Contains("reference_video")) return "请先选择参考视频。";
        if (!present.Overlaps(["outfit", "product", "identity"])) return "请至少添加一张服装、商品或人物图。";
        return mode == "background" && !present.Contains("background") ? "请先选择背景图。" : null;
    }

    private static JsonElement Field(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) ? field : default;

    private static string Text(JsonElement value, string name) =>
        Field(value, name) is { ValueKind: JsonValueKind.String } text ? text.GetString()! : "";
}
