using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Finds the Douyin or TikTok link in pasted share text. With AIVIDEO_DOUYIN_BASE_URL set, the link
/// is opened through that address (a local stand-in) instead of the site itself.
/// </summary>
public static class DouyinLink
{
    public const string BaseUrlVariable = "AIVIDEO_DOUYIN_BASE_URL";

    private static readonly string[] DouyinHosts = ["douyin.com", "iesdouyin.com"];
    private static readonly string[] TikTokHosts = ["tiktok.com"];

    public static bool TryNormalize(string? text, out string url, out string? error) => TryNormalize(text, out url, out error, out _);

    public static bool TryNormalize(string? text, out string url, out string? error, out VideoSite site)
    {
        url = "";
        site = VideoSite.Douyin;
        var match = string.IsNullOrWhiteSpace(text) ? null : LinkPattern.Match(text);
        if (match is not { Success: true } || !Uri.TryCreate(match.Value.TrimEnd('.', ',', '，', '。', ')', '）'), UriKind.Absolute, out var link))
        {
            error = "没有找到链接：请粘贴抖音或 TikTok 的分享链接（或整段分享文字）。";
            return false;
        }
        if (Matches(link.Host, TikTokHosts)) site = VideoSite.TikTok;
        else if (!Matches(link.Host, DouyinHosts))
        {
            error = "这不是抖音或 TikTok 的链接：" + link.Host;
            return false;
        }
        error = null;
        url = Environment.GetEnvironmentVariable(BaseUrlVariable) is { Length: > 0 } standIn
            ? CloudHttp.Url(standIn, "share?url=" + Uri.EscapeDataString(link.AbsoluteUri)).AbsoluteUri
            : link.AbsoluteUri;
        return true;
    }

    /// <summary>The video id in a page or media URL (/video/123…, modal_id=…, video_id=…, item_id=…); null when there is none.</summary>
    public static string? ExtractAwemeId(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var match = AwemePattern.Match(url);
        return match.Success ? match.Groups[1].Value : null;
    }

    private static bool Matches(string host, string[] domains) =>
        domains.Any(domain => host.Equals(domain, StringComparison.OrdinalIgnoreCase)
            || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));

    private static readonly Regex LinkPattern = new(@"https?://[A-Za-z0-9\-._~:/?#\[\]@!$&*+,;=%]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex AwemePattern =
        new(@"(?:/video/|[?&](?:modal_id|video_id|item_id|aweme_id)=)(\d{8,})", RegexOptions.IgnoreCase | RegexOptions.Compiled);
}
