namespace AIVideoStudio.Core.Services;

/// <summary>
/// How a generated companion accessory was left: kept as a local file only, uploaded but not
/// submitted, or saved to the style as <see cref="Image"/>.
/// </summary>
public sealed record CompanionAccessoryChoice(string? Temporary, string? Uploaded, StyleLibraryItem? Image);
