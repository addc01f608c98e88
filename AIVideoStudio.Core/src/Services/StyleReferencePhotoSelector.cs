namespace AIVideoStudio.Core.Services;

/// <summary>Which of a style's photos go with a generation as its style references.</summary>
public static class StyleReferencePhotoSelector
{
    /// <summary>
    /// The ids of at most <paramref name="maximum"/> photos that are not discarded: the
    /// <paramref name="preferred"/> ones (the style's hero and representative photos) first, in that
    /// order, then the others in the style's order.
    /// </summary>
    public static IEnumerable<string> Select(IReadOnlyList<StyleLibraryPhoto> photos, IReadOnlyList<string> preferred, int maximum)
    {
        var usable = photos.Where(photo => !photo.Discarded && photo.PhotoId.Length > 0).ToList();
        var first = preferred.Select(id => usable.FirstOrDefault(photo => photo.PhotoId == id)).OfType<StyleLibraryPhoto>();
        return first.Concat(usable).Select(photo => photo.PhotoId).Distinct(StringComparer.Ordinal).Take(maximum);
    }
}
