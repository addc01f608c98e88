using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Core.Models;

/// <summary>
/// The style a photo job shoots in: a library style, or a public one (<see cref="IsPublic"/>), with the brief
/// read from its photos and the companion pieces that go with it.
/// </summary>
public sealed record PhotoStyleReference(string StyleId, string Name, bool IsPublic)
{
    public StylePhotoBrief? StyleBrief { get; init; }
    public IReadOnlyList<StyleLibraryItem>? Companions { get; init; }
}
