/*
 * Remembers, per style id, which background ids were last selected, persisted as one JSON object
 * in the app root. The map loads once when the class is first used, and every read and write goes
 * through one lock. Each change rewrites the whole file. Read or write failures are logged, and
 * the in-memory map keeps working.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

internal static class StyleBackgroundMemory
{
    private static readonly object Gate = new();
    private static Dictionary<string, List<string>> _map = Load();

    private static string FilePath => Path.Combine(AppPaths.RootDirectory, "style-background-selection.json");

    public static IReadOnlyList<string> Recall(string styleId)
    {
        if (string.IsNullOrWhiteSpace(styleId)) return Array.Empty<string>();
        // Returns a copy, so callers cannot mutate the stored list.
        lock (Gate) return _map.TryGetValue(styleId, out var ids) ? ids.ToArray() : Array.Empty<string>();
    }

    public static void Remember(string styleId, IEnumerable<string> backgroundIds)
    {
        if (string.IsNullOrWhiteSpace(styleId)) return;
        // Blank ids are dropped and duplicates removed, keeping first order: ["a","","a","b"]
        // becomes ["a","b"].
        var ids = (backgroundIds ?? Array.Empty<string>()).Where(id => !string.IsNullOrWhiteSpace(id)).Distinct(StringComparer.Ordinal).ToList();
        lock (Gate)
        {
            // An empty selection deletes the entry rather than storing an empty list.
            if (ids.Count == 0) _map.Remove(styleId); else _map[styleId] = ids;
            Save();
        }
    }

    private static Dictionary<string, List<string>> Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return new(StringComparer.Ordinal);
            // The result is rewrapped so lookups use ordinal comparison; a JSON null gives an
            // empty map.
            return JsonSerializer.Deserialize<Dictionary<string, List<string>>>(File.ReadAllText(FilePath))
                is { } loaded ? new(loaded, StringComparer.Ordinal) : new(StringComparer.Ordinal);
        }
        catch (Exception error) when (error is IOException or JsonException or UnauthorizedAccessException)
        {
            Services.Logger.Write("读取风格背景选择失败（按默认处理）：" + error.Message);
            return new(StringComparer.Ordinal);
        }
    }

    private static void Save()
    {
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(_map)); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Services.Logger.Write("保存风格背景选择失败：" + error.Message);
        }
    }
}
