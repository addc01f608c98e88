using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>The photo settings a catalog photo batch takes once, so every job of the batch shoots with the same ones.</summary>
public sealed record CatalogPhotoBatchSettings
{
    public PhotoCaptureMode CaptureMode { get; init; }
    public PhotographySettings.PhotoOptions Photo { get; init; } = new();

    /// <summary>Writes the batch's capture mode into <paramref name="job"/>, and whether each reference brings its own person.</summary>
    public void Apply(JobRecord job)
    {
        job.PhotoCaptureMode = CaptureMode;
        job.ImageIdentityPerReference = Photo.IdentitySource == ModelPhotoIdentitySource.PerReference;
    }
}
