using System.Text.Json;

namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// The pieces recently worn per style, target role and product, kept in
/// RootDirectory/style-v2/outfit-history.json so that the next shoot of the same product picks others.
/// </summary>
public static class StyleShootV2OutfitHistory
{
    private const int Keep = 12;
    private static readonly object Gate = new();

    private static string FilePath => Path.Combine(AppPaths.RootDirectory, "style-v2", "outfit-history.json");

    public static string KeyFor(StyleShootSelection selection, string targetRole, string? productDescription) =>
        string.Join("|", selection.IsPublic ? "public" : "private", selection.StyleId, targetRole,
            (productDescription ?? "").Trim().ToLowerInvariant());

    /// <summary>The item ids worn under the key, newest first.</summary>
    public static IReadOnlyList<string> Recent(string key)
    {
        lock (Gate) return Load().TryGetValue(key, out var ids) ? ids : [];
    }

    public static void Remember(string key, IReadOnlyList<string> itemIds)
    {
        lock (Gate)
        {
            var all = Load();
            var recent = itemIds.Concat(all.TryGetValue(key, out var old) ? old : [])
                .Distinct(StringComparer.Ordinal).Take(Keep).ToList();
            all[key] = recent;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }
    }

    private static Dictionary<string, List<string>> Load()
    {
        try
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, List<string>>>(File.ReadAllText(FilePath)) ?? new()
                : new();
        }
        // An unreadable history only costs the variety of the next pick.
        catch (Exception exception) when (exception is IOException or JsonException) { return new(); }
    }
}
