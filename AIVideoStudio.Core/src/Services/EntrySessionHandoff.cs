namespace AIVideoStudio.Core.Services;

/// <summary>What the style library hands into a composer session.</summary>
public static class EntrySessionHandoff
{
    /// <summary>An image that came from the style library (a style's item or photo) rather than the user's own product images.</summary>
    public static bool IsStyleReferenceObject(string path) =>
        !string.IsNullOrWhiteSpace(path) && Path.GetFullPath(path).StartsWith(
            Path.GetFullPath(Path.Combine(AppPaths.RootDirectory, "style-library-cache")) + Path.DirectorySeparatorChar,
            StringComparison.OrdinalIgnoreCase);
}
