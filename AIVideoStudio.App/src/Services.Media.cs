using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>Video length and frames for the whole app; set once by <see cref="Configure"/> at start.</summary>
    public static IVideoFrameSource VideoFrames { get; private set; } = null!;

    /// <summary>Hands the platform's video decoder and face locator to the services that use them.</summary>
    public static void Configure(IVideoFrameSource videoFrames, IFaceBoxLocator faces)
    {
        VideoFrames = videoFrames;
        HeadCrop.Faces = faces;
    }
}
