namespace AIVideoStudio.App.Pages;

/// <summary>The sales channels blank imports are listed on, and reading them from text and from multi-choice boxes.</summary>
public static class PrintService
{
    public static IReadOnlyList<string> SalesChannelOptions { get; } = ["Amazon", "AliExpress", "Otto"];

    /// <summary>The known channels named in <paramref name="text"/> (split at commas, 、, ; or spaces), in the options' spelling, each once.</summary>
    public static IReadOnlyList<string> ParseSalesChannels(string? text) =>
        (text ?? "").Split([',', '，', '、', ';', '；', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(name => SalesChannelOptions.FirstOrDefault(option => string.Equals(option, name, StringComparison.OrdinalIgnoreCase)))
            .OfType<string>().Distinct().ToArray();

    /// <summary>
    /// The value of a multi-choice box titled <paramref name="header"/>: the chosen entries that
    /// are offered, in the offered order, or — when none is — the defaults, whose entries may list
    /// several channels each. <paramref name="hint"/> is what the box says about leaving it empty.
    /// </summary>
    public static IReadOnlyList<string> MultiComboBoxValue(string header, string hint, IEnumerable<string> defaults,
        IEnumerable<string> chosen, IReadOnlyList<string> options)
    {
        var picked = options.Where(option => chosen.Contains(option, StringComparer.OrdinalIgnoreCase)).ToArray();
        return picked.Length > 0 ? picked
            : options.Where(option => defaults.SelectMany(ParseSalesChannels).Contains(option, StringComparer.OrdinalIgnoreCase)).ToArray();
    }
}
