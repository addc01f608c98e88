namespace AIVideoStudio.Core.Models;

/// <summary>The style a photo job shoots in: a library style, or a public one (<see cref="IsPublic"/>).</summary>
public sealed record PhotoStyleReference(string StyleId, string Name, bool IsPublic);
