namespace AIVideoStudio.Core.Services;

/// <summary>
/// A white model (白模): a plain mannequin figure in a pose, used as a fixed action for photo shots.
/// <see cref="Kind"/> is "system" for built-in figures and "user" for the user's own.
/// </summary>
public sealed record PhotoWhiteModelEntry(string Id, string Name, string Kind, string? Path, string SourceLabel, string Category);
