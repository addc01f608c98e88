namespace AIVideoStudio.Core.Services;

/// <summary>A file of an exported detail page: a slice ("DETAIL"), the long preview ("PREVIEW"), a main image ("MAIN"), the facts ("FACTS") or the archive ("ARCHIVE").</summary>
public sealed record LocalDetailOutputFile(string Filename, string Path, int? Width, int? Height, string Category)
{
    public static implicit operator string(LocalDetailOutputFile file) => file.Path;
}
