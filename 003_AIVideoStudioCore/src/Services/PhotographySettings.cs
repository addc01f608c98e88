using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>The settings one photo shoot is prepared with.</summary>
public sealed class PhotographySettings
{
    public PhotoCaptureMode CaptureMode { get; init; }
    public PhotoStyleReference? Style { get; init; }
    public PhotoOptions Photo { get; init; } = new();

    public sealed record PhotoOptions
    {
        public int Count { get; init; } = 1;
        public ModelPhotoIdentitySource IdentitySource { get; init; }
        public string? AppearancePath { get; init; }
        public string? AspectRatio { get; init; }
        public string Resolution { get; init; } = "2K";
        public bool Replicate { get; init; }
        public string? AccessorySource { get; init; }
        public PhotoFinishSettings? PhotoFinish { get; init; }
        public int PhotoCreativeVersion { get; init; }
        public bool IsClientShoot { get; init; }
    }
}
