namespace AIVideoStudio.Core.Services;

/// <summary>
/// An auxiliary image that governs one aspect of the outfit's photographs without being a garment:
/// its role is background, grooming or body.
/// </summary>
public sealed record StyleOutfitAuthority(string Id, string Role, StyleOutfitImage Image);
