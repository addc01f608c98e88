/*
 * Builds the fixed English image prompt for one accessory that completes a named style.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>The prompt of a companion accessory generated for a style.</summary>
public static class CompanionAccessoryPrompt
{
    /// <summary>
    /// The style name is trimmed and placed inside quotes without escaping.
    /// </summary>
    public static string ForStyle(string styleName) =>
        $"Studio product photograph of one fashion accessory that completes outfits in the \"{styleName.Trim()}\" style: " +
        "a single item (bag, shoes, belt, hat or jewellery) chosen to fit the style's palette, materials and mood, " +
        "centred on a plain white background, soft even light, true colours, no person, no mannequin, no text, no logo.";
}
