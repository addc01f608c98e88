namespace AIVideoStudio.Core.Services;

/// <summary>Length of an audio or video file for display.</summary>
public static class MediaFileProbe
{
    /// <summary>Null when the length cannot be read.</summary>
    public static double? GetDurationSeconds(string path)
    {
        try
        {
            var seconds = MediaProbe.Probe(path).DurationSeconds;
            return seconds > 0 ? seconds : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Minutes and seconds, e.g. "03:07".</summary>
    public static string FormatDuration(TimeSpan value) => $"{(int)value.TotalMinutes:00}:{value.Seconds:00}";
}
