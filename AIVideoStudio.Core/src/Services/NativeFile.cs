using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>File operations on local paths that callers compare by content hash.</summary>
public static class NativeFile
{
    public sealed record FileInspection(string Hash, long SizeBytes);

    public static void Copy(string source, string destination)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination))!);
        File.Copy(source, destination, overwrite: true);
    }

    /// <summary>Size and hash of a file that must not be empty or larger than <paramref name="maximumBytes"/>.</summary>
    public static FileInspection InspectFile(string path, long maximumBytes)
    {
        var size = new FileInfo(path).Length;
        if (size == 0 || size > maximumBytes)
            throw new InvalidDataException($"文件大小 {size} 字节不在允许范围内（最大 {maximumBytes} 字节）。");
        return new FileInspection(Hash(path)!, size);
    }

    /// <summary>SHA-256 as lower-case hex, or null when the file cannot be read.</summary>
    public static string? Hash(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            return Convert.ToHexStringLower(SHA256.HashData(stream));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public static Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken) =>
        File.ReadAllBytesAsync(path, cancellationToken);
}
