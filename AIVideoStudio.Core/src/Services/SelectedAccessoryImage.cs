namespace AIVideoStudio.Core.Services;

/// <summary>
/// An accessory the user picked for a shoot. Source says where it was picked from ("product" for
/// a picture of the product itself, which is not an extra piece).
/// </summary>
public sealed record SelectedAccessoryImage
{
    public string ItemId { get; init; } = "";
    public string Name { get; init; } = "";
    public string? NameEnglish { get; init; }
    public string? Category { get; init; }
    public string Path { get; init; } = "";
    public string? Source { get; init; }
}
