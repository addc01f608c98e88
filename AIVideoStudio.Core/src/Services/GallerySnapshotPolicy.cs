namespace AIVideoStudio.Core.Services;

/// <summary>Whether a gallery of this many items is worth a snapshot line once it has loaded.</summary>
public sealed record GallerySnapshotPolicy(Func<int, bool> Records);
