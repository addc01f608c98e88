namespace AIVideoStudio.Core.Services;

/// <summary>
/// What a set of target images is meant to shoot. Image numbers are 1-based positions in the set;
/// roles are target roles (TOP, LOWER, DRESS, SET, …), supplied and overridden roles piece roles
/// (upper, lower, footwear, …).
/// </summary>
public sealed record TargetSetIntent(
    TargetSetMode Mode,
    int PrimaryImage,
    string PrimaryRole,
    string? PrimaryDescription,
    int SecondaryImage,
    IReadOnlyList<string> SuppliedRoles,
    IReadOnlyList<string> OverriddenRoles,
    IReadOnlyList<TargetSetIntent.LookReference> LookReferences,
    IReadOnlyList<TargetSetIntent.Piece> Pieces)
{
    /// <summary>A worn look among the targets; Identity marks the one that is the outfit's source.</summary>
    public sealed record LookReference(int Image, bool Identity, IReadOnlyList<string> SuppliedRoles);

    /// <summary>A further product among the targets, to be worn with the primary one.</summary>
    public sealed record Piece(int Image, string Category, string Description);
}
