namespace AIVideoStudio.Core.Services;

/// <summary>Paths of images as they are compared before they go to a provider.</summary>
public static class StyleProviderSafety
{
    /// <summary>The image's full path, so the same file named relatively or with other separators compares equal; null for no path.</summary>
    public static string? RootImagePath(string? path) => string.IsNullOrWhiteSpace(path) ? null : Path.GetFullPath(path.Trim());
}
