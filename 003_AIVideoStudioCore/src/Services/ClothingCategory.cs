namespace AIVideoStudio.Core.Services;

/// <summary>The garment category a style is labelled by.</summary>
public static class ClothingCategory
{
    /// <summary>The label of a style's category code (its <see cref="StyleLibraryStyle.Style"/>); "单品" when it has none.</summary>
    public static string FromStyle(string? style) => string.IsNullOrWhiteSpace(style) ? "单品" : StyleLibraryItem.CategoryLabel(style);
}
