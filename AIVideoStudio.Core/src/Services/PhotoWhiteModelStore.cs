using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The user's white models: images under white-models/ in the data folder, listed in white-models.json there.</summary>
public static partial class PhotoWhiteModelStore
{
    private static readonly object Gate = new();

    private static string Root => Path.Combine(AppPaths.RootDirectory, "white-models");
    private static string IndexPath => Path.Combine(Root, "white-models.json");

    /// <summary>
    /// The white models whose image still exists, newest first; <paramref name="category"/> "系统" or "我的"
    /// picks by kind, another value by category, null or "全部" lists all.
    /// </summary>
    public static IReadOnlyList<PhotoWhiteModelEntry> ListLibrary(string? category)
    {
        lock (Gate)
            return Load()
                .Where(entry => entry.Path is not null && File.Exists(entry.Path))
                .Where(entry => category switch
                {
                    null or "全部" => true,
                    "系统" => entry.Kind == "system",
                    "我的" => entry.Kind == "user",
                    _ => string.Equals(entry.Category, category, StringComparison.OrdinalIgnoreCase),
                })
                .Reverse()
                .ToList();
    }

    /// <summary>Where a new white model's image goes.</summary>
    public static string NewImagePath() => Path.Combine(Root, Guid.NewGuid().ToString("N") + ".png");

    /// <summary>Lists the image at <paramref name="path"/> as one of the user's white models.</summary>
    public static PhotoWhiteModelEntry Add(string name, string path, string sourceLabel, string category)
    {
        var entry = new PhotoWhiteModelEntry(Guid.NewGuid().ToString("N"), name, "user", path, sourceLabel, category);
        lock (Gate)
        {
            var all = Load();
            all.Add(entry);
            SettingsStore.WriteAtomic(IndexPath, stream => JsonSerializer.Serialize(stream, all));
        }
        return entry;
    }

    /// <summary>Removes one of the user's white models and its image; built-in ones stay.</summary>
    public static void Delete(string id)
    {
        lock (Gate)
        {
            var all = Load();
            var entry = all.FirstOrDefault(item => item.Id == id && item.Kind == "user");
            if (entry is null) return;
            all.Remove(entry);
            SettingsStore.WriteAtomic(IndexPath, stream => JsonSerializer.Serialize(stream, all));
            if (entry.Path is not null && File.Exists(entry.Path)) File.Delete(entry.Path);
        }
    }

    private static List<PhotoWhiteModelEntry> Load() =>
        File.Exists(IndexPath) ? JsonSerializer.Deserialize<List<PhotoWhiteModelEntry>>(File.ReadAllText(IndexPath)) ?? [] : [];
}
