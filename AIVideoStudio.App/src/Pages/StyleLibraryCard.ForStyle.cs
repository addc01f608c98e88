/*
 * Builds a new card whose Style property holds the given style.
 */
namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryCard
{
    public static StyleLibraryCard ForStyle(AIVideoStudio.Core.Services.StyleLibraryStyle style) => new() { Style = style };
}
