using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>The body proportions the service measured on a style's hero photo.</summary>
public sealed record StyleBodyProfile(double HeadHeightRatio, double HeadsTall)
{
    public ShootBodyMetrics ToMetrics() => new(HeadHeightRatio, HeadsTall);
}
