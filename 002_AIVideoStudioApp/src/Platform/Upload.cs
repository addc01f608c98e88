using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>Reads what kind of storage an upload ticket points at.</summary>
internal static class Upload
{
    /// <summary>A ticket for Volcengine (Ark/TOS) storage: its endpoint is on a Volcengine host or it carries TOS headers.</summary>
    public static bool IsVolcengine(AssetUploadConfig config) =>
        Uri.TryCreate(config.UploadEndpoint, UriKind.Absolute, out var endpoint)
            && (endpoint.Host.EndsWith(".volces.com", StringComparison.OrdinalIgnoreCase) || endpoint.Host.Contains("volcengine", StringComparison.OrdinalIgnoreCase))
        || config.Headers.Keys.Any(key => key.StartsWith("x-tos-", StringComparison.OrdinalIgnoreCase));
}
