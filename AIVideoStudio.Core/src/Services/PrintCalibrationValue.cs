namespace AIVideoStudio.Core.Services;

/// <summary>
/// The placement geometry of one face of a blank in image pixels: centre line, neck line and the
/// printable box. When approved it also records the scale (pixels per cm across and down), the L
/// measurements and the image size it was approved against.
/// </summary>
public record struct PrintCalibrationValue(
    double CenterX, double NeckY, double Left, double Top, double Right, double Bottom,
    double PixelsPerCm, bool Approved, double PixelsPerCmY, double ChestCm, double LengthCm, double ImageWidth, double ImageHeight)
{
    internal readonly bool SameGeometry(PrintCalibrationValue other) =>
        CenterX == other.CenterX && NeckY == other.NeckY && Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
}
