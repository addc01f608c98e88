using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Reads and writes settings.json under the data folder; files are replaced whole, never half-written.</summary>
public static class SettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public static string FilePath => Path.Combine(AppPaths.RootDirectory, "settings.json");

    public static AppSettings Load()
    {
        var path = FilePath;
        if (!File.Exists(path)) return new AppSettings();
        using var stream = File.OpenRead(path);
        return JsonSerializer.Deserialize<AppSettings>(stream, Options) ?? new AppSettings();
    }

    public static void Save(AppSettings settings) =>
        WriteAtomic(FilePath, stream => JsonSerializer.Serialize(stream, settings, Options));

    /// <summary>Writes a temporary file beside <paramref name="path"/> and then moves it over the old file.</summary>
    public static void WriteAtomic(string path, Action<Stream> write)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var stream = File.Create(temp)) write(stream);
            File.Move(temp, path, overwrite: true);
        }
        finally
        {
            File.Delete(temp);
        }
    }
}
