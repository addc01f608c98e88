namespace AIVideoStudio.Core.Services;

/// <summary>
/// Reads a video provider's rejection text: which refusals a rewritten prompt can get past. Each needs the
/// text to be a content refusal and to name what triggered it.
/// </summary>
public static class ProviderRefusal
{
    public static bool LooksLikeTriangleOrGeometryRefusal(string? text) =>
        IsRefusal(text) && Mentions(text!, "triangle", "geometr", "三角", "几何");

    public static bool LooksLikeOotdOverlayRefusal(string? text) =>
        IsRefusal(text) && Mentions(text!, "overlay", "text in", "subtitle", "叠加", "文字", "字幕");

    public static bool LooksLikeOotdRunwayLineMisselection(string? text) =>
        IsRefusal(text) && Mentions(text!, "runway", "catwalk", "走秀", "T台");

    private static bool IsRefusal(string? text) =>
        text is not null && Mentions(text, "sensitive", "content policy", "moderation", "refus", "rejected", "敏感", "审核", "违规", "拒绝");

    private static bool Mentions(string text, params string[] words) =>
        words.Any(word => text.Contains(word, StringComparison.OrdinalIgnoreCase));
}
