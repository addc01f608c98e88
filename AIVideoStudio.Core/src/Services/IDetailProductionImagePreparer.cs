namespace AIVideoStudio.Core.Services;

/// <summary>Makes the small copy of a product image that is sent for analysis.</summary>
public interface IDetailProductionImagePreparer
{
    /// <summary>The analysis copy of <paramref name="sourcePath"/>, written under <paramref name="cacheDirectory"/>.</summary>
    Task<string> PrepareForAnalysisAsync(string sourcePath, string cacheDirectory, string imageId, CancellationToken token);
}
