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

    /// <summary>
    /// The reference of one style as a shoot captures it: its brief and the companion pieces bound to it.
    /// The callers' fifth argument (always false) has nothing here to set.
    /// </summary>
    public static PhotoStyleReference CaptureSingle(string styleId, string name, bool isPublic = false, StylePhotoBrief? brief = null,
        bool _ = false, IReadOnlyList<StyleLibraryItem>? bindings = null) =>
        new(styleId, name, isPublic) { StyleBrief = brief, Companions = bindings };
}
