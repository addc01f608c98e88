namespace AIVideoStudio.Core.Services;

/// <summary>A detail page exported to its output folder: all its files, the slices in page order, the main images, the archive and the facts JSON.</summary>
public sealed record LocalDetailOutputResult(
    string OutputDirectory,
    IReadOnlyList<LocalDetailOutputFile> Files,
    IReadOnlyList<LocalDetailOutputFile> DetailImages,
    IReadOnlyList<LocalDetailOutputFile> MainImages,
    string Archive,
    string FactsPath);
