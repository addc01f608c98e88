namespace AIVideoStudio.Core.Services;

/// <summary>The reference image the user confirmed for an original photo (for example with the head cut off), by the original's sha256.</summary>
public sealed class GarmentReferenceCache(string directory)
{
    private string Prefix(string sha256) => Path.Combine(directory, sha256.ToLowerInvariant());

    /// <summary>The confirmed image for the original, or null when none was confirmed.</summary>
    public Task<string?> FindAsync(string sha256, CancellationToken ct) => Task.Run(() =>
        Directory.Exists(directory) ? Directory.EnumerateFiles(directory, sha256.ToLowerInvariant() + ".*").FirstOrDefault() : null, ct);

    /// <summary>Keeps a copy of <paramref name="image"/> as the original's confirmed reference and returns the copy's path.</summary>
    public async Task<string> SaveAsync(string sha256, string image, CancellationToken ct)
    {
        var path = Prefix(sha256) + Path.GetExtension(image).ToLowerInvariant();
        if (Path.GetFullPath(image) == Path.GetFullPath(path)) return path;
        var bytes = await File.ReadAllBytesAsync(image, ct);
        if (await FindAsync(sha256, ct) is { } old && old != path) File.Delete(old);
        await Task.Run(() => SettingsStore.WriteAtomic(path, stream => stream.Write(bytes)), ct);
        return path;
    }
}
