namespace AIVideoStudio.Core.Services;

/// <summary>What an image prompt asks of the delivered picture.</summary>
public static class ImageOutputPolicy
{
    private const string CoverOutput =
        "Output: one finished vertical 9:16 poster as a single image; no collage, split panels, borders, watermarks or UI elements.";

    /// <summary>The cover poster prompt with its output rule as the last line.</summary>
    public static string ApplyCover(string prompt) => prompt.TrimEnd() + "\n\n" + CoverOutput;
}
