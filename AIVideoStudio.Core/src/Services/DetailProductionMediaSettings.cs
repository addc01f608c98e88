using System.Globalization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The brand and main-image settings of detail production: the logo (file, centre as fractions
/// of the image, height in pixels of a 1440-pixel image), the footer slogan, the main-image
/// background, when they were last changed (Unix ms) and the logo's hash, plus the local-only
/// switches, analysis quote and main-image list order.
/// </summary>
public sealed record DetailProductionMediaSettings(
    string? LogoPath, double LogoX, double LogoY, int LogoHeight, string? FooterText, string MainBackground, long UpdatedAt, string? LogoSha256)
{
    public const string MainCarouselManual = "manual";
    public const string MainCarouselIntentOrdered = "intent-ordered";
    public const string MainCarouselReversed = "reversed";

    public bool LogoEnabled { get; init; } = true;
    public bool BackgroundEnabled { get; init; } = true;
    public decimal AnalysisQuote { get; init; } = 0.01m;
    public string MainCarouselOrder { get; init; } = MainCarouselManual;
    /// <summary>Where the intent order starts, counted from the last image (1 = the last).</summary>
    public int MainReversePickerValue { get; init; } = 1;
    /// <summary>How many of the first-added images the intent order leaves to the end.</summary>
    public int MainReverseSkip { get; init; }

    public static DetailProductionMediaSettings Default { get; } = new(null, 0.5, 0.5, 79, null, "#FFFFFF", 0, null);

    /// <summary>Every value within its range: logo inside the image, a #RRGGBB background, no blank footer.</summary>
    public DetailProductionMediaSettings Normalized() => this with
    {
        LogoPath = string.IsNullOrWhiteSpace(LogoPath) ? null : LogoPath,
        LogoX = double.IsFinite(LogoX) ? Math.Clamp(LogoX, 0.02, 0.98) : 0.5,
        LogoY = double.IsFinite(LogoY) ? Math.Clamp(LogoY, 0.02, 0.98) : 0.5,
        LogoHeight = Math.Clamp(LogoHeight, 12, 500),
        FooterText = FooterText?.Trim() is { Length: > 0 } text ? text[..Math.Min(text.Length, 300)] : null,
        MainBackground = NormalizeMainBackground(MainBackground),
        AnalysisQuote = Math.Clamp(AnalysisQuote, 0.01m, 1m),
        MainCarouselOrder = MainCarouselOrder is MainCarouselIntentOrdered or MainCarouselReversed ? MainCarouselOrder : MainCarouselManual,
        MainReversePickerValue = Math.Clamp(MainReversePickerValue, 1, 5),
        MainReverseSkip = Math.Clamp(MainReverseSkip, 0, 5),
    };

    /// <summary>The colour as "#RRGGBB", white when it is not one.</summary>
    public static string NormalizeMainBackground(string? value) => TryNormalizeMainBackground(value, out var color) ? color : "#FFFFFF";

    /// <summary>Accepts "#RGB" and "#RRGGBB", with or without "#", any case; gives "#RRGGBB" in upper case.</summary>
    public static bool TryNormalizeMainBackground(string? value, out string color)
    {
        var hex = (value ?? string.Empty).Trim().TrimStart('#');
        if (hex.Length == 3) hex = string.Concat(hex.Select(ch => $"{ch}{ch}"));
        color = "#FFFFFF";
        if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) return false;
        color = "#" + hex.ToUpperInvariant();
        return true;
    }
}
