using System.IO.Compression;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>A product's model photos packed into one ZIP.</summary>
public static class GarmentModelPhotoExport
{
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined)
            ? field.ToString() : "";

    public static bool IsModelPhoto(JsonElement record) =>
        Text(record, "kind") == "ASSET" && (Text(record, "asset_type") == "MODEL_PHOTO"
            || record.TryGetProperty("payload", out var payload) && Text(payload, "asset_type") == "MODEL_PHOTO");

    /// <summary>The model photos that are not deleted, in record order.</summary>
    public static JsonElement[] Select(IEnumerable<JsonElement> records) =>
        [.. records.Where(record => IsModelPhoto(record) && Text(record, "deleted") is not ("true" or "True" or "1"))];

    /// <summary>The text with characters that file names cannot hold replaced; "未命名" when nothing is left.</summary>
    public static string SafeName(string text)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat(['/', '\\', ':', '*', '?', '"', '<', '>', '|']).ToHashSet();
        var name = new string([.. text.Trim().Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c)]).Trim('.', ' ');
        return name.Length == 0 ? "未命名" : name.Length > 80 ? name[..80] : name;
    }

    /// <summary>Downloads each photo and writes them into a new ZIP as 001.webp, 002.webp…; returns how many were written.</summary>
    public static async Task<int> WriteAsync(string zipPath, IReadOnlyList<JsonElement> assets,
        Func<JsonElement, CancellationToken, Task<string>> download, CancellationToken ct)
    {
        var temporary = zipPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await using (var file = File.Create(temporary))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                for (var index = 0; index < assets.Count; index++)
                {
                    var local = await download(assets[index], ct);
                    var entry = zip.CreateEntry($"{index + 1:000}{Path.GetExtension(local)}", CompressionLevel.NoCompression);
                    await using var target = entry.Open();
                    await using var source = File.OpenRead(local);
                    await source.CopyToAsync(target, ct);
                }
            }
            File.Move(temporary, zipPath);
            return assets.Count;
        }
        finally
        {
            File.Delete(temporary);
        }
    }
}
