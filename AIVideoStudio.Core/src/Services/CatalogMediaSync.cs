using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

public static class CatalogMediaSync
{
    /// <summary>
    /// A short stable id of the account at a cloud address, so catalog media of one account is never
    /// used under another. The account is the token's subject; a token that cannot be read stands for itself.
    /// </summary>
    public static string AccountScope(string baseUrl, string? token)
    {
        var account = CloudTokenClaims.Read(token)?.Subject is { Length: > 0 } subject ? subject : token ?? "";
        var address = baseUrl.Trim().TrimEnd('/').ToLowerInvariant();
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(address + "\n" + account)))[..16].ToLowerInvariant();
    }
}
