namespace AIVideoStudio.Core.Services;

/// <summary>
/// How a generated companion accessory ended: kept only as the local <paramref name="Temporary"/>
/// picture, uploaded without a saved item yet, or saved as <paramref name="Image"/>.
/// </summary>
public sealed record CompanionAccessoryChoice(string? Temporary, string? Uploaded, StyleLibraryItem? Image);
