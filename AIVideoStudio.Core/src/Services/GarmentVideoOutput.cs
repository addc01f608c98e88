namespace AIVideoStudio.Core.Services;

/// <summary>Garment videos in the output folder, and files copied there only when they verify.</summary>
public static class GarmentVideoOutput
{
    public static string FilePath(string outputRoot, string garment, string record) =>
        Path.Combine(outputRoot, "garments", GarmentModelPhotoExport.SafeName(garment), GarmentModelPhotoExport.SafeName(record) + ".mp4");

    /// <summary>Writes the bytes whole (a cancelled write leaves no partial file).</summary>
    public static Task WriteAsync(string path, byte[] bytes, CancellationToken ct) =>
        Task.Run(() => SettingsStore.WriteAtomic(path, stream => stream.Write(bytes)), ct);

    /// <summary>Copies <paramref name="source"/> to <paramref name="target"/> when it exists and matches the hash; false otherwise.</summary>
    public static async Task<bool> CopyVerifiedAsync(string source, string target, string sha256, CancellationToken ct)
    {
        if (!File.Exists(source) || sha256.Length == 0 || await GarmentAssetCache.HashAsync(source, ct) != sha256.ToUpperInvariant()) return false;
        if (Path.GetFullPath(source) != Path.GetFullPath(target))
        {
            var bytes = await File.ReadAllBytesAsync(source, ct);
            await WriteAsync(target, bytes, ct);
        }
        return true;
    }

    /// <summary>A poster frame of the video beside it (made once with ffmpeg); null when it cannot be made.</summary>
    public static async Task<string?> CreatePosterAsync(string video, CancellationToken ct)
    {
        var poster = Path.ChangeExtension(video, ".poster.jpg");
        if (File.Exists(poster)) return poster;
        if (BundledFfmpeg.Locate() is not { } ffmpeg) return null;
        var temporary = poster + "." + Guid.NewGuid().ToString("N") + ".jpg";
        try
        {
            var result = await BundledFfmpeg.RunAsync(ffmpeg, ["-y", "-v", "error", "-i", video, "-frames:v", "1", "-q:v", "3", temporary], ct);
            if (!result.Started || result.ExitCode != 0 || !File.Exists(temporary)) return null;
            File.Move(temporary, poster, true);
            return poster;
        }
        finally
        {
            File.Delete(temporary);
        }
    }
}
