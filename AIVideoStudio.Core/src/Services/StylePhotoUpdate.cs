namespace AIVideoStudio.Core.Services;

/// <summary>The editable fields of one photo, sent with a <see cref="StyleLibraryUpdate"/>.</summary>
public sealed record StylePhotoUpdate(string PhotoId, string Summary, IReadOnlyList<string> ReferenceRoles,
    IReadOnlyList<string> AllowedBackgroundIds);
