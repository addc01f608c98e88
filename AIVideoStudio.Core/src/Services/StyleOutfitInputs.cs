using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Everything one outfit session is prepared from: the style, the person (by hash, or generated),
/// the exact images of the style references and products, the auxiliary authorities and the
/// capture constraints, and how many photographs in which framings. <see cref="Frozen"/> carries an
/// earlier session whose outfit must be kept as it is (a look board being photographed).
/// </summary>
public sealed record StyleOutfitInputs(
    string StyleId,
    string IdentitySha256,
    IReadOnlyList<StyleOutfitImage> References,
    IReadOnlyList<StyleOutfitProduct> Products,
    int ShotCount,
    IReadOnlyList<StyleOutfitStatePermission> StatePermissions,
    bool AllowRecolor,
    StyleOutfitSession? Frozen,
    string? FrozenOutfitHash,
    IReadOnlyList<StyleOutfitAuthority>? Auxiliary,
    IReadOnlyDictionary<string, string>? CaptureConstraints,
    bool Headless,
    string? PersonGender,
    bool GeneratedIdentity,
    string? Occasion,
    bool RequireOutfitPlan,
    bool RequireGroomingPlan,
    bool RequirePhotographyPlan,
    IReadOnlyList<PhotoFraming> FramingPlan,
    bool SharedScene,
    string GeneratedIdentityProfile,
    IReadOnlyList<string>? ShotStyleSourceIds);
