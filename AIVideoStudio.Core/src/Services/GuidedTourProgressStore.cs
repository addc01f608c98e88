/*
 * Keeps every scope's guide state in one shared JSON file; Save rereads the whole file and
 * replaces only its own scope, so other scopes survive.
 */
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>One JSON file holding a <see cref="GuidedTourDocument"/> per scope.</summary>
public sealed class GuidedTourProgressStore(string path)
{
    public GuidedTourDocument Load(string scope) =>
        ReadAll().TryGetValue(scope, out var document) ? document : new GuidedTourDocument();

    public void Save(string scope, GuidedTourDocument document)
    {
        var all = ReadAll();
        all[scope] = document;
        SettingsStore.WriteAtomic(path, stream => JsonSerializer.Serialize(stream, all));
    }

    /// <summary>
    /// A missing file, or one holding JSON null, reads as an empty map, so Load then returns a
    /// fresh document.
    /// </summary>
    private Dictionary<string, GuidedTourDocument> ReadAll() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, GuidedTourDocument>>(File.ReadAllText(path)) ?? [] : [];
}
