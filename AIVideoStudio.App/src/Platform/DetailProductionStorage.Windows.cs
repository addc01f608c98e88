/*
 * Windows implementations of two preparation steps that write into a caller-supplied cache
 * directory. The image preparer downscales a source image for analysis on a thread-pool thread.
 * The PDF reader renders each page of a document with 1 to 40 pages to a PNG file and returns the
 * file paths in page order.
 */
using AIVideoStudio.Core.Services;
using Windows.Data.Pdf;
using Windows.Storage;
using Windows.Storage.Streams;
namespace AIVideoStudio.App.Platform;
internal sealed class WindowsDetailProductionImagePreparer : IDetailProductionImagePreparer
{
    public Task<string> PrepareForAnalysisAsync(
        string sourcePath, string cacheDirectory, string imageId, CancellationToken token)
    {
        // Task.Run moves the synchronous compression off the caller's thread, and the token is
        // checked before and after it because PrepareForAnalysis is given no token.
        return Task.Run(() =>
        {
            token.ThrowIfCancellationRequested();
            var target = Path.Combine(cacheDirectory, imageId);
            var analyzable = ImageCompressor.PrepareForAnalysis(sourcePath, target, maxSide: 1280);
            token.ThrowIfCancellationRequested();
            // The path returned by the compressor is passed on as the result, not the target path
            // built above.
            return analyzable;
        }, token);
    }
}
internal sealed class WindowsDetailProductionPdfPageReader : IDetailProductionPdfPageReader
{
    public async Task<IReadOnlyList<string>> RenderPagesAsync(
        string pdfPath, string cacheDirectory, string fileId, CancellationToken token)
    {
        var file = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(pdfPath));
        var document = await PdfDocument.LoadFromFileAsync(file);
        // Documents with zero pages or more than 40 pages are rejected before any file is written.
        if (document.PageCount is < 1 or > 40)
            throw new InvalidDataException(
                $"PDF 页数必须为1–40页，当前{document.PageCount}页。");
        var folder = await StorageFolder.GetFolderFromPathAsync(Path.GetFullPath(cacheDirectory));
        var paths = new List<string>((int)document.PageCount);
        for (uint index = 0; index < document.PageCount; index++)
        {
            // Cancellation is checked once per page, so pages that were already rendered stay in
            // the cache.
            token.ThrowIfCancellationRequested();
            using var page = document.GetPage(index);
            var rendered = await folder.CreateFileAsync(
                $"{fileId}-pdf-page-{index + 1:000}.png", CreationCollisionOption.ReplaceExisting);
            using (var stream = await rendered.OpenAsync(FileAccessMode.ReadWrite))
            {
                // The width is 1.5 times the page width, rounded and clamped to 1..1800. For
                // example, a 612-wide page renders at 918, while a 1400-wide page would give 2100
                // and is capped at 1800.
                var width = (uint)Math.Clamp(Math.Round(page.Size.Width * 1.5), 1, 1800);
                await page.RenderToStreamAsync(stream, new PdfPageRenderOptions { DestinationWidth = width });
                await stream.FlushAsync();
            }
            // The stream is disposed before this check, so the file length reflects flushed data.
            // An empty file counts as a failed render.
            if (new FileInfo(rendered.Path).Length <= 0)
                throw new InvalidDataException($"PDF第{index + 1}页没有生成可读取的图像。");
            paths.Add(rendered.Path);
        }
        return paths;
    }
}
