namespace AIVideoStudio.Core.Services;

/// <summary>Whether a style's photos are cropped product shots without a face, so shoots in it leave the head out.</summary>
public static class StyleHeadlessPolicy
{
    private static readonly string[] Cues = ["无头", "不露脸", "不露头", "头部以下", "颈部以下", "脖子以下", "裁掉头", "遮脸",
        "headless", "faceless", "no face", "neck down", "cropped at the neck", "cropped above the chin", "head cropped"];

    /// <summary>
    /// The reference photo's own summary decides when it names a cue; otherwise most of the
    /// style's photos, or the style's own words, must name one.
    /// </summary>
    public static bool LooksHeadlessForReference(IReadOnlyList<string?> styleTexts, IReadOnlyList<string?>? photoSummaries,
        string? referenceSummary)
    {
        if (Names(referenceSummary)) return true;
        var photos = (photoSummaries ?? []).Where(text => !string.IsNullOrWhiteSpace(text)).ToArray();
        if (photos.Length > 0 && photos.Count(Names) * 2 > photos.Length) return true;
        return styleTexts.Any(Names);
    }

    private static bool Names(string? text) =>
        !string.IsNullOrWhiteSpace(text) && Cues.Any(cue => text.Contains(cue, StringComparison.OrdinalIgnoreCase));
}
