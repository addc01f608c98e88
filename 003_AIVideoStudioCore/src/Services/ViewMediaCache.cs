using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

public static class ViewMediaCache
{
    /// <summary>
    /// The cache key of a media preview: the media id within its account scope and garment, and the
    /// preview profile, hashed so a key is a safe file name.
    /// </summary>
    public static string PreviewKey(string id, string scope, string garment, JsonElement profile) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n", scope, garment, id, profile.GetRawText()))))
            .ToLowerInvariant();
}
