using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The text of a V4 analysis as shown, with its photo ids turned into the photos' numbers (图1…).</summary>
public static class StyleAnalysisV4Presentation
{
    public sealed record Section(string Title, IReadOnlyList<string> Lines);

    /// <summary>A trait of the analysis; the traits of older analyses name no photos and stay as they are.</summary>
    public static string Trait(JsonElement analysis, string trait, IReadOnlyList<StyleLibraryPhoto> photos) =>
        StyleAnalysisV4Projection.Applies(analysis) ? Numbered(trait, photos) : trait;

    /// <summary>The V4 sections that hold anything; none for older analyses.</summary>
    public static IReadOnlyList<Section> Sections(JsonElement analysis, IReadOnlyList<StyleLibraryPhoto> photos)
    {
        if (!StyleAnalysisV4Projection.Applies(analysis)) return [];
        var overview = StyleAnalysisOverview.Read(analysis, photos);
        string Photos(IReadOnlyList<string> ids) => ids.Count == 0 ? "" : "（" + Numbered(string.Join("、", ids), photos) + "）";
        return new[]
        {
            new Section("廓形比例", overview.Silhouettes.Select(item =>
                $"{item.FullText} · 体积 {(item.VolumeLevel?.ToString() ?? "未知")}/5 · 强度 {item.Confidence}{Photos(item.PhotoIds)}").ToArray()),
            new Section("比例", overview.Proportions.Select(note => Numbered(note.FullText, photos)).ToArray()),
            new Section("配色搭配", overview.Coordination.Select(note => Numbered(note.FullText, photos)).ToArray()),
            new Section("摄影语言", overview.Photography.Select(note => Numbered(note.FullText, photos)).ToArray()),
            new Section("逐图拍摄配方", overview.Recipes.Select(recipe =>
                $"{Numbered(recipe.PhotoId, photos)}：场景 {recipe.Scene} · 机位 {recipe.Camera} · 光线 {recipe.Light} · 色调 {recipe.Color} · 姿态 {recipe.Pose} · 景别 {recipe.Shot}").ToArray()),
        }.Where(section => section.Lines.Count > 0).ToArray();
    }

    internal static string Numbered(string text, IReadOnlyList<StyleLibraryPhoto> photos)
    {
        for (var i = 0; i < photos.Count; i++)
            if (photos[i].PhotoId.Length > 0) text = text.Replace(photos[i].PhotoId, $"图{i + 1}", StringComparison.Ordinal);
        return text;
    }
}
