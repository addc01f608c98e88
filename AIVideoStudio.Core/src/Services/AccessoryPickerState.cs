namespace AIVideoStudio.Core.Services;

/// <summary>The saved accessories shown in pages of a picker: the filter, the page and the ids chosen across pages.</summary>
public sealed class AccessoryPickerState(IReadOnlyList<StyleLibraryItem> items)
{
    private readonly IReadOnlyList<StyleLibraryItem> _items = items;
    public const int PageSize = 12;

    private IReadOnlyList<StyleLibraryItem> _filtered = items;
    private int _page;

    public HashSet<string> SelectedIds { get; } = new(StringComparer.Ordinal);
    public int FilteredCount => _filtered.Count;
    public int PageCount => Math.Max(1, (_filtered.Count + PageSize - 1) / PageSize);
    /// <summary>The page shown, from 1.</summary>
    public int PageNumber => _page + 1;
    public IReadOnlyList<StyleLibraryItem> PageItems => _filtered.Skip(_page * PageSize).Take(PageSize).ToArray();

    /// <summary>Items whose name holds the text (any case) and, when given, of the category; the first page is shown again.</summary>
    public void SetFilter(string? query, string? category)
    {
        var text = (query ?? "").Trim();
        _filtered = _items.Where(item => (string.IsNullOrEmpty(category) || item.Category == category) &&
            (text.Length == 0 || item.Name.Contains(text, StringComparison.OrdinalIgnoreCase) ||
             item.NameEnglish?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)).ToArray();
        _page = 0;
    }

    /// <summary>Moves by <paramref name="delta"/> pages, staying within the pages there are.</summary>
    public void MovePage(int delta) => _page = Math.Clamp(_page + delta, 0, PageCount - 1);

    public static string CategoryLabel(string? category) => StyleLibraryItem.CategoryLabel(category ?? "");
}
