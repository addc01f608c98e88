using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Keeps a long video's <see cref="LongVideoGenerationState"/> as generation.json in its analysis folder.</summary>
public static class LongVideoGenerationStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>An empty state when there is no folder or nothing saved in it.</summary>
    public static LongVideoGenerationState Load(string? analysisDirectory)
    {
        if (string.IsNullOrWhiteSpace(analysisDirectory)) return new LongVideoGenerationState();
        var path = FilePath(analysisDirectory);
        if (!File.Exists(path)) return new LongVideoGenerationState();
        using var stream = File.OpenRead(path);
        return JsonSerializer.Deserialize<LongVideoGenerationState>(stream, Options) ?? new LongVideoGenerationState();
    }

    public static void Save(string analysisDirectory, LongVideoGenerationState state) =>
        SettingsStore.WriteAtomic(FilePath(analysisDirectory), stream => JsonSerializer.Serialize(stream, state, Options));

    private static string FilePath(string analysisDirectory) => Path.Combine(analysisDirectory, "generation.json");
}
