using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Keeps one prepared copy of an input per (scope, source files), so that the same sources give the
/// same file, and the relay the same URL, on every run. A source that changes (size or time) gives
/// a new copy.
/// </summary>
public static class StableRelayUrlCache
{
    private static string CacheDirectory => Path.Combine(AppPaths.RootDirectory, "relay-cache");

    /// <summary>The copy prepared earlier for these sources, or null.</summary>
    public static string? TryReadOriginalPath(string scope, IEnumerable<string> sources)
    {
        var path = PathFor(scope, sources.ToList());
        return File.Exists(path) ? path : null;
    }

    /// <summary>The copy for these sources, prepared now by <paramref name="prepare"/> (which writes the path it is given) if there is none.</summary>
    public static string StoreOriginalPath(string scope, IEnumerable<string> sources, Action<string> prepare) =>
        Store(PathFor(scope, sources.ToList()), prepare, null);

    public static string StoreOriginalPath(string scope, string source, Action<string> prepare, Action<string>? log) =>
        Store(PathFor(scope, [source]), prepare, log);

    public static bool IsCachePath(string? path) =>
        path is not null && Path.GetFullPath(path).StartsWith(Path.GetFullPath(CacheDirectory) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

    private static string Store(string path, Action<string> prepare, Action<string>? log)
    {
        if (File.Exists(path))
        {
            log?.Invoke("复用已缓存的参考图：" + Path.GetFileName(path));
            return path;
        }
        Directory.CreateDirectory(CacheDirectory);
        var partial = path + "." + Guid.NewGuid().ToString("N") + ".part";
        try
        {
            prepare(partial);
            File.Move(partial, path, overwrite: true);
        }
        finally
        {
            if (File.Exists(partial)) File.Delete(partial);
        }
        return path;
    }

    /// <summary>Named by a hash of the scope and each source's path, size and time; one source keeps its extension, a set of them is a composed PNG.</summary>
    private static string PathFor(string scope, IReadOnlyList<string> sources)
    {
        var key = new StringBuilder(scope);
        foreach (var source in sources)
        {
            var file = new FileInfo(source);
            key.Append('\n').Append(file.FullName).Append('|').Append(file.Exists ? file.Length : -1)
                .Append('|').Append(file.Exists ? file.LastWriteTimeUtc.Ticks : 0);
        }
        var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key.ToString())))[..32].ToLowerInvariant();
        var extension = sources.Count == 1 && Path.HasExtension(sources[0]) ? Path.GetExtension(sources[0]) : ".png";
        return Path.Combine(CacheDirectory, name + extension);
    }
}
