namespace AIVideoStudio.Core.Services;

/// <summary>Finds the person already wearing the product among a batch's photos (the "outfit identity").</summary>
public static class ModelPhotoBatchSettings
{
    /// <summary>
    /// The first photo that shows exactly one face, or null when none does or no face locator is set.
    /// Several faces (a six-view sheet, a group) do not count as one person.
    /// </summary>
    public static string? FindOutfitIdentity(IEnumerable<string> paths)
    {
        if (HeadCrop.Faces is not { } faces) return null;
        foreach (var path in paths)
        {
            if (!File.Exists(path)) continue;
            try
            {
                if (faces.Locate(path).Count == 1) return path;
            }
            catch (Exception)
            {
                // An unreadable photo is not an identity; the others are still looked at.
            }
        }
        return null;
    }

    /// <summary>The outfit identity, or the first photo when none is found.</summary>
    public static string SelectOutfitIdentity(IEnumerable<string> paths)
    {
        var all = paths.ToList();
        return FindOutfitIdentity(all) ?? all.FirstOrDefault() ?? "";
    }
}
