namespace AIVideoStudio.Core.Services;

/// <summary>One labelled group of a shoot's input pictures (product photos, style, model, …), as history shows them.</summary>
public sealed record ClientShootInputGroup(string Label, IReadOnlyList<string> Paths);
