namespace AIVideoStudio.Core.Services;

/// <summary>Which layer of the outfit a board's target is: AUTO, UPPER, LOWER, FULL_BODY or SET.</summary>
public static class BoardStyleScope
{
    /// <summary>The scope a value names (garment categories are accepted: TOP, BOTTOM, DRESS…); AUTO otherwise.</summary>
    public static string Normalize(string? scope) => (scope ?? "").Trim().ToUpperInvariant() switch
    {
        "UPPER" or "TOP" => "UPPER",
        "LOWER" or "BOTTOM" => "LOWER",
        "FULL_BODY" or "DRESS" => "FULL_BODY",
        "SET" => "SET",
        _ => "AUTO",
    };

    /// <summary>
    /// An upper or lower target locks its layer: the style photo would bring a competing garment of
    /// the same layer, so only a person-free background plate of it is used.
    /// </summary>
    public static bool UsesBackgroundPlate(string scope) => Normalize(scope) is "UPPER" or "LOWER";
}
