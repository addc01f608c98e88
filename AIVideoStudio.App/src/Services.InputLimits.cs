using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>What the video service takes as input: reference videos of up to 15 seconds (the composer trims to it).</summary>
    public static InputLimits ActiveInputLimits { get; } = new(15);

    public sealed record InputLimits(double VideoMaxSeconds)
    {
        /// <summary>The limits a probed file of that kind is checked against; images have no length limit.</summary>
        public MediaLimits For(MediaKind kind) => new(kind == MediaKind.Video ? VideoMaxSeconds : 0);
    }
}
