using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>Wording rules for spoken scripts on shop platforms.</summary>
public static partial class TalkingTextRules
{
    /// <summary>Points to a private chat instead of naming WeChat, which shop videos may not advertise.</summary>
    public static string ReplaceWeChat(string? text) => WeChat().Replace(text ?? "", "私信");

    [GeneratedRegex(@"微信|威信|薇信|v信|wechat|weixin|\bvx\b", RegexOptions.IgnoreCase)]
    private static partial Regex WeChat();
}
