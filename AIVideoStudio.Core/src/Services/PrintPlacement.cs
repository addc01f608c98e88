namespace AIVideoStudio.Core.Services;

/// <summary>Moving and resizing a print's rectangle inside the printable area, in image pixels.</summary>
public static class PrintPlacement
{
    public readonly record struct Rect(double Left, double Top, double Width, double Height);

    /// <summary>A printable area by its edges.</summary>
    public readonly record struct Bounds(double Left, double Top, double Right, double Bottom);

    /// <summary>The rectangle shifted by (dx, dy) but kept inside the bounds (pinned to the left/top edge when it is larger).</summary>
    public static Rect Move(Rect rect, double dx, double dy, Bounds bounds) => rect with
    {
        Left = Math.Max(bounds.Left, Math.Min(rect.Left + dx, bounds.Right - rect.Width)),
        Top = Math.Max(bounds.Top, Math.Min(rect.Top + dy, bounds.Bottom - rect.Height)),
    };

    /// <summary>The rectangle at <paramref name="width"/> with its aspect ratio and top-left corner kept, no larger than fits in the bounds.</summary>
    public static Rect Resize(Rect rect, double width, Bounds bounds)
    {
        var ratio = rect.Width > 0 ? rect.Height / rect.Width : 1;
        var fit = Math.Min(bounds.Right - rect.Left, ratio > 0 ? (bounds.Bottom - rect.Top) / ratio : double.MaxValue);
        var next = Math.Max(1, Math.Min(width, fit));
        return rect with { Width = next, Height = next * ratio };
    }
}
