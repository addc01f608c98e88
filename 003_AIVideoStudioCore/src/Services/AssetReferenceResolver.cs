namespace AIVideoStudio.Core.Services;

/// <summary>Whether a task's input can be referenced by a later task: a local file that exists, or a web address.</summary>
public static class AssetReferenceResolver
{
    public static bool TryResolve(string input) =>
        !string.IsNullOrWhiteSpace(input) && (File.Exists(input)
            || Uri.TryCreate(input, UriKind.Absolute, out var url) && url.Scheme is "http" or "https");
}
