namespace AIVideoStudio.Core.Services;

/// <summary>
/// A detail-page template: its layout, the image roles and facts it cannot do without, how many
/// outfit images and size rows it shows, and whether it also makes main images. Private templates
/// are imported packs kept for one account, with their files in <see cref="TemplateDirectory"/>.
/// </summary>
public sealed record DetailProductionTemplate(
    string Id,
    string Name,
    string LayoutId,
    int MaxLooks,
    int MaxSizeRows,
    IReadOnlyList<string> RequiredImageSlots,
    bool RequiresSellingPoints,
    bool SupportsMainImages)
{
    public bool IsPrivate { get; init; }
    public string CloudPackId { get; init; } = "";
    public string CloudVersion { get; init; } = "";
    public string? TemplateDirectory { get; init; }
    public string Brand { get; init; } = "";
    /// <summary>The account a private template belongs to; null for templates everyone has.</summary>
    public string? OwnerEmail { get; init; }

    /// <summary>Everyone sees a shared template; an owned one is seen by its owner and the owner's subaccounts.</summary>
    public bool IsVisibleTo(string? email, string? parentEmail) =>
        OwnerEmail is null ||
        string.Equals(OwnerEmail, email, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(OwnerEmail, parentEmail, StringComparison.OrdinalIgnoreCase);
}
