using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The models a batch has checked, each with the standard credential (the identity signature and
/// its score summary) that later videos of the model are made with; kept in model-catalog.json.
/// </summary>
public static class ModelCatalog
{
    public sealed record Record(string Name, string? StandardSignature, string? ScoreSummary);

    private static string IndexPath => Path.Combine(AppPaths.RootDirectory, "model-catalog.json");

    public static IReadOnlyList<Record> Load() =>
        File.Exists(IndexPath) ? JsonSerializer.Deserialize<List<Record>>(File.ReadAllText(IndexPath)) ?? [] : [];

    public static Task SaveAsync(IEnumerable<Record> records)
    {
        var list = records.ToList();
        return Task.Run(() => SettingsStore.WriteAtomic(IndexPath, stream => JsonSerializer.Serialize(stream, list)));
    }
}
