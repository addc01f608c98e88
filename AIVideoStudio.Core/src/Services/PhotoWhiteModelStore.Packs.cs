using System.IO.Compression;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

public static partial class PhotoWhiteModelStore
{
    private static readonly string[] PackImageExtensions = [".png", ".jpg", ".jpeg", ".webp"];

    /// <summary>
    /// Lists every image of an action library pack (a zip whose folders name the categories) as a
    /// built-in white model, which cannot be deleted. An image the same pack already brought in is
    /// skipped; returns how many were added.
    /// </summary>
    public static int ImportPack(string zipPath, string packLabel)
    {
        using var zip = ZipFile.OpenRead(zipPath);
        lock (Gate)
        {
            var all = Load();
            var added = 0;
            foreach (var item in zip.Entries.Where(item => PackImageExtensions.Contains(Path.GetExtension(item.Name).ToLowerInvariant())))
            {
                var folder = Path.GetDirectoryName(item.FullName.Replace('\\', '/'));
                var category = string.IsNullOrEmpty(folder) ? packLabel : Path.GetFileName(folder);
                var name = Path.GetFileNameWithoutExtension(item.Name);
                if (all.Any(entry => entry.Kind == "system" && entry.SourceLabel == packLabel && entry.Category == category && entry.Name == name)) continue;
                Directory.CreateDirectory(Root);
                var path = Path.Combine(Root, Guid.NewGuid().ToString("N") + Path.GetExtension(item.Name).ToLowerInvariant());
                item.ExtractToFile(path);
                all.Add(new PhotoWhiteModelEntry(Guid.NewGuid().ToString("N"), name, "system", path, packLabel, category));
                added++;
            }
            if (added > 0) SettingsStore.WriteAtomic(IndexPath, stream => JsonSerializer.Serialize(stream, all));
            return added;
        }
    }
}
