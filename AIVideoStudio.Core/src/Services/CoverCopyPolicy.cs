namespace AIVideoStudio.Core.Services;

/// <summary>The English type of a cover poster: the author's title, subtitle and caption, or what the style itself says when the author gave none.</summary>
public static class CoverCopyPolicy
{
    public sealed record CoverCopy(string Title, string Subtitle, string Caption);

    /// <summary>
    /// Chinese text is never set on the poster, and each line is held to its length (title 28,
    /// subtitle 48, caption 90 characters), cut at a word.
    /// </summary>
    public static CoverCopy FromAuthor(IReadOnlyList<string> styleKeywords, string? title, string? subtitle, string? caption,
        string directionName, IReadOnlyList<string> colorRelationships)
    {
        var keywords = styleKeywords.Where(English).Select(keyword => keyword.Trim()).ToArray();
        return new CoverCopy(
            Fit(First(title, directionName, keywords.FirstOrDefault()) ?? "NEW LOOK", 28).ToUpperInvariant(),
            Fit(First(subtitle, string.Join(" · ", keywords.Take(3))) ?? "", 48),
            Fit(First(caption, colorRelationships.FirstOrDefault(English)) ?? "", 90));
    }

    private static bool English(string? text) => !string.IsNullOrWhiteSpace(text) && !StyleCompanionBinding.HasCjk(text);

    private static string? First(params string?[] candidates) => candidates.FirstOrDefault(English)?.Trim();

    private static string Fit(string text, int limit)
    {
        if (text.Length <= limit) return text;
        var cut = text.LastIndexOf(' ', limit);
        return text[..(cut > limit / 2 ? cut : limit)].TrimEnd(' ', ',', ';', '·');
    }
}
