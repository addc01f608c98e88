namespace AIVideoStudio.Core.Services;

/// <summary>
/// Every editable setting of a style, sent whole: the service replaces the stored settings with
/// these. <see cref="HalfBodyHeroPhotoId"/> null keeps the half-body hero, "" clears it.
/// </summary>
public sealed record StyleLibraryUpdate(string StyleId, string Name, string? Description, string? Style,
    string? StyleSubcategory, int? OutfitCount, double? UncertainTolerance, string? Mode, bool PreferNanoBanana,
    bool NanoPreferred, bool NanoApproved, IReadOnlyList<string> GlobalReferences, string? DescriptionMode,
    string? StyleSpecificity = null, string? GarmentExpression = null, bool ShowSummary = false,
    bool ShowPoolOnCard = false, bool CardPreview = false, string? CardPreviewPhotoId = null,
    IReadOnlyList<string>? Excluded = null, IReadOnlyList<string>? TextExcluded = null,
    IReadOnlyList<string>? PhotoOrder = null, IReadOnlyList<StylePhotoUpdate>? Photos = null,
    IReadOnlyList<StylePhotoUpdate>? InheritedPhotos = null, IReadOnlyList<string>? InscriptionExcludedItemIds = null,
    string? CardBackgroundSource = null, string? SelectedBackgroundId = null,
    IReadOnlyList<string>? BackgroundOrder = null, string? HalfBodyHeroPhotoId = null)
{
    public string Id => StyleId;
    // The edit dialog writes these three into the update it is given.
    public string Name { get; set; } = Name;
    public string? Description { get; set; } = Description;
    public string? Style { get; set; } = Style;
}
