namespace AIVideoStudio.Core.Services;

/// <summary>
/// Compares the cloud owner recorded on local data ("[base URL|]kind:subject", from the token's
/// claims) with the identity signed in now.
/// </summary>
public static class CloudOwnerKey
{
    /// <summary>Both name the same identity; an empty key matches nothing. The base URL part ignores case and a trailing "/".</summary>
    public static bool Same(string? recorded, string? current) =>
        !string.IsNullOrEmpty(recorded) && !string.IsNullOrEmpty(current)
        && string.Equals(Normalize(recorded), Normalize(current), StringComparison.Ordinal);

    /// <summary>Data recorded before owners were kept (no key) belongs to whoever is signed in.</summary>
    public static bool MatchesOrLegacy(string? recorded, string? current) => string.IsNullOrEmpty(recorded) || Same(recorded, current);

    private static string Normalize(string key)
    {
        var split = key.LastIndexOf('|');
        return split < 0 ? key : key[..split].TrimEnd('/').ToLowerInvariant() + key[split..];
    }
}
