namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// What a V2 shoot takes from its target images: the product picture and what it is, the pieces
/// and look that complete it, and whether the set can be shot at all (UnsupportedReason says why not).
/// </summary>
public sealed record StyleShootV2TargetPlan(
    bool Supported,
    string? UnsupportedReason,
    string ProductPath,
    IReadOnlyList<string> ProductPaths,
    string Role,
    string Category,
    string Description,
    bool IsComplete,
    IReadOnlyList<StyleShootV2Companion>? Companions = null,
    string? LookPath = null,
    IReadOnlyList<string>? LookSuppliedRoles = null,
    IReadOnlyList<string>? LookOverriddenRoles = null,
    string? LookAuthority = null,
    string? DetailPath = null);
