namespace AIVideoStudio.Core.Services;

/// <summary>Reads a video's length and size and saves frames at given times as JPEG files.</summary>
public interface IVideoFrameSource
{
    /// <summary>0 when the length cannot be read.</summary>
    double GetDurationSeconds(string videoPath);

    (int Width, int Height) GetFrameSize(string videoPath);

    /// <summary>Times outside the video are skipped, so the result can be shorter than <paramref name="seconds"/>.</summary>
    Task<IReadOnlyList<string>> ExtractAsync(
        string videoPath,
        string outputDirectory,
        IReadOnlyList<double> seconds,
        CancellationToken cancellationToken);
}
