namespace AIVideoStudio.Shared;

/// <summary>The names tasks are shown and referred to by.</summary>
public static class TaskDisplayName
{
    /// <summary>The profile's name, or <paramref name="fallback"/> when it has none.</summary>
    public static string Compose(string? profileName, string fallback) =>
        string.IsNullOrWhiteSpace(profileName) ? fallback : profileName.Trim();

    /// <summary>The name with its job id, so two jobs with one name are told apart.</summary>
    public static string QualifyResolvedReference(string displayName, string jobId) => $"{displayName}#{jobId}";
}
