namespace AIVideoStudio.Core.Services.StyleShootV2;

public static class StyleShootV2IdentityResolver
{
    /// <summary>
    /// The identity picture a V2 shoot sends: a six-view sheet as it is, any other picture cut to
    /// its face and hair so its hat, collar or bag do not end up in the shot. Null when there is
    /// no picture; the picture itself when no face crop can be made.
    /// </summary>
    public static string? Resolve(string? path, string? sixViewPath, Action<string>? log)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
        var directory = Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity");
        if (string.Equals(path, sixViewPath, StringComparison.OrdinalIgnoreCase)
            || Path.GetFullPath(path).StartsWith(Path.GetFullPath(directory), StringComparison.OrdinalIgnoreCase)
            || HeadCrop.IsLikelySixViewSheet(path))
            return path;
        var face = HeadCrop.DeriveFaceOnly(path, directory, log);
        if (face is not null && File.Exists(face))
        {
            log?.Invoke("身份图改用脸/发特写：" + Path.GetFileName(face));
            return face;
        }
        return path;
    }
}
