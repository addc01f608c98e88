namespace AIVideoStudio.Core.Services;

/// <summary>
/// The photos that stand for a style: the hero set by hand, the half-body hero, then the
/// representative photos the service or the current lightweight analysis names, in that order.
/// </summary>
public static class StyleHeroPhoto
{
    /// <summary>The ids of the representative photos, in order; they may name photos since removed.</summary>
    public static IReadOnlyList<string> Ids(StyleLibraryStyle style) =>
        new[] { style.HeroPhotoId, style.HalfBodyHeroPhotoId }
            .Concat(style.RepresentativePhotoIds ?? [])
            .Concat(StyleLightweightPresentation.Current(style) is { Analysis.RepresentativePhotos: { } representatives } payload
                ? representatives.Select(item => payload.References.FirstOrDefault(reference => reference.Number == item.Photo)?.PhotoId)
                : [])
            .Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id!).Distinct(StringComparer.Ordinal).ToArray();

    /// <summary>The hero chosen by hand; null when none is set or it was removed.</summary>
    public static StyleLibraryPhoto? Manual(StyleLibraryStyle style) => Photo(style, style.HeroPhotoId);

    public static StyleLibraryPhoto? ManualHalfBody(StyleLibraryStyle style) => Photo(style, style.HalfBodyHeroPhotoId);

    /// <summary>The style's photos, representative ones first.</summary>
    public static IReadOnlyList<StyleLibraryPhoto> Ordered(StyleLibraryStyle style) =>
        Ids(style).Select(id => Photo(style, id)).OfType<StyleLibraryPhoto>()
            .Concat(style.Photos).DistinctBy(photo => photo.PhotoId).ToArray();

    /// <summary>The one photo that stands for the style; null for a style without photos.</summary>
    public static StyleLibraryPhoto? Primary(StyleLibraryStyle style) => Ordered(style).FirstOrDefault();

    private static StyleLibraryPhoto? Photo(StyleLibraryStyle style, string? photoId) =>
        string.IsNullOrWhiteSpace(photoId) ? null : style.Photos.FirstOrDefault(photo => photo.PhotoId == photoId);
}
