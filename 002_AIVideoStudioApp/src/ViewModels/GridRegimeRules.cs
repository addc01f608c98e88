namespace AIVideoStudio.App.ViewModels;

/// <summary>How many card columns fit a width.</summary>
public static class GridRegimeRules
{
    /// <summary>
    /// As many columns as fit <paramref name="width"/> less <paramref name="margins"/> without a card narrower
    /// than <paramref name="minCardWidth"/>, between 1 and <paramref name="maxColumns"/>.
    /// </summary>
    public static double ColumnsFor(double width, double minCardWidth, double columnGap, double maxColumns, double margins)
    {
        var fit = Math.Floor((width - margins + columnGap) / (minCardWidth + columnGap));
        return Math.Clamp(double.IsFinite(fit) ? fit : 1, 1, Math.Max(1, maxColumns));
    }
}
