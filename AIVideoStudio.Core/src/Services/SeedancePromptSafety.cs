using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>The rewrite sent once a video provider refused a prompt: the refused prompt's plain description under a safe framing.</summary>
public static partial class SeedancePromptSafety
{
    public static string SafeFirstAttempt(string prompt, int seconds)
    {
        var kept = (prompt ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(line => !Risky().IsMatch(line));
        return $"{seconds} 秒服装展示视频：成年模特衣着完整、姿态自然端正，镜头平稳，画面中不出现任何文字、水印或界面元素。"
            + string.Join(" ", kept);
    }

    /// <summary>Lines about overlays, on-screen text, brands or the body, which providers refuse most.</summary>
    [GeneratedRegex(@"遮罩|角标|字幕|文字|水印|logo|UI|品牌|胸|臀|腿部特写|性感|裸|透视|内衣", RegexOptions.IgnoreCase)]
    private static partial Regex Risky();
}
