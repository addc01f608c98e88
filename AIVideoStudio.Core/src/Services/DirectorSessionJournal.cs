using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The director session drafts of one garment scope, kept whole in one JSON file.</summary>
public sealed class DirectorSessionJournal(string path)
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>No drafts when nothing was written yet.</summary>
    public List<DirectorSessionDraft> Read()
    {
        if (!File.Exists(path)) return [];
        using var stream = File.OpenRead(path);
        return JsonSerializer.Deserialize<List<DirectorSessionDraft>>(stream, Options) ?? [];
    }

    public void Write(IEnumerable<DirectorSessionDraft> drafts) =>
        SettingsStore.WriteAtomic(path, stream => JsonSerializer.Serialize(stream, drafts.ToList(), Options));
}
