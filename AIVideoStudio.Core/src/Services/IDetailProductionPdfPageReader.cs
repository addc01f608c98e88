namespace AIVideoStudio.Core.Services;

/// <summary>Renders the pages of a product PDF to images.</summary>
public interface IDetailProductionPdfPageReader
{
    /// <summary>One image per page, written under <paramref name="cacheDirectory"/>, in page order.</summary>
    Task<IReadOnlyList<string>> RenderPagesAsync(string pdfPath, string cacheDirectory, string fileId, CancellationToken token);
}
