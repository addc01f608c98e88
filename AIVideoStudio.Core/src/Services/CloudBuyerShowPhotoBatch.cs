namespace AIVideoStudio.Core.Services;

/// <summary>A published buyer-show photo batch as the cloud lists it; the photos come with its download.</summary>
public sealed record CloudBuyerShowPhotoBatch(
    string PackId,
    string? Name,
    int Version,
    bool Public,
    bool AutoStyle,
    string ActionMode,
    int SortOrder);
