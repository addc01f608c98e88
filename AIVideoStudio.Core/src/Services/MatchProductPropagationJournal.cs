using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Styles whose edit is still to reach the products matched to them, per user: marked before the
/// edit is sent and cleared when it did not go through.
/// </summary>
public static class MatchProductPropagationJournal
{
    private static readonly object Gate = new();

    private static string FilePath => Path.Combine(AppPaths.StyleLibraryRoot, "match-product-propagation.json");

    private static Dictionary<string, List<string>> Read() =>
        File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, List<string>>>(File.ReadAllText(FilePath)) ?? [] : [];

    private static void Change(string user, Action<List<string>> change)
    {
        lock (Gate)
        {
            var all = Read();
            change(all.TryGetValue(user, out var styles) ? styles : all[user] = []);
            if (all[user].Count == 0) all.Remove(user);
            SettingsStore.WriteAtomic(FilePath, stream => JsonSerializer.Serialize(stream, all));
        }
    }

    public static void Mark(string user, string style) => Change(user, styles => { if (!styles.Contains(style)) styles.Add(style); });

    public static Task ClearAsync(string user, string style) => Task.Run(() => Change(user, styles => styles.Remove(style)));
}
