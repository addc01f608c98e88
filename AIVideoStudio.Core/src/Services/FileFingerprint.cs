/*
 * Hashes a file's whole contents with SHA-256 as lower-case hex; photo cache keys use its first 16
 * characters.
 */
using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

public static partial class FileFingerprint
{
    /// <summary>The file's SHA-256 as lower-case hex.</summary>
    public static string Sha256(string path)
    {
        // A missing or unreadable file throws here.
        using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }
}
