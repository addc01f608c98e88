using System.Globalization;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// With several background authorities, each photograph of a batch is given one of them in turn:
/// the batch index moves from a start that the capture constraints fix (BackgroundStartIndex) or,
/// without one, that the outfit hash picks, so one look always starts on the same background.
/// </summary>
public static class StyleOutfitBackgroundRotation
{
    public static StyleOutfitBoundPrompt Render(StyleOutfitInputs inputs, StyleOutfitAuthorRequest request,
        StyleOutfitBoundPrompt rendered, int index, string outfitHash)
    {
        var backgrounds = (inputs.Auxiliary ?? []).Where(authority => authority.Role == "background")
            .Select(authority => authority.Id).Where(id => request.GenerationMedia.Any(binding => binding.SourceId == id)).ToArray();
        if (backgrounds.Length <= 1) return rendered;
        var start = inputs.CaptureConstraints?.GetValueOrDefault("BackgroundStartIndex") is { } fixedStart &&
                    int.TryParse(fixedStart, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : int.Parse(outfitHash.Length >= 2 ? outfitHash[..2] : "0", NumberStyles.HexNumber);
        var chosen = backgrounds[(int)((uint)(start + index) % (uint)backgrounds.Length)];
        return rendered.Keep(binding => !backgrounds.Contains(binding.SourceId) || binding.SourceId == chosen);
    }
}
