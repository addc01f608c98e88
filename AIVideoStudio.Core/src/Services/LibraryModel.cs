namespace AIVideoStudio.Core.Services;

/// <summary>
/// One model of the cloud model library (模特库). <see cref="Scope"/> is "PRIVATE" for the account's own
/// models and "PUBLIC" for the shared library; the hashes name the photo, the small avatar chip and the
/// head photo so that downloads are cached by content.
/// </summary>
public sealed record LibraryModel(
    string ModelId,
    string Name,
    string Gender,
    string Sha256,
    string Mime,
    bool CanEdit,
    string Scope,
    string? AvatarSha256 = null,
    string? AvatarMime = null,
    long CreatedAt = 0,
    string? Profile = null,
    string? HeadSha256 = null,
    string? HeadMime = null,
    string? FacePath = null,
    int GroomingCount = 0,
    int LooksCount = 0)
{
    /// <summary>Head-shoulder ("digital-human-head-v1") and full digital humans are both made by the digital-human studio.</summary>
    public bool IsDigitalHuman => Profile?.StartsWith("digital-human", StringComparison.Ordinal) == true;

    public bool HasGrooming => GroomingCount > 0;

    public string Id => ModelId;

    public string ModelScope => Scope;

    /// <summary>Head crops of this model kept for clothing shots.</summary>
    public IReadOnlyList<string> HeadsForClothing3 { get; init; } = [];

    /// <summary>The body, makeup and hair a full digital human was made with; null for any other model.</summary>
    public DigitalHumanSpec? DigitalHuman { get; init; }
}
