/*
 * Lists every non-system file under the folder in ordinal order of relative path, numbers them f1,
 * f2 and so on, and hashes path, length and write time into a fingerprint. When that fingerprint
 * matches a previous read of the same folder whose analysis copies still exist, the previous input
 * is returned as it was. Otherwise photos and PDF pages go through the image preparer and get img
 * ids in order, and text documents are read. An unknown type or a failing file becomes a problem
 * instead of stopping the read.
 */
using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Reads a product folder (subfolders included) into a <see cref="DetailProductionFolderInput"/>:
/// photos get an analysis copy, PDF pages are rendered and treated as images, text documents are
/// read, and anything else is reported as a problem so the input counts as incomplete.
/// </summary>
public sealed class DetailProductionFolderReader(IDetailProductionImagePreparer images, IDetailProductionPdfPageReader pdfPages)
{
    /// <summary>
    /// DetailProductionInputImage.ForLayout also uses this set to tell a photo from a rendered PDF
    /// page.
    /// </summary>
    internal static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg", ".png", ".webp", ".bmp" };
    private static readonly HashSet<string> DocumentExtensions = new(StringComparer.OrdinalIgnoreCase) { ".txt", ".md", ".csv", ".json" };
    /// <summary>
    /// DetailProductionInputCombiner filters and re-adds this problem by exact text, so its wording
    /// is matched, not only shown.
    /// </summary>
    internal const string NoImagesProblem = "文件夹里没有可读取的商品图片。";
    /// <summary>
    /// Longer documents keep only their first 20000 characters.
    /// </summary>
    private const int MaxDocumentChars = 20000;

    /// <summary>
    /// Reads <paramref name="folder"/>, writing analysis copies under <paramref name="cacheDirectory"/>.
    /// When nothing changed since <paramref name="previous"/> and its copies still exist, it is returned as it is.
    /// </summary>
    public async Task<DetailProductionFolderInput> ReadAsync(string folder, string cacheDirectory, CancellationToken token,
        DetailProductionFolderInput? previous = null)
    {
        var root = Path.GetFullPath(folder);
        if (!Directory.Exists(root)) throw new DirectoryNotFoundException($"商品文件夹不存在：{root}");
        // The ordinal sort fixes the f-numbers. A new file that sorts earlier shifts every later
        // number.
        var files = Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
            .Where(path => !IsSystemFile(Path.GetFileName(path)))
            .Select(path => (Path: path, Relative: Path.GetRelativePath(root, path).Replace('\\', '/')))
            .OrderBy(entry => entry.Relative, StringComparer.Ordinal)
            .Select((entry, index) =>
            {
                var info = new FileInfo(entry.Path);
                return new DetailProductionInputFile($"f{index + 1}", entry.Relative, entry.Path, info.Length, info.LastWriteTimeUtc.Ticks);
            })
            .ToArray();
        // Only path, length and write time are hashed, not file contents.
        var fingerprint = Fingerprint(files);
        // The folder is compared case-insensitively. A reused input keeps its earlier problems and
        // cache paths.
        if (previous is not null && previous.Fingerprint == fingerprint && string.Equals(previous.Folder, root, StringComparison.OrdinalIgnoreCase)
            && previous.Images.All(image => File.Exists(image.AnalysisPath)))
            return previous;

        Directory.CreateDirectory(cacheDirectory);
        var inputImages = new List<DetailProductionInputImage>();
        var documents = new List<DetailProductionInputDocument>();
        var problems = new List<string>();
        foreach (var file in files)
        {
            token.ThrowIfCancellationRequested();
            var extension = Path.GetExtension(file.SourcePath);
            try
            {
                if (ImageExtensions.Contains(extension))
                {
                    // Numbering counts every image so far. A photo followed by a three-page PDF
                    // gives img1 through img4, and the three pages share one FileId and
                    // SourcePath.
                    var imageId = $"img{inputImages.Count + 1}";
                    var copy = await images.PrepareForAnalysisAsync(file.SourcePath, cacheDirectory, imageId, token);
                    inputImages.Add(new DetailProductionInputImage(imageId, file.FileId, file.SourcePath, copy));
                }
                else if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var page in await pdfPages.RenderPagesAsync(file.SourcePath, cacheDirectory, file.FileId, token))
                    {
                        var imageId = $"img{inputImages.Count + 1}";
                        var copy = await images.PrepareForAnalysisAsync(page, cacheDirectory, imageId, token);
                        inputImages.Add(new DetailProductionInputImage(imageId, file.FileId, file.SourcePath, copy));
                    }
                }
                else if (DocumentExtensions.Contains(extension))
                {
                    var text = await File.ReadAllTextAsync(file.SourcePath, token);
                    documents.Add(new DetailProductionInputDocument(file.FileId, file.RelativePath,
                        text.Length > MaxDocumentChars ? text[..MaxDocumentChars] : text));
                }
                else problems.Add($"{file.RelativePath}：不支持的文件类型");
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                // The file is recorded and the loop moves on, and PDF pages added before a failure
                // stay. Cancellation is excluded, so it still ends the read.
                problems.Add($"{file.RelativePath}：{error.Message}");
            }
        }
        // With no image, the input counts as incomplete even when every file was read.
        if (inputImages.Count == 0) problems.Add(NoImagesProblem);
        return new DetailProductionFolderInput(root, files, inputImages, documents, problems, fingerprint);
    }

    /// <summary>
    /// Dot-files, Thumbs.db and desktop.ini are neither listed, numbered nor fingerprinted.
    /// </summary>
    private static bool IsSystemFile(string name) =>
        name.StartsWith('.') || name.Equals("Thumbs.db", StringComparison.OrdinalIgnoreCase) || name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Lowercase hex SHA-256 of "relative|length|ticks" lines joined by newlines in file order.
    /// </summary>
    private static string Fingerprint(IEnumerable<DetailProductionInputFile> files) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n",
            files.Select(file => $"{file.RelativePath}|{file.Length}|{file.LastWriteTicks}")))));
}
