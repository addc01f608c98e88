namespace AIVideoStudio.Core.Services;

/// <summary>A white-background outfit board (搭配板) composed of library items.</summary>
public sealed class StyleLibraryBoard
{
    public string BoardId { get; init; } = "";
    public string Id => BoardId;
    public string Name { get; set; } = "";
    public IReadOnlyList<StyleLibraryBoardItem> Items { get; init; } = [];
    /// <summary>Shown to every account in the public boards.</summary>
    public bool Public { get; set; }
    /// <summary>Images generated from the board so far.</summary>
    public int OutputCount { get; init; }
    public string Sha256 { get; init; } = "";
    public string OwnerId { get; init; } = "";
    public long CreatedAt { get; init; }
}
