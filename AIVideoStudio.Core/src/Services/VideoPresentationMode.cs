namespace AIVideoStudio.Core.Services;

/// <summary>How a generated video is shown and joined.</summary>
public static class VideoPresentationMode
{
    /// <summary>One segment of a long video, joined to the others in order.</summary>
    public const string LongContinuous = "long_continuous";
}
