namespace AIVideoStudio.Core.Services;

/// <summary>The results of finished jobs taken over again without a new charge, and the style they were saved to.</summary>
public sealed record Recovered(StyleLibraryStyle Style, IReadOnlyList<string> JobIds);
