namespace AIVideoStudio.Core.Services;

/// <summary>How many result thumbnails a history row shows inline.</summary>
public static class HistoryInlinePreviews
{
    private const int MaxImages = 4;

    public static int VisibleCount(bool isVideo, int outputs) => Math.Min(isVideo ? 1 : MaxImages, outputs);
}
