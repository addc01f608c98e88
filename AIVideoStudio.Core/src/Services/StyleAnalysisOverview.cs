using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The overview of a style's analysis. Its "traits" ("标签｜内容") are the core notes: for V4 the
/// label is 核心, 常用 or 例外 and the notes name their photos by id; older analyses label them by
/// dimension. Only V4 has silhouettes, proportions, coordination, photography and recipes.
/// </summary>
public sealed record StyleAnalysisOverview(string Summary, bool IsV4, IReadOnlyList<StyleOverviewNote> Core,
    IReadOnlyList<StyleOverviewSilhouette> Silhouettes, IReadOnlyList<StyleOverviewNote> Proportions,
    IReadOnlyList<StyleOverviewNote> Coordination, IReadOnlyList<StyleOverviewNote> Photography, IReadOnlyList<StyleOverviewRecipe> Recipes)
{
    private const int ShortLength = 18;

    /// <summary>The notes to lead with: the core ones of V4, all of an older analysis.</summary>
    public IReadOnlyList<StyleOverviewNote> Highlights => IsV4 ? Core.Where(note => note.Label == "核心").ToArray() : Core;

    public static StyleAnalysisOverview Build(StyleLibraryStyle style) => Read(style.Analysis, style.Photos);

    internal static StyleAnalysisOverview Read(JsonElement analysis, IReadOnlyList<StyleLibraryPhoto> photos)
    {
        var v4 = StyleAnalysisV4Projection.Applies(analysis);
        IReadOnlyList<StyleOverviewNote> Notes(string name, string label) =>
            Items(analysis, name).Select(item => Note(item.ToString(), label, photos)).ToArray();
        return new StyleAnalysisOverview(
            analysis.ValueKind == JsonValueKind.Object ? Text(analysis, "summary") : "", v4,
            Notes("traits", v4 ? "核心" : "风格细节"),
            v4 ? Items(analysis, "silhouettes").Select(item => new StyleOverviewSilhouette(Text(item, "role"),
                item.TryGetProperty("volume_level", out var level) && level.TryGetInt32(out var volume) ? volume : null,
                Text(item, "length"), Text(item, "structure"), Text(item, "stacking"), Text(item, "confidence"), Text(item, "evidence"),
                Items(item, "photo_ids").Select(id => id.ToString()).ToArray())).ToArray() : [],
            v4 ? Notes("proportions", "比例") : [], v4 ? Notes("coordination", "配色搭配") : [], v4 ? Notes("photography", "摄影语言") : [],
            v4 ? Items(analysis, "recipes").Select(item => new StyleOverviewRecipe(Text(item, "photo_id"), Text(item, "scene"),
                Text(item, "camera"), Text(item, "light"), Text(item, "color"), Text(item, "pose"), Text(item, "shot"))).ToArray() : []);
    }

    /// <summary>A "标签｜内容" line as a note, its photos being those whose ids it names.</summary>
    private static StyleOverviewNote Note(string line, string label, IReadOnlyList<StyleLibraryPhoto> photos)
    {
        var split = line.IndexOf('｜');
        if (split > 0) (label, line) = (line[..split], line[(split + 1)..]);
        var full = StyleAnalysisV4Presentation.Numbered(line, photos);
        var end = full.IndexOfAny(['，', '。', '；']);
        var shortText = end is > 0 and <= ShortLength ? full[..end] : full.Length <= ShortLength ? full : full[..ShortLength] + "…";
        return new StyleOverviewNote(label, shortText, full,
            photos.Select(photo => photo.PhotoId).Where(id => id.Length > 0 && line.Contains(id, StringComparison.Ordinal)).ToArray());
    }

    private static IEnumerable<JsonElement> Items(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var items) && items.ValueKind == JsonValueKind.Array
            ? items.EnumerateArray() : [];

    private static string Text(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null ? value.ToString() : "";
}
