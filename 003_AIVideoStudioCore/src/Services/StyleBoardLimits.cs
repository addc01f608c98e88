namespace AIVideoStudio.Core.Services;

/// <summary>Where a style's board pictures go.</summary>
public static class StyleBoardLimits
{
    /// <summary>The folder of board pictures made to be used in prompts.</summary>
    public static string PromptAssetDirectory => Path.Combine(AppPaths.RootDirectory, "style-boards");

    /// <summary>The suggested name of an exported board; one with the style's fixed grooming says so.</summary>
    public static string ExportFileName(string styleId, bool hasMakeup) =>
        string.Concat(styleId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + (hasMakeup ? "-board-makeup" : "-board") + ".png";
}
