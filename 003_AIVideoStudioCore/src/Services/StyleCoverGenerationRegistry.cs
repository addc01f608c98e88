namespace AIVideoStudio.Core.Services;

/// <summary>The cover generations under way in this run of the app, by style, so a page opened again finds them.</summary>
public static class StyleCoverGenerationRegistry
{
    private static readonly Dictionary<string, Task<string>> Running = new(StringComparer.Ordinal);

    /// <summary>The style's generation still under way; null when none is.</summary>
    public static Task<string>? For(string styleId)
    {
        lock (Running) return Running.TryGetValue(styleId, out var task) && !task.IsCompleted ? task : null;
    }

    /// <summary>Starts the style's generation unless one is under way, which is returned instead.</summary>
    public static Task<string> Run(string styleId, Func<Task<string>> generate)
    {
        lock (Running)
        {
            if (Running.TryGetValue(styleId, out var current) && !current.IsCompleted) return current;
            return Running[styleId] = generate();
        }
    }
}
