using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>The media files a batch run works on; when the run ends, what was kept in memory for them is let go.</summary>
internal static class MediaImportScope
{
    public static void ReleaseMedia(IEnumerable<string> paths) => ImagePreviewFactory.Forget(paths);
}
