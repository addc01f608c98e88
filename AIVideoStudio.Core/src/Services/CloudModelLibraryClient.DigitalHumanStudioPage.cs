namespace AIVideoStudio.Core.Services;

public sealed partial class CloudModelLibraryClient
{
    /// <summary>The face photo a digital human was made from; the cloud names no hash for it, so it is fetched every time.</summary>
    public Task<string> SourcePhotoAsync(LibraryModel model, CancellationToken cancellationToken = default) =>
        Download(model, "source", "source", null, null, cancellationToken);
}
