namespace AIVideoStudio.Core.Services;

/// <summary>A video's length, read off the calling thread.</summary>
public static class VideoProbe
{
    public sealed record Info(double Seconds)
    {
        public bool HasDuration => Seconds > 0;
    }

    /// <summary>A file whose length cannot be read gives an Info without duration.</summary>
    public static Task<Info> GetInfoAsync(string path) =>
        Task.Run(() => new Info(MediaFileProbe.GetDurationSeconds(path) ?? 0));
}
