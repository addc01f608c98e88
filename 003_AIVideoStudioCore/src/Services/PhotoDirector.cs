namespace AIVideoStudio.Core.Services;

public static class PhotoDirector
{
    /// <summary>The length in seconds of an audio or video file, read with ffprobe off the caller's thread.</summary>
    public static Task<double> MediaDurationAsync(string path) => Task.Run(() => MediaProbe.Probe(path).DurationSeconds);
}
