/*
 * Turns an OOTD video request input into the relay body: one text item, then one reference-image
 * item per distinct non-blank URL, plus a fixed 9:16 ratio, length, reference kind and slot
 * counts. It also returns the trimmed override so callers know which prompt went out.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>Builds the body of an OOTD video submission to the Seedance relay (POST /v1/videos).</summary>
public static class OotdVideoRequestFactory
{
    /// <summary>The body, and the override prompt when one was used instead of the composed prompt.</summary>
    public static (Dictionary<string, object> Body, string? AppliedOverride) Create(OotdVideoRequestInput input)
    {
        // A blank or whitespace override counts as none, so the composed prompt in Media is sent.
        var applied = string.IsNullOrWhiteSpace(input.OverridePrompt) ? null : input.OverridePrompt.Trim();
        var content = new List<object> { new Dictionary<string, object> { ["type"] = "text", ["text"] = applied ?? input.Media.Prompt } };
        // Blank URLs are dropped and exact duplicates sent once in first-seen order, so [a, "", a,
        // b] gives two image items, a then b.
        foreach (var url in input.Media.Urls.Where(url => !string.IsNullOrWhiteSpace(url)).Distinct(StringComparer.Ordinal))
            content.Add(new Dictionary<string, object>
            {
                ["type"] = "image_url",
                ["image_url"] = new Dictionary<string, object> { ["url"] = url },
                ["role"] = "reference_image",
            });
        var body = new Dictionary<string, object>
        {
            ["content"] = content,
            ["duration"] = input.Seconds,
            ["ratio"] = "9:16",
            ["reference_kind"] = input.Media.Kind,
            ["reference_slots"] = new Dictionary<string, object> { ["catalog"] = input.Media.CatalogSlots, ["first_frame"] = input.Media.FirstFrameSlots },
        };
        // Line and seed keys are left out entirely when not given.
        if (!string.IsNullOrWhiteSpace(input.PreferredLineId)) body["line_id"] = input.PreferredLineId;
        if (input.Seed is { } seed) body["seed"] = seed;
        return (body, applied);
    }
}
