namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// The pieces chosen to complete the target into an outfit. Ready is false while a needed role
/// (in MissingRoles) has no piece; SheetPath is the product sheet of the chosen pieces, if any.
/// </summary>
public sealed record StyleShootV2OutfitResolution(
    bool Ready,
    string TargetRole,
    IReadOnlyList<StyleShootV2Companion> Selected,
    IReadOnlyList<string> MissingRoles)
{
    public string? SheetPath { get; init; }
}
