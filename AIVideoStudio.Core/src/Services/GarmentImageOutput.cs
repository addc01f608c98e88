using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Garment images saved in the output folder under their group and product names.</summary>
public static class GarmentImageOutput
{
    /// <summary>Where the record's image goes; null for a record without an id.</summary>
    public static string? FilePath(string outputRoot, string group, string product, JsonElement record)
    {
        var id = record.ValueKind == JsonValueKind.Object && record.TryGetProperty("record_id", out var value) ? value.GetString() : null;
        if (string.IsNullOrEmpty(id)) return null;
        var type = record.TryGetProperty("payload", out var payload) && payload.ValueKind == JsonValueKind.Object
                   && payload.TryGetProperty("content_type", out var content) ? content.GetString() : null;
        var extension = type switch { "image/jpeg" => ".jpg", "image/webp" => ".webp", "image/gif" => ".gif", _ => ".png" };
        return Path.Combine(outputRoot, GarmentModelPhotoExport.SafeName(group), GarmentModelPhotoExport.SafeName(product),
            GarmentModelPhotoExport.SafeName(id) + extension);
    }

    /// <summary>
    /// Puts the verified image at <paramref name="outputPath"/>: from the cache when its copy verifies,
    /// else downloaded into the cache first.
    /// </summary>
    public static async Task<string> GetAsync(string outputPath, string cachePath, string sha256,
        Func<CancellationToken, Task<byte[]>> download, CancellationToken ct)
    {
        if (File.Exists(outputPath) && sha256.Length > 0 && await GarmentAssetCache.HashAsync(outputPath, ct) == sha256.ToUpperInvariant())
            return outputPath;
        var cached = await GarmentAssetCache.GetAsync(cachePath, sha256, download, ct);
        var bytes = await File.ReadAllBytesAsync(cached, ct);
        await GarmentVideoOutput.WriteAsync(outputPath, bytes, ct);
        return outputPath;
    }
}
