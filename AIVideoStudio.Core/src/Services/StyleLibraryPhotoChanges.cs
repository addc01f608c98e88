namespace AIVideoStudio.Core.Services;

/// <summary>
/// A change of a style's name and photos made against the <see cref="Revision"/> it was read at;
/// the service refuses it once the style has changed since.
/// </summary>
public sealed record StyleLibraryPhotoChanges
{
    public long Revision { get; init; }
    public string? Name { get; init; }
    public IReadOnlyList<StylePhotoUpdate>? PhotoChanges { get; init; }
}
