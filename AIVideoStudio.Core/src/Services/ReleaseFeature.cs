namespace AIVideoStudio.Core.Services;

/// <summary>One feature of a release introduction, with what it needs and how to use it.</summary>
public sealed class ReleaseFeature
{
    public string Id { get; init; } = "";
    public string Title { get; init; } = "";
    public string Materials { get; init; } = "";
    public string Steps { get; init; } = "";
    public string Example { get; init; } = "";
    public string Note { get; init; } = "";
}
