namespace AIVideoStudio.Core.Services;

/// <summary>The inputs a video workflow is priced and created with.</summary>
public static class VideoWorkflowInputs
{
    /// <summary>One generation makes at most this many seconds.</summary>
    public const int MaxOutputSeconds = 15;

    /// <summary>
    /// Whole seconds to generate: the source's length rounded up, between <paramref name="minimum"/>
    /// and 15; <paramref name="fallback"/> when the length is unknown or the mode extends a video.
    /// </summary>
    public static int OutputSeconds(string mode, double durationSeconds, int fallback, int minimum)
    {
        if (mode == "extend" || !(durationSeconds > 0)) return fallback;
        return Math.Clamp((int)Math.Ceiling(durationSeconds - 0.001), minimum, MaxOutputSeconds);
    }
}
