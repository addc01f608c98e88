using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Which style photos anchor a board: the representative ones, full-body photos first.</summary>
public static class BoardStyleAnchor
{
    /// <summary>The representative photo ids a style record's payload lists (at its top or under style_reference).</summary>
    public static IReadOnlyList<string> RepresentativePhotoIds(JsonElement payload)
    {
        if (payload.ValueKind != JsonValueKind.Object) return [];
        var source = payload.TryGetProperty("representative_photo_ids", out var ids) ? ids
            : payload.TryGetProperty("style_reference", out var reference) && reference.ValueKind == JsonValueKind.Object &&
              reference.TryGetProperty("representative_photo_ids", out var nested) ? nested : default;
        return source.ValueKind == JsonValueKind.Array
            ? source.EnumerateArray().Where(id => id.ValueKind == JsonValueKind.String).Select(id => id.GetString()!)
                .Where(id => id.Length > 0).Distinct(StringComparer.Ordinal).ToArray()
            : [];
    }

    /// <summary>The photos that may stand for a full-body framing, representative ones first in their order, then the rest in photo order.</summary>
    public static IReadOnlyList<string> FullBodyPhotoIds(IReadOnlyList<StyleLibraryPhoto> photos, IReadOnlyList<string>? representativeIds)
    {
        var full = photos.Where(photo => !photo.Discarded && photo.ReferenceScopes.Contains("full")).Select(photo => photo.PhotoId).ToArray();
        return Prioritize(full, id => id, representativeIds ?? []).ToArray();
    }

    /// <summary>The items whose key is preferred first, in the preferred order, then the others in their own order.</summary>
    public static IEnumerable<T> Prioritize<T>(IEnumerable<T> items, Func<T, string?> key, IReadOnlyList<string> preferredIds) =>
        items.Select((item, index) => (Item: item, Index: index, Rank: key(item) is { } id && preferredIds.Contains(id)
                ? preferredIds.ToList().IndexOf(id) : int.MaxValue))
            .OrderBy(entry => entry.Rank).ThenBy(entry => entry.Index).Select(entry => entry.Item);
}
