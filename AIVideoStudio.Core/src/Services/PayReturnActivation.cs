namespace AIVideoStudio.Core.Services;

/// <summary>
/// The link the payment page sends the user back with (aivideo://pay-return…), which the system
/// hands to a new copy of the app on its command line; that copy forwards it over a named pipe
/// to the copy already running.
/// </summary>
public static class PayReturnActivation
{
    private const string Prefix = "aivideo://pay-return";

    /// <summary>
    /// The link in the command line, or null. Explorer may split one link into several arguments,
    /// so the arguments after the program path are joined again and the link taken from there.
    /// </summary>
    public static string? FromCommandLine(string[] args)
    {
        var line = string.Join(" ", args.Skip(1));
        var start = line.IndexOf(Prefix, StringComparison.OrdinalIgnoreCase);
        if (start < 0) return null;
        var link = line[start..].Trim().TrimEnd('"', '\'').Trim();
        return link.Length == 0 ? null : link;
    }

    /// <summary>The pipe on which the copy that holds <paramref name="mutexName"/> listens.</summary>
    public static string PipeNameFor(string mutexName) =>
        mutexName[(mutexName.LastIndexOf('\\') + 1)..] + ".PayReturn";
}
