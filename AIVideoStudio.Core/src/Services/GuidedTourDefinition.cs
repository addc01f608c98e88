namespace AIVideoStudio.Core.Services;

/// <summary>A guided tour: its page (navigation tag; null for the account tour, which runs on any page) and steps.</summary>
public sealed record GuidedTourDefinition(string Id, string Title, string? Destination, bool SkipWhenSatisfied,
    IReadOnlyList<GuidedTourStep> Steps);
