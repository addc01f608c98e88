/*
 * Replaces a finished video's audio with a slice of a music file, optionally mixed with the
 * video's own sound, using one ffmpeg run. The video stream is copied as-is. The music is cut from
 * the chosen start point, faded in and out and padded to the target length. The output goes to a
 * temporary file that is moved onto outputPath only when ffmpeg succeeds; otherwise the method
 * throws with ffmpeg's error text.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class OotdMusicMuxer
{
    public static async Task<string> ReplaceAudioAsync(
        string videoPath,
        string musicPath,
        string outputPath,
        double musicStartSeconds,
        int durationSeconds,
        double musicVolume = 1.0,
        double ambientVolume = 0.0,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        if (!File.Exists(videoPath))
        {
            throw new FileNotFoundException("找不到成片。", videoPath);
        }

        if (!File.Exists(musicPath))
        {
            throw new FileNotFoundException("找不到音乐文件。", musicPath);
        }

        var ffmpeg = BundledFfmpeg.Locate();
        if (string.IsNullOrWhiteSpace(ffmpeg) || !File.Exists(ffmpeg))
        {
            // Falls back to the AIVIDEO_FFMPEG environment variable, and after that to plain
            // 'ffmpeg' looked up on the system path.
            ffmpeg = Environment.GetEnvironmentVariable("AIVIDEO_FFMPEG")?.Trim();
        }

        ffmpeg = string.IsNullOrWhiteSpace(ffmpeg) ? "ffmpeg" : ffmpeg;
        var dur = durationSeconds.ToString(CultureInfo.InvariantCulture);
        var start = musicStartSeconds.ToString("0.###", CultureInfo.InvariantCulture);
        // 尾部淡出从倒数 0.6 秒开始，避免直接硬切。
        var fadeOutStart = Math.Max(0, durationSeconds - 0.6).ToString("0.###", CultureInfo.InvariantCulture);
        var volume = musicVolume.ToString("0.###", CultureInfo.InvariantCulture);
        // For a 10 s clip the fade-out runs from 9.4 s to 10 s. The volume is applied before both
        // fades.
        var fade = $"volume={volume},afade=t=in:st=0:d=0.25,afade=t=out:st={fadeOutStart}:d=0.6";
        // 这里只替换音轨，绝不拉伸或倍速音乐。
        // atrim 从用户选定的起点往后截 durationSeconds 秒，apad 在尾部补静音到同一长度。
        var musicChain = $"[1:a]atrim=start={start}:duration={dur},asetpts=PTS-STARTPTS,{fade},apad=whole_dur={dur}";
        // 有环境音就和音乐混音，没有就只用音乐。
        var audioMix = ambientVolume > 0
            ? $"[0:a]volume={ambientVolume.ToString("0.###", CultureInfo.InvariantCulture)},asetpts=PTS-STARTPTS[amb];{musicChain}[mus];" +
              $"[amb][mus]amix=inputs=2:duration=first:dropout_transition=0[a]"
            : $"{musicChain}[a]";
        var temp = outputPath + ".tmp.mp4";
        // -t cuts the output to durationSeconds even when amix, using duration=first, follows a
        // longer original audio track.
        var args = new[]
        {
            "-v", "error",
            "-y",
            "-i", videoPath,
            "-i", musicPath,
            "-filter_complex", audioMix,
            "-map", "0:v:0",
            "-map", "[a]",
            "-c:v", "copy",
            "-c:a", "aac",
            "-b:a", "192k",
            "-t", dur,
            temp,
        };

        log?.Invoke($"音乐：{Path.GetFileName(musicPath)} @ {start}s，输出 {Path.GetFileName(outputPath)}");
        var psi = new ProcessStartInfo(ffmpeg)
        {
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (var arg in args)
        {
            psi.ArgumentList.Add(arg);
        }

        using var process = Process.Start(psi) ?? throw new InvalidOperationException("无法启动 ffmpeg。");
        // stderr is read to the end before waiting for exit, so the full error text is available
        // for the exception message.
        var stderr = await process.StandardError.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        if (process.ExitCode != 0 || !File.Exists(temp))
        {
            if (File.Exists(temp))
            {
                File.Delete(temp);
            }

            throw new InvalidOperationException($"替换音乐失败（ffmpeg {process.ExitCode}）：{stderr.Trim()}");
        }

        // The temporary file replaces outputPath only after ffmpeg exited with 0 and the file
        // exists.
        File.Move(temp, outputPath, overwrite: true);
        log?.Invoke("音乐：已替换音轨。");
        return outputPath;
    }
}
