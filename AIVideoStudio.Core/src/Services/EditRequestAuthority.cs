namespace AIVideoStudio.Core.Services;

/// <summary>An edit started for one item is applied only while that item is still the one open.</summary>
public static class EditRequestAuthority
{
    public static bool Accepts(string? current, string requested) =>
        !string.IsNullOrEmpty(current) && string.Equals(current, requested, StringComparison.Ordinal);
}
