using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Services.StyleShootV2;

namespace AIVideoStudio.App.Platform.StyleShootV2;

public static class StyleShootV2TargetFactsResolver
{
    /// <summary>
    /// The target's role, description and category from the bound product's facts; null without
    /// facts or when they name no category and no description is given.
    /// </summary>
    public static StyleShootV2TargetFacts? FromFacts(BuyerShowProductFacts? facts, string? description)
    {
        if (facts is null || string.IsNullOrWhiteSpace(facts.Category) && string.IsNullOrWhiteSpace(description)) return null;
        var text = !string.IsNullOrWhiteSpace(description) ? description.Trim()
            : string.Join("，", new[] { facts.Category, string.Join("/", facts.Colors), facts.Fit, facts.Length }
                .Where(part => !string.IsNullOrWhiteSpace(part)));
        return new StyleShootV2TargetFacts(StyleShootV2TargetRole.Normalize(null, facts.Category), text, facts.Category ?? "");
    }
}
