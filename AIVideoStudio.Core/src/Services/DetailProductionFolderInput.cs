namespace AIVideoStudio.Core.Services;

/// <summary>
/// What was read from one product folder: its files, the images (PDF pages included) with their
/// analysis copies, the text documents, and the files that could not be read. The fingerprint
/// changes whenever a file is added, removed or changed.
/// </summary>
public sealed record DetailProductionFolderInput(
    string Folder,
    IReadOnlyList<DetailProductionInputFile> Files,
    IReadOnlyList<DetailProductionInputImage> Images,
    IReadOnlyList<DetailProductionInputDocument> Documents,
    IReadOnlyList<string> Problems,
    string Fingerprint)
{
    public bool IsComplete => Problems.Count == 0;
}

public sealed record DetailProductionInputFile(string FileId, string RelativePath, string SourcePath, long Length, long LastWriteTicks);

public sealed record DetailProductionInputImage(string ImageId, string FileId, string SourcePath, string AnalysisPath)
{
    /// <summary>The file a page is laid out from: the original photo, or the rendered copy of a PDF page.</summary>
    public string ForLayout() =>
        DetailProductionFolderReader.ImageExtensions.Contains(Path.GetExtension(SourcePath)) ? SourcePath : AnalysisPath;
}

public sealed record DetailProductionInputDocument(string FileId, string RelativePath, string Text);
