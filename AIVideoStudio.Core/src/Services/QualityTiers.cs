namespace AIVideoStudio.Core.Services;

/// <summary>The resolution tiers prices and generation requests are keyed by.</summary>
public static class QualityTiers
{
    /// <summary>"1K", "2K" or "4K"; anything else is "2K".</summary>
    public static string NormalizeImage(string? tier) => tier?.Trim().ToUpperInvariant() switch
    {
        "1K" or "1024" => "1K",
        "4K" or "4096" => "4K",
        _ => "2K",
    };

    /// <summary>"480p", "720p" or "1080p"; anything else is "720p".</summary>
    public static string NormalizeVideo(string? tier) => tier?.Trim().ToLowerInvariant() switch
    {
        "480p" or "480" => "480p",
        "1080p" or "1080" => "1080p",
        _ => "720p",
    };
}
