// Stand-in for the TV link, the device a video batch's results are cast to (Services.TvLinkService,
// and the page's ActiveOtherSurface): no such device can be linked here, so there is never a linked
// surface, and a result shown to it is only written to the log.
namespace AIVideoStudio.App;

/// <summary>A linked screen a batch's results are cast to; <see cref="IsCurrent"/> while it is still linked.</summary>
public interface ICastSurface
{
    bool IsCurrent { get; }
    void ReplaceMedia(string? path);
}

public static partial class Services
{
    public static class TvLinkService
    {
        /// <summary>The linked screen, if any; none can be linked in this build.</summary>
        public static ICastSurface? Surface => null;

        public static void ShowResult(int currentBatchItem) => Logger.Write($"投屏：第 {currentBatchItem} 套成片。");
    }
}
