namespace AIVideoStudio.Core.Models;

/// <summary>
/// A buyer-show photo batch: up to 12 photos whose people, poses and scenes a product shoot follows.
/// Remote batches are public ones downloaded from the cloud; CloudPackId/CloudVersion link a local
/// batch to what it was published as. ActionMode is "keep" or "design".
/// </summary>
public sealed record BuyerShowPhotoBatch(
    string Id,
    string Name,
    IReadOnlyList<string> Photos,
    bool AutoStyle,
    bool BuiltIn,
    int SortOrder,
    DateTimeOffset CreatedAt,
    string ActionMode,
    bool Public = false,
    string? CloudPackId = null,
    int CloudVersion = 0,
    bool Remote = false,
    string? OwnerKey = null);
