namespace AIVideoStudio.Core.Services;

/// <summary>The accessory items a style photo offers for saving.</summary>
public static class StyleAccessoryCandidates
{
    /// <summary>
    /// The items found in the photo and the style's linked items taken from it, once each; an item
    /// the style already holds (same id or same picture) counts as saved.
    /// </summary>
    public static IReadOnlyList<StyleLibraryItem> ForPhoto(StyleLibraryStyle style, StyleLibraryPhoto photo)
    {
        bool Held(StyleLibraryItem item) => style.LinkedItems.Any(linked => linked.ItemId == item.ItemId ||
            item.Sha256.Length > 0 && linked.Sha256.Equals(item.Sha256, StringComparison.OrdinalIgnoreCase));
        return photo.Items.Concat(style.LinkedItems.Where(item => item.PhotoId == photo.PhotoId))
            .Where(item => !string.IsNullOrWhiteSpace(item.ItemId)).DistinctBy(item => item.ItemId)
            .Select(item => item.Saved || !Held(item) ? item : item with { Saved = true }).ToArray();
    }
}
