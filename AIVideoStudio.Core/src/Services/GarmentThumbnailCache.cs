namespace AIVideoStudio.Core.Services;

/// <summary>Thumbnails of garment records, one file per record and original (a new original gets a new thumbnail).</summary>
public static class GarmentThumbnailCache
{
    public static async Task<string> GetAsync(string directory, string garment, string record, string sha256,
        Func<CancellationToken, Task<byte[]>> download, CancellationToken ct)
    {
        var name = record + (sha256.Length > 0 ? "-" + sha256[..Math.Min(16, sha256.Length)].ToLowerInvariant() : "") + ".img";
        var path = Path.Combine(directory, GarmentModelPhotoExport.SafeName(garment), GarmentModelPhotoExport.SafeName(name));
        if (File.Exists(path)) return path;
        var bytes = await download(ct);
        await Task.Run(() => SettingsStore.WriteAtomic(path, stream => stream.Write(bytes)), ct);
        return path;
    }
}
