namespace AIVideoStudio.Core.Services;

/// <summary>Where a product of an outfit comes from.</summary>
public static class StyleOutfitProductOrigin
{
    /// <summary>Picked from the product catalog.</summary>
    public const string Catalog = "catalog";
    /// <summary>Handed in by the user or by the style (its own companions).</summary>
    public const string Supplied = "supplied";
}
