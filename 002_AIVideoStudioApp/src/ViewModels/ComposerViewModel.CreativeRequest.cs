using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

public partial class ComposerViewModel
{
    /// <summary>The shot context of one reference-batch job: the composer's framing choices, then what <paramref name="fill"/> sets for the job.</summary>
    public PhotoCreativeRequest CaptureCreativeRequest(Action<PhotoCreativeRequest> fill)
    {
        var request = new PhotoCreativeRequest
        {
            AspectRatio = ImageAspectRatioValue, ShotMix = PhotoShotMix, ShotHeight = PhotoShotHeight, ShotWalk = PhotoShotWalk,
            DirectorMode = UseImageDirectorMode,
        };
        fill(request);
        return request;
    }
}
