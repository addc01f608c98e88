namespace AIVideoStudio.Core.Services;

/// <summary>What a renderer job wrote: its files, and the full path of the first.</summary>
public sealed record RendererOutput(IReadOnlyList<RendererFile> Filenames, string FullName);

public sealed record RendererFile(int Index, string Subfolder, string Type, string Filename);

public static class RendererRuns
{
    /// <summary>The first picture of a run, or null when it made none.</summary>
    public static async Task<string?> FirstPath(this Task<RendererOutput?> run) => (await run)?.FullName;
}
