using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

public static partial class FileFingerprint
{
    /// <summary>A fingerprint of the text that stays the same across runs and machines (SHA-256, lower-case hex).</summary>
    public static string Stable(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
}
