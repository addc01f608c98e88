namespace AIVideoStudio.App;

/// <summary>What a picker gave: the usable local paths, and one message for each picked file that could not be used.</summary>
public sealed record PickedFiles(IReadOnlyList<string> Paths, IReadOnlyList<string> Problems)
{
    /// <summary>The user cancelled: nothing picked, nothing to report.</summary>
    public static PickedFiles Empty { get; } = new([], []);
}
