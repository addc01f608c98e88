/*
 * Tracks which style library items are selected by ID, with no IO. Selections are limited to
 * eight, must exist in the item list and must pass StylingBatchReview.CanLockItem against the
 * current selection.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Controls;

/// <summary>鎖定／解除 ID 集合；不含 IO 的可單元測試狀態。</summary>
public sealed class RecipeSettingsChoices(IReadOnlyList<StyleLibraryItem> items, IEnumerable<string> selected)
{
    private readonly HashSet<string> _selected = new(selected, StringComparer.Ordinal);
    public IReadOnlySet<string> SelectedIds => _selected;
    public IReadOnlyList<StyleLibraryItem> SelectedItems => [.. items.Where(x => _selected.Contains(x.ItemId))];
    /// <summary>
    /// Selected IDs with no matching item, sorted ordinally; for example, stale "b" and "a" give
    /// ["a", "b"].
    /// </summary>
    public IReadOnlyList<string> MissingIds => [.. _selected.Where(id => items.All(x => x.ItemId != id)).Order(StringComparer.Ordinal)];
    /// <summary>選到上限即忽略；它可能是設定模板中已不存在的舊條目。</summary>
    public bool TrySelect(string id)
    {
        // Checked before the cap, so re-selecting an ID still returns true when eight are chosen.
        if (_selected.Contains(id)) return true;
        var item = items.FirstOrDefault(x => x.ItemId == id);
        if (_selected.Count >= 8 || item is null || !StylingBatchReview.CanLockItem(SelectedItems, item)) return false;
        return _selected.Add(id);
    }
    public void Remove(string id) => _selected.Remove(id);
    /// <summary>
    /// An empty query or category turns that filter off.
    /// </summary>
    public IReadOnlyList<StyleLibraryItem> Matching(string query, string category) =>
        [.. items.Where(x => (category.Length == 0 || x.Category == category) && (query.Length == 0 || x.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || x.SourceStyleName.Contains(query, StringComparison.OrdinalIgnoreCase)))];
}
