using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>Garment files kept on this machine and trusted only while their sha256 matches the record's.</summary>
public static class GarmentAssetCache
{
    /// <summary>
    /// The file at <paramref name="path"/>, downloaded when it is missing or does not match
    /// <paramref name="sha256"/> (an empty hash trusts any existing file). A download that does
    /// not match is refused and nothing is written.
    /// </summary>
    public static async Task<string> GetAsync(string path, string sha256, Func<CancellationToken, Task<byte[]>> download, CancellationToken ct)
    {
        if (File.Exists(path) && (sha256.Length == 0 || await HashAsync(path, ct) == sha256.ToUpperInvariant())) return path;
        var bytes = await download(ct);
        if (sha256.Length > 0 && Convert.ToHexString(SHA256.HashData(bytes)) != sha256.ToUpperInvariant())
            throw new InvalidOperationException("下载的文件与云端记录不一致，请稍后重试。");
        await Task.Run(() => SettingsStore.WriteAtomic(path, stream => stream.Write(bytes)), ct);
        return path;
    }

    internal static async Task<string> HashAsync(string path, CancellationToken ct)
    {
        await using var stream = File.OpenRead(path);
        return Convert.ToHexString(await SHA256.HashDataAsync(stream, ct));
    }
}
