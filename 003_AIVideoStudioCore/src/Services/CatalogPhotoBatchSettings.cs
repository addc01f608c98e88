namespace AIVideoStudio.Core.Services;

/// <summary>The photo settings a catalog photo batch takes once, so every job of the batch shoots with the same ones.</summary>
public sealed record CatalogPhotoBatchSettings
{
    public PhotoCaptureMode CaptureMode { get; init; }
    public PhotographySettings.PhotoOptions Photo { get; init; } = new();
}
