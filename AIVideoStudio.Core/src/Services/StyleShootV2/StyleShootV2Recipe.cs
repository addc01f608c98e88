namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>What the shots say: the product, the outfit around it, the background and the style's look.</summary>
public sealed record StyleShootV2Recipe(
    string ProductDescription,
    IReadOnlyList<string> CompanionNames,
    string BackgroundText,
    StyleShootV2BackgroundKind BackgroundKind,
    bool Headless,
    string? IdentityDescription,
    string? RandomIdentityProfile,
    IReadOnlyList<string> LookSuppliedRoles,
    IReadOnlyList<string> SkippedLookRoles,
    StylePhotoBrief? StyleBrief,
    string? MakeupDescription,
    string TargetRole,
    LowerHalfCrop LowerHalfCrop,
    IReadOnlyList<string> CompanionRoles,
    string? ProductFitLock);
