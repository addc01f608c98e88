/*
 * Decides whether a reference video can go up as picked or needs a staged copy. It probes the
 * duration, asks for compatibility reasons and checks the repair mode, and returns the source
 * itself when none applies. Otherwise one ffmpeg run writes a staging file named by source hash,
 * trim length and repair flag, so the same inputs reuse it. The returned hash and duration
 * describe the returned file.
 */
using System.Globalization;
using System.Security.Cryptography;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Makes the copy of a reference video that is uploaded: cut to the allowed length, re-encoded as
/// H.264/AAC MP4 when its form is not accepted, timestamps rewritten when asked. The original is
/// never changed; the same source and settings reuse the earlier copy.
/// </summary>
public static class ReferenceVideoPreparation
{
    public sealed record Prepared(string Path, string Sha256, double DurationSeconds);

    public static async Task<Prepared> PrepareAsync(string path, string stagingRoot, double maximumSeconds,
        VideoTimestampRepairMode repairMode, Action<string>? logger)
    {
        var ffmpeg = BundledFfmpeg.Locate() ?? throw new InvalidOperationException("客户端缺少随包 ffmpeg，无法准备参考视频。");
        var source = System.IO.Path.GetFullPath(path);
        var seconds = MediaProbe.Probe(ffmpeg, source).DurationSeconds;
        // A maximum of 0 turns trimming off. There is half a second of slack: with a 15 s maximum,
        // 15.4 s stays whole and 15.6 s is cut.
        var trim = maximumSeconds > 0 && seconds > maximumSeconds + 0.5;
        var compatibility = ReferenceVideoCompatibility.Inspect(source);
        var repair = repairMode == VideoTimestampRepairMode.Auto;
        if (!trim && !compatibility.NeedsNormalization && !repair)
            return new Prepared(source, Sha256Of(source), seconds);

        // For a 15 s trim without repair the key is the first 16 hex digits of the hash plus
        // "-15-n". Untrimmed with repair it ends "-0-r".
        var key = Sha256Of(source)[..16] + $"-{(trim ? maximumSeconds : 0):0.###}-{(repair ? "r" : "n")}";
        var target = System.IO.Path.Combine(stagingRoot, key + ".mp4");
        if (!File.Exists(target))
        {
            Directory.CreateDirectory(stagingRoot);
            var arguments = new List<string> { "-y", "-hide_banner", "-loglevel", "error" };
            // +genpts makes ffmpeg generate missing presentation timestamps; it must come before
            // -i to apply to the input.
            if (repair) arguments.AddRange(["-fflags", "+genpts"]);
            arguments.AddRange(["-i", source]);
            if (trim) arguments.AddRange(["-t", maximumSeconds.ToString("0.###", CultureInfo.InvariantCulture)]);
            // When only trimming or repair is needed, streams are copied without re-encoding.
            arguments.AddRange(compatibility.NeedsNormalization
                ? ["-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac", "-profile:a", "aac_low"]
                : ["-c", "copy"]);
            arguments.AddRange(["-avoid_negative_ts", "make_zero", "-movflags", "+faststart"]);
            // Writing to a .part file and moving it afterwards keeps a failed run from leaving a
            // target that later calls would reuse.
            var partial = target + ".part.mp4";
            arguments.Add(partial);
            // The run takes no cancellation, so a started preparation always finishes or fails.
            var run = await BundledFfmpeg.RunAsync(ffmpeg, arguments, CancellationToken.None);
            if (!run.Started || run.ExitCode != 0 || !File.Exists(partial))
            {
                File.Delete(partial);
                throw new InvalidOperationException("参考视频准备失败：" + run.Output.Trim());
            }
            File.Move(partial, target, overwrite: true);
            logger?.Invoke($"参考视频已准备：{System.IO.Path.GetFileName(source)} → {System.IO.Path.GetFileName(target)}"
                + (compatibility.NeedsNormalization ? "（" + string.Join("、", compatibility.Reasons) + "）" : ""));
        }
        return new Prepared(target, Sha256Of(target), MediaProbe.Probe(ffmpeg, target).DurationSeconds);
    }

    private static string Sha256Of(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}
