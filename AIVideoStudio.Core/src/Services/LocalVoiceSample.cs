using System.Globalization;
using System.Text.RegularExpressions;

namespace AIVideoStudio.Core.Services;

/// <summary>A voice sample cut from a local audio or video file, as mono WAV; only this audio is ever uploaded.</summary>
public sealed record LocalVoiceSample(string Path, double DurationSeconds)
{
    public const double MinimumSeconds = 5;
    public const double MaximumSeconds = 60;

    /// <summary>The files a voice sample can be taken from.</summary>
    public static readonly string[] Extensions = [".wav", ".mp3", ".m4a", ".ogg", ".oga", ".flac", ".aac", ".amr", ".mp4", ".mov", ".mkv", ".webm"];

    /// <summary>
    /// Cuts <paramref name="seconds"/> (5 to 60) from <paramref name="startSeconds"/> into
    /// <paramref name="directory"/>. Throws <see cref="ArgumentException"/> when the result is
    /// shorter than 5 s or silent.
    /// </summary>
    public static async Task<LocalVoiceSample> PrepareAsync(string source, string directory, double startSeconds = 0,
        double seconds = 15, CancellationToken cancellationToken = default)
    {
        var ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法提取声音样本。");
        if (!File.Exists(source)) throw new FileNotFoundException("素材文件不存在。", source);
        if (!Extensions.Contains(System.IO.Path.GetExtension(source).ToLowerInvariant()))
            throw new ArgumentException("不支持这种文件格式。");
        Directory.CreateDirectory(directory);
        var target = System.IO.Path.Combine(directory, "voice-sample-" + Guid.NewGuid().ToString("N")[..8] + ".wav");
        var length = Math.Clamp(seconds, MinimumSeconds, MaximumSeconds);
        var run = await BundledFfmpeg.RunAsync(ffmpeg,
        [
            "-y", "-hide_banner", "-ss", Math.Max(0, startSeconds).ToString("0.###", CultureInfo.InvariantCulture), "-i", source,
            "-t", length.ToString("0.###", CultureInfo.InvariantCulture), "-vn", "-ac", "1", "-ar", "24000", "-c:a", "pcm_s16le",
            "-af", "volumedetect", target
        ], cancellationToken);
        if (!run.Started || run.ExitCode != 0 || !File.Exists(target))
            throw new ArgumentException("提取失败：文件里没有可读的声音。");
        if (!ReferenceAudio.TryMeasure(target, out var duration, out _) || duration < MinimumSeconds - 0.05)
        {
            File.Delete(target);
            throw new ArgumentException($"声音样本不足 {MinimumSeconds:0} 秒，请换一段更长的说话。");
        }
        var peak = Regex.Match(run.Output, @"max_volume: (-?[\d.]+|-inf) dB");
        if (peak.Success && (peak.Groups[1].Value == "-inf" || double.Parse(peak.Groups[1].Value, CultureInfo.InvariantCulture) < -60))
        {
            File.Delete(target);
            throw new ArgumentException("这段声音几乎是静音，请换一段清晰说话的片段。");
        }
        return new LocalVoiceSample(target, duration);
    }
}
