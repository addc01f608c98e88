namespace AIVideoStudio.Core.Services;

/// <summary>A style published to the public style square: a snapshot of a user's style.</summary>
public sealed record PublicStyle
{
    public string PublicId { get; init; } = "";
    public string Id => PublicId;
    public string Name { get; init; } = "";
    public string DisplayTitle => string.IsNullOrWhiteSpace(Name) ? "未命名风格" : Name.Trim();
    public string DisplayName => DisplayTitle;
    /// <summary>The tags, else the first line of the summary.</summary>
    public string DisplaySubtitle => EffectiveTags.Any() ? string.Join(" · ", EffectiveTags)
        : Summary?.Split('\n')[0].Trim() ?? "";
    public string? Summary { get; init; }
    public IReadOnlyList<string> Tags { get; init; } = [];
    public IEnumerable<string> EffectiveTags => Tags.Where(tag => !string.IsNullOrWhiteSpace(tag)).Select(tag => tag.Trim()).Distinct();
    /// <summary>The private style it was published from; null once that is gone.</summary>
    public string? SourceStyleId { get; init; }
    public string? StyleId => SourceStyleId;
    public long SourceCreatedAt { get; init; }
    public long PublishedAt { get; init; }
    /// <summary>When the style was taken off the square; 0 while it is on it.</summary>
    public long WithdrawnAt { get; init; }
    public PublicStyleCompanion[]? Companions { get; init; }
    public StyleBackground? Background { get; init; }
    public StyleCover? Cover { get; init; }
    public StyleGrooming? Grooming { get; init; }
    public StyleBodyProfile? BodyProfile { get; init; }
    /// <summary>The snapshot's main reference photo (the style's hero).</summary>
    public StyleLibraryPhoto? Reference { get; init; }
    /// <summary>All reference photos of the snapshot.</summary>
    public IReadOnlyList<StyleLibraryPhoto> Photos { get; init; } = [];
}
