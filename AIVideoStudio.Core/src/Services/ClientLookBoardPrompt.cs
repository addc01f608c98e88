namespace AIVideoStudio.Core.Services;

/// <summary>The facts a client look board's author is given about the target photos.</summary>
public static class ClientLookBoardPrompt
{
    /// <summary>
    /// What the <paramref name="count"/> target images are (the last one a detail crop when there are
    /// several), whose person identity counts, and whether their faces were masked.
    /// <paramref name="fusionOverride"/> lets the board merge the target with layers over it.
    /// </summary>
    public static string TargetFacts(int count, bool hasModel, bool identityMasked, bool fusionOverride) =>
        string.Join("\n", new[]
        {
            $"Target product: {count} image(s) of one actual garment; every image shows the same product" +
                (count > 1 ? ", the last one a detail crop for print, pattern and construction." : "."),
            hasModel ? "Identity: only the selected model image; any person in the target images is not the identity." :
                "Identity: no model selected; the person is generated.",
            identityMasked ? "The heads in the target images are masked on purpose; never copy the mask." : null,
            fusionOverride ? "Layers may cover the target where the look needs them." :
                "The target stays the outermost visible garment of its layer, unchanged in colour, print and cut.",
        }.Where(line => line is not null));
}
