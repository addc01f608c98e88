using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>Error text fit for logs and traces: one line, no bearer tokens or data URIs, bounded length.</summary>
public static partial class DetailProductionAutomaticDiagnostics
{
    private const int MaxLength = 300;

    public static string SafeMessage(Exception exception)
    {
        var text = Secrets().Replace(exception.Message, "[已隐藏]").ReplaceLineEndings(" ").Trim();
        return text.Length <= MaxLength ? text : text[..MaxLength] + "…";
    }

    [GeneratedRegex(@"Bearer\s+\S+|data:[\w/+.-]+;base64,[A-Za-z0-9+/=]+", RegexOptions.IgnoreCase)]
    private static partial Regex Secrets();
}
