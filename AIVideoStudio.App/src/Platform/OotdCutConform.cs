/*
 * Checks whether a generated video really cuts where the prompt's cut table says, and re-times it
 * with ffmpeg when it does not. ConformAsync parses the table, asks DetectAsync for scene-change
 * times and compares them with MaxDrift. It then refuses any segment that would need too much
 * stretching or trimming, and has TryConformAsync write a re-encoded copy beside the source. That
 * copy is detected again and replaces the original only when its cut count matches and the drift
 * is small enough. Every other outcome deletes the copy and leaves the source file as it was.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

/// <summary>
/// 生成为视频模型写切点表，模型并不会稳定执行。
/// 出片以后用 ffmpeg 的 scene 检测查真实切点，和切点表对比，必要时反解变速后重新编码收口。
/// 找得到、对得齐才动文件，任何一步没把握就保留原片。
/// </summary>
public static class OotdCutConform
{
    /// <summary>
    /// Scene-score thresholds tried in this order by DetectAsync. The first one whose cut count
    /// matches the table is used, so the order matters when several would match.
    /// </summary>
    static readonly double[] Thresholds = { 0.25, 0.20, 0.30, 0.16 };

    /// <summary>
    /// Before and After hold detected cut times in seconds. The MaxDrift values are the largest
    /// absolute gap to the target cuts, rounded to milliseconds.
    /// </summary>
    public sealed record Result(bool Applied, string Message, IReadOnlyList<double> Before, IReadOnlyList<double> After, double MaxDriftBefore, double MaxDriftAfter);

    /// <summary>
    /// Ok is true only when the number of detected cuts equals the expected count; Message explains
    /// a mismatch.
    /// </summary>
    sealed record Detection(bool Ok, double Duration, double[] Cuts, bool HasAudio, string Message);

    public static async Task<Result> ConformAsync(string videoPath, string prompt, Action<string>? log, CancellationToken cancellationToken, bool force = false)
    {
        // Shared base for early exits: not applied, no cuts, zero drift. Each return overrides
        // only the fields it actually knows.
        var empty = new Result(false, "", Array.Empty<double>(), Array.Empty<double>(), 0, 0);
        if (!File.Exists(videoPath))
        {
            return empty with { Message = "成片不存在。" };
        }

        var targets = ParseTargets(prompt);
        if (targets == null || targets.Count < 2)
        {
            return empty with { Message = "提示词里没有可用的切点表。" };
        }

        var ffmpeg = BundledFfmpeg.Locate();
        if (string.IsNullOrWhiteSpace(ffmpeg) || !File.Exists(ffmpeg))
        {
            return empty with { Message = "找不到随包 ffmpeg，跳过切点对齐。" };
        }

        // The table's last value is the total length and the values before it are cut times, so
        // '2.5/5/8' gives cuts 2.5 and 5 in an 8 s clip.
        var targetCuts = targets.Take(targets.Count - 1).ToArray();
        var targetDuration = targets[^1];
        if (targetCuts.Length == 0)
        {
            return empty with { Message = "只有一镜，不需要对齐。" };
        }

        var first = await DetectAsync(ffmpeg, videoPath, targetCuts.Length, cancellationToken).ConfigureAwait(false);
        if (!first.Ok)
        {
            return empty with { Message = first.Message };
        }

        var actualCuts = first.Cuts;
        // Falls back to the target length when the probe output had no Duration line.
        var actualDuration = first.Duration > 0 ? first.Duration : targetDuration;
        var before = MaxDrift(actualCuts, targetCuts);
        // A drift of 0.15 s or less counts as already aligned; force skips this early return and
        // re-times anyway.
        if (before <= 0.15 && !force)
        {
            return new Result(false, $"切点已经对齐（最大误差 {before:0.00}s）。", actualCuts, actualCuts, before, before);
        }

        // 每段实测边界：[0, c1, c2, ..., end]
        var oldBounds = new[] { 0.0 }.Concat(actualCuts).Append(actualDuration).ToArray();
        // Both arrays have one entry more than the cut list, so segment i runs old [i, i+1] and is
        // mapped onto new [i, i+1].
        var newBounds = new[] { 0.0 }.Concat(targetCuts).Append(targetDuration).ToArray();

        // 单段变速太狠就不动他，宁可保留原样。
        var last = oldBounds.Length - 2;
        for (var i = 0; i < oldBounds.Length - 1; i++)
        {
            var actualLen = oldBounds[i + 1] - oldBounds[i];
            var targetLen = newBounds[i + 1] - newBounds[i];
            if (actualLen < 0.35 || targetLen < 0.35)
            {
                return empty with { Message = $"第 {i + 1} 段太短（{actualLen:0.00}s → {targetLen:0.00}s），不对齐。" };
            }

            // The final segment may be slowed further. A 1.2 s segment aiming for 2.0 s has ratio
            // 0.6, so it is refused in the middle but allowed as the last segment.
            var limit = i == last ? 0.55 : 0.70;
            // 要拉长时，实际比目标短太多，拉长会明显变慢。
            if (targetLen > actualLen && actualLen / targetLen < limit)
            {
                return empty with
                {
                    Message = $"第 {i + 1} 段要拉长 {actualLen:0.00}s → {targetLen:0.00}s，超过允许的变速范围，不硬拉。",
                    Before = actualCuts,
                    MaxDriftBefore = before
                };
            }

            // 要裁短时，实际太长说明模型没按时收口，硬裁会切在动作中间。
            if (targetLen < actualLen && targetLen / actualLen < 0.45)
            {
                return empty with
                {
                    Message = $"第 {i + 1} 段要裁掉一半以上（{actualLen:0.00}s → {targetLen:0.00}s），不硬裁。",
                    Before = actualCuts,
                    MaxDriftBefore = before
                };
            }
        }

        // The copy is written beside the source and is moved over it only after passing every
        // later check.
        var temp = videoPath + ".conform.mp4";
        var applied = await TryConformAsync(ffmpeg, videoPath, temp, oldBounds, newBounds, first.HasAudio, cancellationToken)
            .ConfigureAwait(false);
        // 有些视频流有、音频流没有，ffmpeg 会直接失败，去了音频再试一次。
        if (!applied && first.HasAudio)
        {
            applied = await TryConformAsync(ffmpeg, videoPath, temp, oldBounds, newBounds, withAudio: false, cancellationToken)
                .ConfigureAwait(false);
        }

        if (!applied)
        {
            TryDelete(temp);
            return empty with { Message = "ffmpeg 对齐失败，保留原片。", Before = actualCuts, MaxDriftBefore = before };
        }

        // 对齐后再检测一次：切点数必须一致，否则说明变速把镜头拆坏了。
        var second = await DetectAsync(ffmpeg, temp, targetCuts.Length, cancellationToken).ConfigureAwait(false);
        if (!second.Ok)
        {
            TryDelete(temp);
            return empty with
            {
                Message = "对齐后镜头数/切点检测不稳定，保留原片：" + second.Message,
                Before = actualCuts,
                MaxDriftBefore = before
            };
        }

        var after = MaxDrift(second.Cuts, targetCuts);
        // The re-timed file is accepted with up to 0.35 s of drift, which is looser than the 0.15
        // s that counted as aligned before.
        if (after > 0.35)
        {
            TryDelete(temp);
            return new Result(false, $"对齐后仍有 {after:0.00}s 误差，保留原片。", actualCuts, second.Cuts, before, after);
        }

        // This is the only path that touches the original, and overwrite replaces it with the
        // checked copy.
        File.Move(temp, videoPath, overwrite: true);
        log?.Invoke($"视频：切点已对齐，最大误差 {before:0.00}s → {after:0.00}s。");
        return new Result(true, $"切点对齐：{before:0.00}s → {after:0.00}s。", actualCuts, second.Cuts, before, after);
    }

    /// <summary>
    /// Builds one filter_complex in which each segment is trimmed from the source and then either
    /// cut down or slowed to its target length. All segments are then concatenated and re-encoded
    /// to temp. Returns true only when ffmpeg started, exited with 0 and left a file larger than
    /// 100,000 bytes.
    /// </summary>
    static async Task<bool> TryConformAsync(
        string ffmpeg, string source, string temp, IReadOnlyList<double> oldBounds, IReadOnlyList<double> newBounds,
        bool withAudio, CancellationToken cancellationToken)
    {
        var parts = new List<string>();
        var concat = new StringBuilder();
        for (var i = 0; i < oldBounds.Count - 1; i++)
        {
            var actualLen = oldBounds[i + 1] - oldBounds[i];
            var targetLen = newBounds[i + 1] - newBounds[i];
            var from = oldBounds[i];
            var to = oldBounds[i + 1];
            var speed = 1.0;
            if (targetLen < actualLen)
            {
                // 要裁短：首段裁尾，末段裁头，中间段两头各裁一半。
                var extra = actualLen - targetLen;
                if (i == 0)
                {
                    to = from + targetLen;
                }
                else if (i == oldBounds.Count - 2)
                {
                    from = to - targetLen;
                }
                else
                {
                    // Middle example: a 3.0 s segment aiming for 2.4 s has extra 0.6, so 0.3 s is
                    // removed from each end.
                    from = oldBounds[i] + extra / 2;
                    to = from + targetLen;
                }
            }
            else
            {
                // Here targetLen is at least actualLen, so speed is at most 1. For 1.6 s to 2.0 s
                // the speed is 0.8, and setpts=PTS/0.8 plus atempo=0.8 make the segment last 2.0
                // s. Speeds of 0.999 and above add no filter.
                speed = actualLen / targetLen;
            }

            parts.Add($"[0:v]trim=start={Num(from)}:end={Num(to)}," +
                      $"setpts=PTS-STARTPTS{(speed < 0.999 ? ",setpts=PTS/" + Num(speed) : "")}[v{i}]");
            if (withAudio)
            {
                parts.Add($"[0:a]atrim=start={Num(from)}:end={Num(to)}," +
                          $"asetpts=PTS-STARTPTS{(speed < 0.999 ? ",atempo=" + Num(speed) : "")}[a{i}]");
            }

            concat.Append($"[v{i}]");
            if (withAudio)
            {
                concat.Append($"[a{i}]");
            }
        }

        // concat takes its inputs in segment order, with video before audio for each segment, and
        // this has to match the n, v and a counts.
        parts.Add($"{concat}concat=n={oldBounds.Count - 1}:v=1:a={(withAudio ? 1 : 0)}[outv]{(withAudio ? "[outa]" : "")}");
        var args = new List<string>
        {
            "-y",
            "-hide_banner",
            "-i", source,
            "-filter_complex", string.Join(";", parts),
            "-map", "[outv]"
        };
        if (withAudio)
        {
            args.AddRange(new[] { "-map", "[outa]", "-c:a", "aac", "-b:a", "192k" });
        }
        else
        {
            args.Add("-an");
        }

        args.AddRange(new[] { "-c:v", "libx264", "-preset", "veryfast", "-crf", "18", "-pix_fmt", "yuv420p", "-movflags", "+faststart", temp });

        var run = await BundledFfmpeg.RunAsync(ffmpeg, args, cancellationToken).ConfigureAwait(false);
        if (!run.Started || run.ExitCode != 0 || !File.Exists(temp))
        {
            return false;
        }

        // A file this small is treated as a failed encode even when the exit code is 0.
        var size = new FileInfo(temp).Length;
        return size > 100_000;
    }

    static async Task<Detection> DetectAsync(string ffmpeg, string path, int expectedCuts, CancellationToken cancellationToken)
    {
        // 按阈值依次检测，切点数和切点表一致就采用。
        Detection? fallback = null;
        foreach (var threshold in Thresholds)
        {
            var args = new[]
            {
                "-hide_banner", "-i", path, "-an",
                "-vf", $"select='gt(scene,{Num(threshold)})',showinfo",
                "-f", "null", "-"
            };
            var run = await BundledFfmpeg.RunAsync(ffmpeg, args, cancellationToken).ConfigureAwait(false);
            var text = run.Output;
            var duration = ParseDuration(text);
            // Collects showinfo frame times and keeps hits more than 0.25 s after the start and
            // 0.20 s before the end. When no duration was parsed, the upper bound is negative and
            // no hit survives.
            var raw = Regex.Matches(text, @"pts_time:([0-9]+(?:\.[0-9]+)?)")
                .Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                .Where(t => t > 0.25 && t < duration - 0.20)
                .OrderBy(t => t)
                .ToList();

            // 相邻命中多半是同一个切点被拆成两下，合并掉。
            var cuts = new List<double>();
            foreach (var t in raw)
            {
                // A hit within 0.28 s of the last kept cut is dropped, e.g. hits at 3.10 and 3.30
                // keep only 3.10.
                if (cuts.Count == 0 || t - cuts[^1] > 0.28)
                {
                    cuts.Add(Math.Round(t, 3));
                }
            }

            // Audio presence is read from ffmpeg's stream listing in the same output.
            var det = new Detection(true, duration, cuts.ToArray(), text.Contains("Audio:", StringComparison.Ordinal), "");
            if (cuts.Count == expectedCuts)
            {
                return det;
            }

            // Only the first mismatch is kept, so the returned message reports the 0.25 threshold.
            fallback ??= det with { Ok = false, Message = $"检测到 {cuts.Count} 个切点，目标是 {expectedCuts} 个（阈值 {threshold:0.00}）。" };
        }

        return fallback ?? new Detection(false, 0, Array.Empty<double>(), false, "切点检测失败。");
    }

    /// <summary>
    /// Reads the slash-separated seconds after the fixed marker text in the prompt. Values that do
    /// not parse or are not positive are dropped, and fewer than two remaining values give null.
    /// </summary>
    static IReadOnlyList<double>? ParseTargets(string prompt)
    {
        var match = Regex.Match(prompt, @"【切点表】必须在\s*([0-9.]+(?:\s*/\s*[0-9.]+)+)\s*秒硬切");
        if (!match.Success)
        {
            return null;
        }

        var parts = match.Groups[1].Value.Split('/')
            .Select(part => double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : -1)
            .Where(v => v > 0)
            .ToList();
        return parts.Count < 2 ? null : parts;
    }

    static double ParseDuration(string text)
    {
        // Converts the first HH:MM:SS.ss Duration match to seconds, e.g. 00:01:08.50 gives 68.5;
        // without a match it returns 0.
        var match = Regex.Match(text, @"Duration:\s*(\d+):(\d+):(\d+\.\d+)");
        if (!match.Success)
        {
            return 0;
        }

        return int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60
               + double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
    }

    static double MaxDrift(IReadOnlyList<double> actual, IReadOnlyList<double> target)
    {
        // A count mismatch returns double.MaxValue so it can never pass any drift limit; otherwise
        // cuts are compared pairwise by index.
        if (actual.Count != target.Count)
        {
            return double.MaxValue;
        }

        var max = 0.0;
        for (var i = 0; i < actual.Count; i++)
        {
            max = Math.Max(max, Math.Abs(actual[i] - target[i]));
        }

        return Math.Round(max, 3);
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator inside filter strings, with at most
    /// three decimals, e.g. 1.23456 becomes 1.235.
    /// </summary>
    static string Num(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Swallows any error so that cleanup cannot change the result returned to the caller.
    /// </summary>
    static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // 清理失败也不影响成片。
        }
    }
}
