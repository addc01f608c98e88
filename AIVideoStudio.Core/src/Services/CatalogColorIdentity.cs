namespace AIVideoStudio.Core.Services;

public static class CatalogColorIdentity
{
    /// <summary>Two colour names are the same colour when they match ignoring case, spaces and a closing "色" ("白" and "白色").</summary>
    public static bool Equivalent(string? a, string? b)
    {
        static string Key(string? name)
        {
            var key = string.Concat((name ?? "").Where(c => !char.IsWhiteSpace(c))).ToLowerInvariant();
            return key.Length > 1 && key.EndsWith('色') ? key[..^1] : key;
        }
        var left = Key(a);
        return left.Length > 0 && left == Key(b);
    }
}
