using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>Where the analysis packages prepared for detail production are kept.</summary>
    public static string DetailPackages => Path.Combine(AppPaths.RootDirectory, "detail-production", "packages");

    /// <summary>The account generation and analysis are billed to now; empty while signed out.</summary>
    public static string ShotGenerationScope => DetailProductionAnalysisService.GetAccountScope(Settings);
}
