/*
 * Measure and arrange derive the column count from the width in the same way, through Columns and
 * CellWidth, so both passes agree whenever they receive the same width. Measure sums the row
 * heights to report the panel's desired height. Arrange then places each row at a running top
 * offset. Every card in a row is stretched to the tallest DesiredSize in that row.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// Lays overview cards out in equal columns: as many as fit at <see cref="MinimumCellWidth"/>, at
/// most <see cref="MaximumColumns"/>, at least one; each row is as tall as its tallest card.
/// </summary>
public sealed class OverviewWrapPanel : Panel
{
    /// <summary>
    /// Spacing used both between columns and between rows.
    /// </summary>
    private const double Gap = 12;

    public double MinimumCellWidth { get; set; } = 280;
    public int MaximumColumns { get; set; } = 2;

    /// <summary>The column count for an available width; an unbounded width takes the most columns.</summary>
    internal static int Columns(double width, double minimumCellWidth, int maximumColumns) =>
        double.IsInfinity(width)
            ? Math.Max(1, maximumColumns)
            : Math.Clamp((int)((width + Gap) / (minimumCellWidth + Gap)), 1, Math.Max(1, maximumColumns));

    protected override Size MeasureOverride(Size availableSize)
    {
        // Each column needs its minimum width plus one gap, and the trailing gap is added back to
        // the width. At width 600 with a 280 minimum this gives (600+12)/(280+12) = 2.09, so 2
        // columns; at width 500 it gives 1.75, so 1 column.
        var columns = Columns(availableSize.Width, MinimumCellWidth, MaximumColumns);
        // The gaps are split off before dividing: (600 − 12) / 2 = 294 per cell. An unbounded
        // width gives unbounded cells, so each child measures at its natural width.
        var cellWidth = CellWidth(availableSize.Width, columns);
        double height = 0, rowHeight = 0, widest = 0;
        for (var index = 0; index < Children.Count; index++)
        {
            var child = Children[index];
            // Unbounded height lets each card report its full natural height, which then sets the
            // height of its row.
            child.Measure(new Size(cellWidth, double.PositiveInfinity));
            rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
            widest = Math.Max(widest, child.DesiredSize.Width);
            // A row closes on its last column or on the last child. With 3 children and 2 columns,
            // rows close at index 1 and index 2.
            if (index % columns == columns - 1 || index == Children.Count - 1)
            {
                // The gap is added only between rows, never above the first row.
                height += rowHeight + (height > 0 ? Gap : 0);
                rowHeight = 0;
            }
        }
        // When the width is unbounded, the desired width is built from the widest child times the
        // column count, plus the gaps between columns.
        var width = double.IsInfinity(availableSize.Width) ? widest * columns + Gap * (columns - 1) : availableSize.Width;
        return new Size(width, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var columns = Columns(finalSize.Width, MinimumCellWidth, MaximumColumns);
        var cellWidth = CellWidth(finalSize.Width, columns);
        double top = 0;
        for (var start = 0; start < Children.Count; start += columns)
        {
            // The last row can hold fewer cards than there are columns.
            var row = Enumerable.Range(start, Math.Min(columns, Children.Count - start)).Select(index => Children[index]).ToArray();
            var rowHeight = row.Max(child => child.DesiredSize.Height);
            for (var column = 0; column < row.Length; column++)
                row[column].Arrange(new Rect(column * (cellWidth + Gap), top, cellWidth, rowHeight));
            top += rowHeight + Gap;
        }
        return finalSize;
    }

    /// <summary>
    /// Max(0, …) keeps the cell width from going negative when the width is narrower than the gaps.
    /// </summary>
    private static double CellWidth(double width, int columns) =>
        double.IsInfinity(width) ? double.PositiveInfinity : Math.Max(0, (width - Gap * (columns - 1)) / columns);
}
