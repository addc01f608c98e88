using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>A style of the user's style library, as the cloud's style-library service gives it.</summary>
public sealed record StyleLibraryStyle
{
    public string StyleId { get; init; } = "";
    public string Id => StyleId;
    public string Name { get; init; } = "";
    public string StyleName => Name;
    /// <summary>The shown description: the user's own text or, without one, the analysed one.</summary>
    public string Summary { get; init; } = "";
    /// <summary>The user's own description.</summary>
    public string BaseSummary { get; init; } = "";
    public string? Description { get; init; }
    public string? Style { get; init; }
    /// <summary>Mood words of the style, searched with its name.</summary>
    public IReadOnlyList<string>? Vibes { get; init; }
    public string? StyleSubcategory { get; init; }
    public int? OutfitCount { get; init; }
    public double? UncertainTolerance { get; init; }
    public string? Mode { get; init; }
    public bool PreferNanoBanana { get; init; }
    public bool NanoPreferred { get; init; }
    public bool NanoApproved { get; init; }
    public IReadOnlyList<string> GlobalReferences { get; init; } = [];
    public string? DescriptionMode { get; init; }
    public string? StyleSpecificity { get; init; }
    public string? GarmentExpression { get; init; }
    public bool ShowSummary { get; init; }
    public bool ShowPoolOnCard { get; init; }
    public string? CardPreviewPhotoId { get; init; }
    public long CardUploadedAt { get; init; }
    public IReadOnlyList<string> Excluded { get; init; } = [];
    public IReadOnlyList<string> TextExcluded { get; init; } = [];
    public IReadOnlyList<string> PhotoOrder { get; init; } = [];
    public IReadOnlyList<string> InscriptionExcludedItemIds { get; init; } = [];
    public string? CardBackgroundSource { get; init; }
    public string? SelectedBackgroundId { get; init; }
    public string? HeroPhotoId { get; init; }
    public string? HalfBodyHeroPhotoId { get; init; }
    public IReadOnlyList<string>? RepresentativePhotoIds { get; init; }
    public IReadOnlyList<StyleLibraryPhoto> Photos { get; init; } = [];
    /// <summary>Photos the style takes over from the style it was copied from.</summary>
    public IReadOnlyList<StyleLibraryPhoto> InheritedPhotos { get; init; } = [];
    /// <summary>Accessories of other styles reused in this one.</summary>
    public IReadOnlyList<StyleLibraryItem> LinkedItems { get; init; } = [];
    /// <summary>Accessory category → AUTO, REQUIRED or FORBIDDEN.</summary>
    public IReadOnlyDictionary<string, string>? ItemPolicy { get; init; }
    public IReadOnlyList<StyleBackground>? Backgrounds { get; init; }
    /// <summary>The active background.</summary>
    public StyleBackground? Background { get; init; }
    public StyleCover? Cover { get; init; }
    public StyleGrooming? Grooming { get; init; }
    public StyleBodyProfile? BodyProfile { get; init; }
    public JsonElement Analysis { get; init; }
    /// <summary>An older (V3/V4) analysis kept beside the current one.</summary>
    public JsonElement LegacyAnalysis { get; init; }
    /// <summary>The reference photos changed after the last analysis.</summary>
    public bool AnalysisNeedsRefresh { get; init; }
    public int AnalysisTargetDepthVersion { get; init; }
    public int AnalysisPriceCent { get; init; }
    public int? PendingAnalysisPriceCent { get; init; }
    /// <summary>Price of the whole-group lightweight analysis; null while the service offers none.</summary>
    public int? LightweightAnalysisPriceCent { get; init; }
    /// <summary>The style's generation profile, JSON.</summary>
    public string ProfileJson { get; init; } = "{}";
    /// <summary>Counts the changes of the style; a change sent with an older revision is refused.</summary>
    public long Revision { get; init; }
    public string? ProductMatchWarning { get; init; }
    public long CreatedAt { get; init; }
    /// <summary>When the style was moved to the trash; 0 while it is not there.</summary>
    public long DeletedAt { get; init; }
}
