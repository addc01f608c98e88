namespace AIVideoStudio.Core.Services;

/// <summary>Talking-video editor drafts kept on this machine, one JSON file per draft key under talking-drafts.</summary>
public static class TalkingReferenceDraftStore
{
    public sealed record Entry(string Key, string Path, DateTime UpdatedAt);

    public static string Directory => System.IO.Path.Combine(AppPaths.RootDirectory, "talking-drafts");

    /// <summary>Every draft file, readable or not; the editor refuses new drafts when there are too many.</summary>
    public static IReadOnlyList<string> All() =>
        System.IO.Directory.Exists(Directory) ? System.IO.Directory.GetFiles(Directory, "*.json") : [];

    /// <summary>The drafts that are not empty, newest first.</summary>
    public static IReadOnlyList<Entry> Entries() => All()
        .Select(path => new FileInfo(path))
        .Where(file => file.Length > 0)
        .Select(file => new Entry(System.IO.Path.GetFileNameWithoutExtension(file.Name), file.FullName, file.LastWriteTime))
        .OrderByDescending(entry => entry.UpdatedAt)
        .ToList();
}
