namespace AIVideoStudio.Core.Services;

/// <summary>An extra person, pet or object the analysis found, with the images that show it.</summary>
public sealed class LongVideoIntentSubject
{
    /// <summary>1-based position of the subject among the ones sent with the analysis.</summary>
    public int Slot { get; init; }
    public string Label { get; init; } = "";
    public string Description { get; init; } = "";
    /// <summary>The @Image numbers of the subject's reference images.</summary>
    public IReadOnlyList<int> ImageNumbers { get; init; } = [];
    /// <summary>The segments (by Index) the subject appears in.</summary>
    public IReadOnlyList<int> SegmentIndexes { get; init; } = [];
}
