namespace AIVideoStudio.Core.Services;

/// <summary>The rows an outfit board's detail view lists.</summary>
public static class StyleLibraryBoardView
{
    /// <summary>One item of the board; only the owner's boards can be edited.</summary>
    public sealed record Row(string ItemId, string Name, string Category, bool Editable);

    public static IReadOnlyList<Row> Build(StyleLibraryBoard board, bool mine) =>
        board.Items.Select(item => new Row(item.ItemId, item.Name,
            StyleLibraryItem.CategoryLabel(item.Category ?? ""), mine)).ToArray();
}
