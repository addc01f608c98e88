namespace AIVideoStudio.Core.Services;

/// <summary>Takes the parts of a finished video that a continuation is made from, with ffmpeg, on this machine.</summary>
public static class LocalVideoEndFrame
{
    private const string TailSeconds = "5";
    private const string ReferenceSeconds = "15";

    /// <summary>The video's last frame as a JPEG.</summary>
    public static Task<string> ExtractAsync(string videoPath, string directory, CancellationToken cancellationToken) =>
        RunAsync(videoPath, directory, "end-frame.jpg", ["-sseof", "-1", "-i", videoPath, "-update", "1", "-q:v", "2"], cancellationToken);

    /// <summary>The video's last seconds, the motion the continuation picks up.</summary>
    public static Task<string> ExtractTailAsync(string videoPath, string directory, CancellationToken cancellationToken) =>
        RunAsync(videoPath, directory, "tail.mp4", ["-sseof", "-" + TailSeconds, "-i", videoPath, "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac"], cancellationToken);

    /// <summary>The video's first seconds, the most a reference video may run.</summary>
    public static Task<string> PrepareReferenceAsync(string videoPath, string directory, CancellationToken cancellationToken) =>
        RunAsync(videoPath, directory, "reference.mp4", ["-i", videoPath, "-t", ReferenceSeconds, "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac"], cancellationToken);

    private static async Task<string> RunAsync(string videoPath, string directory, string name, string[] arguments, CancellationToken cancellationToken)
    {
        var ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法处理视频。");
        if (!File.Exists(videoPath)) throw new FileNotFoundException("视频文件不存在。", videoPath);
        var folder = Path.Combine(directory, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var target = Path.Combine(folder, name);
        var run = await BundledFfmpeg.RunAsync(ffmpeg, ["-y", "-hide_banner", "-loglevel", "error", .. arguments, target], cancellationToken);
        if (!run.Started || run.ExitCode != 0 || !File.Exists(target))
            throw new InvalidOperationException("视频处理失败：" + run.Output.Trim());
        return target;
    }
}
