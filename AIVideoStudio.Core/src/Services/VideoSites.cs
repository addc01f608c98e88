namespace AIVideoStudio.Core.Services;

/// <summary>Per-site names and request details for downloading from a share link.</summary>
public static class VideoSites
{
    public static string DisplayName(VideoSite site) => site == VideoSite.TikTok ? "TikTok" : "抖音";

    public static string FileStemPrefix(VideoSite site) => site == VideoSite.TikTok ? "tiktok" : "douyin";

    /// <summary>What the site appends to its page titles.</summary>
    public static IReadOnlyList<string> TitleSuffixes(VideoSite site) =>
        site == VideoSite.TikTok ? [" | TikTok", " - TikTok"] : [" - 抖音", "- 抖音", " - 抖音短视频"];

    /// <summary>The page the video was found on, else the site's home page.</summary>
    public static string Referer(VideoSite site, string? pageUrl) =>
        !string.IsNullOrWhiteSpace(pageUrl) ? pageUrl
        : site == VideoSite.TikTok ? "https://www.tiktok.com/" : "https://www.douyin.com/";
}
