namespace AIVideoStudio.Core.Services;

/// <summary>
/// Asks the primary source first and the fallback (the bundled ffmpeg) when the primary fails:
/// a length of 0, or an exception. Without a fallback the primary's answer or error stands.
/// </summary>
public class FallbackVideoFrames : IVideoFrameSource
{
    private readonly IVideoFrameSource _primary;
    private readonly IVideoFrameSource? _fallback;
    private readonly Action<string> _log;

    public FallbackVideoFrames(IVideoFrameSource primary, IVideoFrameSource? fallback, Action<string> log)
    {
        _primary = primary;
        _fallback = fallback;
        _log = log;
    }

    public double GetDurationSeconds(string videoPath)
    {
        double seconds;
        try
        {
            seconds = _primary.GetDurationSeconds(videoPath);
        }
        catch (Exception ex) when (_fallback is not null)
        {
            _log("系统解码读取时长失败，改用 ffmpeg：" + ex.Message);
            seconds = 0;
        }
        // A duration of 0 or less also counts as failure. Without a fallback the primary's value
        // is returned as is.
        return seconds > 0 || _fallback is null ? seconds : _fallback.GetDurationSeconds(videoPath);
    }

    public (int Width, int Height) GetFrameSize(string videoPath)
    {
        try
        {
            // Only an exception falls back here; the primary's size is never checked.
            return _primary.GetFrameSize(videoPath);
        }
        catch (Exception ex) when (_fallback is not null)
        {
            _log("系统解码读取视频尺寸失败，改用 ffmpeg：" + ex.Message);
            return _fallback.GetFrameSize(videoPath);
        }
    }

    public async Task<IReadOnlyList<string>> ExtractAsync(
        string videoPath,
        string outputDirectory,
        IReadOnlyList<double> seconds,
        CancellationToken cancellationToken)
    {
        try
        {
            return await _primary.ExtractAsync(videoPath, outputDirectory, seconds, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (_fallback is not null && ex is not OperationCanceledException)
        {
            _log("系统解码抽帧失败，改用 ffmpeg：" + ex.Message);
            // The fallback writes into the same folder, so anything the primary left there stays.
            return await _fallback.ExtractAsync(videoPath, outputDirectory, seconds, cancellationToken).ConfigureAwait(false);
        }
    }
}
