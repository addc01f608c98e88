namespace AIVideoStudio.Core.Services;

/// <summary>
/// Which photos main images are made from: the photos at the top of the product folder (not in
/// subfolders, not PDF pages), the product and model shots first when facts say which they are.
/// </summary>
public static class DetailProductionMainImageSources
{
    private static readonly string[] RolePriority = ["hero", "model", "look", "color", "detail", "fabric", "hood", "zipper", "edge", "other"];

    public static IReadOnlyList<string> Resolve(DetailProductionFolderInput input, DetailProductionFacts? facts)
    {
        var roles = facts?.ImageRoles.ToDictionary(role => role.ImageId, StringComparer.Ordinal) ?? [];
        return input.Images
            .Where(image => DetailProductionFolderReader.ImageExtensions.Contains(Path.GetExtension(image.SourcePath))
                && string.Equals(Path.GetDirectoryName(Path.GetFullPath(image.SourcePath)), Path.GetFullPath(input.Folder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            .Select((image, index) => (image, index, role: roles.GetValueOrDefault(image.ImageId)))
            .Where(entry => entry.role?.Role is not ("size_chart" or "hangtag"))
            .OrderBy(entry => Rank(entry.role?.Role))
            .ThenBy(entry => entry.role?.Order ?? entry.index)
            .Select(entry => entry.image.SourcePath)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static int Rank(string? role) => role is not null && Array.IndexOf(RolePriority, role) is >= 0 and var rank ? rank : RolePriority.Length;

    /// <summary>A source path as stored in an order (relative to the product folder) made absolute.</summary>
    public static string Absolute(DetailProductionFolderInput input, string path) =>
        Path.IsPathFullyQualified(path) ? path : Path.GetFullPath(Path.Combine(input.Folder, path));
}
