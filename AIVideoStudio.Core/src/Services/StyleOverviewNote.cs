namespace AIVideoStudio.Core.Services;

/// <summary>One line of a style's analysis overview, with the photos it was read from.</summary>
public sealed record StyleOverviewNote(string Label, string ShortText, string FullText, IReadOnlyList<string> PhotoIds);
