/*
 * Carries the capture mode, style reference and photo options a shoot starts from;
 * PhotoOptions.Apply moves the options into a JobRecord, one job field per property, together with
 * the product-photo index the caller passes.
 */
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>The settings one photo shoot is prepared with.</summary>
public sealed class PhotographySettings
{
    public PhotoCaptureMode CaptureMode { get; init; }
    public PhotoStyleReference? Style { get; init; }
    /// <summary>
    /// Defaults to a new PhotoOptions, so Photo is not null unless an initializer sets it to null.
    /// </summary>
    public PhotoOptions Photo { get; init; } = new();

    public sealed record PhotoOptions
    {
        /// <summary>
        /// Without an initializer, a shoot asks for one image at 2K resolution.
        /// </summary>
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

        /// <summary>Writes these options into <paramref name="job"/>; <paramref name="outfitIdentityIndex"/> is the product photo the person is taken from.</summary>
        public void Apply(JobRecord job, int outfitIdentityIndex)
        {
            job.ImageGenerationCount = Count;
            job.ImageIdentitySource = IdentitySource;
            job.AppearanceImagePath = AppearancePath;
            job.AspectRatioOverride = AspectRatio;
            job.ImageResolution = Resolution;
            job.ImageReplicatePose = Replicate;
            job.ImageAccessorySource = AccessorySource;
            // The job gets its own copy, so toggling the shared finish settings later leaves a
            // queued job unchanged; a null PhotoFinish stays null.
            job.PhotoFinish = PhotoFinish?.Snapshot();
            job.ImageOutfitIdentityIndex = outfitIdentityIndex;
        }
    }
}
