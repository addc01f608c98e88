namespace AIVideoStudio.Core.Services;

/// <summary>A measured line on a blank's photo, in image pixels; the default value means "not measured".</summary>
public readonly record struct LPrintReference(double X1, double Y1, double X2, double Y2)
{
    public double Length => Math.Sqrt((X2 - X1) * (X2 - X1) + (Y2 - Y1) * (Y2 - Y1));
}
