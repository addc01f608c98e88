namespace AIVideoStudio.Core.Services;

/// <summary>An accessory published with a public style.</summary>
public sealed record PublicStyleCompanion
{
    public string ItemId { get; init; } = "";
    public string Id => ItemId;
    public string Name { get; init; } = "";
    public string DisplayName => Name;
    public string? NameEnglish { get; init; }
    public string? DisplayNameEnglish => NameEnglish;
    public string? Category { get; init; }
    public string Sha256 { get; init; } = "";
    public string Mime { get; init; } = "image/png";
    /// <summary>The service path of its image.</summary>
    public string ImageUrl { get; init; } = "";
    /// <summary>How the garment library describes it to generation.</summary>
    public string? GarmentLibraryPrompt { get; init; }
}
