/*
 * Keeps photo batches as one JSON list under the app root, and copies imported photos into a
 * folder per batch as numbered JPEGs. Load drops incomplete batches and sorts the rest by
 * SortOrder, then CreatedAt. Save trims names, keeps at most 12 non-blank photo paths per batch
 * and drops batches left empty. ImportPhotos numbers its photos 01 to 12 through ImportPhoto,
 * which turns the batch id into a safe folder name.
 */
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class BuyerShowPhotoBatchStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
    };

    public static string Folder => Path.Combine(AppPaths.RootDirectory, "buyer-show-v2");
    public static string FilePath => Path.Combine(Folder, "photo-batches.json");
    public static string BatchesDirectory => Path.Combine(Folder, "batches");

    public static IReadOnlyList<BuyerShowPhotoBatch> Load(bool throwOnError = false)
    {
        try
        {
            if (!File.Exists(FilePath))
                return [];
            var loaded = JsonSerializer.Deserialize<List<BuyerShowPhotoBatch>>(File.ReadAllText(FilePath), Options);
            // Entries with a blank id or name, or with no photos, are skipped without error, so
            // Load never returns an empty batch.
            return loaded?
                .Where(batch => batch is not null && !string.IsNullOrWhiteSpace(batch.Id) && !string.IsNullOrWhiteSpace(batch.Name) && batch.Photos is { Count: > 0 })
                .OrderBy(batch => batch.SortOrder)
                .ThenBy(batch => batch.CreatedAt)
                .ToList() ?? [];
        }
        catch when (!throwOnError)
        {
            // An unreadable or malformed file yields an empty list instead of an exception, unless
            // the caller is about to save over it.
            return [];
        }
    }

    public static void Save(IEnumerable<BuyerShowPhotoBatch> batches)
    {
        Directory.CreateDirectory(Folder);
        // Each batch is copied with `with`, so the caller's records are left as they were;
        // non-blank paths past the twelfth are cut off.
        var normalized = batches
            .Where(batch => batch is not null)
            .Select(batch => batch with
            {
                Name = batch.Name.Trim(),
                Photos = batch.Photos.Where(path => !string.IsNullOrWhiteSpace(path)).Take(12).ToArray(),
            })
            .Where(batch => batch.Photos.Count > 0)
            .OrderBy(batch => batch.SortOrder)
            .ThenBy(batch => batch.CreatedAt)
            .ToList();
        // The full JSON goes to a sibling .tmp file first and is then moved over the target, so a
        // failed write leaves the previous photo-batches.json in place.
        var tempPath = FilePath + ".tmp";
        File.WriteAllText(tempPath, JsonSerializer.Serialize(normalized, Options));
        File.Move(tempPath, FilePath, overwrite: true);
    }

    /// <summary>
    /// Keeps the first 8 hex characters of a GUID with no dashes, giving ids of the form
    /// "pb-3f9a1c02".
    /// </summary>
    public static string NewId() => "pb-" + Guid.NewGuid().ToString("N")[..8];

    public static string ImportPhoto(string batchId, string sourcePath, int index)
    {
        // The 1–12 range matches the 12-photo cap, and "00" formatting makes the file stem two
        // digits, e.g. 3 → "03".
        if (index is < 1 or > 12) throw new ArgumentOutOfRangeException(nameof(index));
        var output = Path.Combine(BatchesDirectory, SafeId(batchId));
        return PackImageNormalizer.ToJpeg(sourcePath, output, index.ToString("00"))!;
    }

    public static IReadOnlyList<string> ImportPhotos(string batchId, IEnumerable<string> sourcePaths)
    {
        var imported = new List<string>();
        var index = 1;
        // Missing files are filtered out before numbering, so indices stay contiguous: paths [a,
        // missing, b] import as 01 and 02.
        foreach (var path in sourcePaths.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path)).Take(12))
        {
            imported.Add(ImportPhoto(batchId, path, index));
            index++;
        }
        return imported;
    }

    private static string SafeId(string id)
    {
        // Keeps only letters, digits, '-' and '_', e.g. "pb-ab/../x" becomes "pb-abx"; an id with
        // nothing left falls back to the folder name "batch".
        var value = new string(id.Where(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_').ToArray());
        return value.Length == 0 ? "batch" : value;
    }
}
