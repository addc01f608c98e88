namespace AIVideoStudio.Core.Services;

/// <summary>One page of a list: its items, its index after clamping, the page count and the item count.</summary>
public sealed record HistoryWindow<T>(IReadOnlyList<T> Items, int Index, int Pages, int Total);

public static class HistoryPagination
{
    /// <summary>Page <paramref name="index"/> of <paramref name="items"/>, moved into range when the list has fewer pages.</summary>
    public static HistoryWindow<T> Slice<T>(IReadOnlyList<T> items, int index, int pageSize)
    {
        var pages = Math.Max(1, (items.Count + pageSize - 1) / pageSize);
        var page = Math.Clamp(index, 0, pages - 1);
        return new(items.Skip(page * pageSize).Take(pageSize).ToList(), page, pages, items.Count);
    }
}
