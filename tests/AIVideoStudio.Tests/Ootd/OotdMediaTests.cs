/*
 * Exercises three OOTD media steps against real files: conforming a clip's cuts to a planned cut
 * table, replacing a clip's sound with music, and saving and restoring a project. Each test
 * instance gets its own temporary folder, which Dispose deletes with everything in it. FfmpegAsync
 * writes every clip into that folder and ProbeAsync reads it back. The project test relies on
 * OotdProjectStore's saved file and clears it at the end.
 */
using System.Text.Json.Nodes;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Ootd;

/// <summary>Clips are made with ffmpeg, as the relay would deliver them.</summary>
public sealed class OotdMediaTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("aivs-ootd-media-").FullName;
    /// <summary>
    /// The null-forgiving operator assumes the bundled ffmpeg is found; it is located once for the
    /// whole class.
    /// </summary>
    private static readonly string Ffmpeg = BundledFfmpeg.Locate()!;

    public void Dispose() => Directory.Delete(_folder, true);

    private async Task<string> FfmpegAsync(string output, params string[] arguments)
    {
        var path = Path.Combine(_folder, output);
        // "-y" lets a rerun overwrite the file and "-v error" keeps the captured output to errors,
        // so a failing run's assert message stays short. The output path always goes last, after
        // the caller's arguments.
        var run = await BundledFfmpeg.RunAsync(Ffmpeg, ["-y", "-v", "error", .. arguments, path], CancellationToken.None);
        Assert.True(run.ExitCode == 0, run.Output);
        return path;
    }

    /// <summary>
    /// ffmpeg given only an input prints the stream summary and then fails for lack of an output.
    /// The exit code is therefore ignored and only the text is searched, e.g. for "Duration:".
    /// </summary>
    private static async Task<string> ProbeAsync(string path) =>
        (await BundledFfmpeg.RunAsync(Ffmpeg, ["-hide_banner", "-i", path], CancellationToken.None)).Output;

    /// <summary>Three test-pattern shots cut at the given seconds, 6 s in all.</summary>
    private Task<string> ShotsAsync(string output, double firstCut, double secondCut) => FfmpegAsync(output,
        "-f", "lavfi", "-i", $"testsrc=s=360x640:r=25:d={firstCut}",
        "-f", "lavfi", "-i", $"smptehdbars=s=360x640:r=25:d={secondCut - firstCut}",
        "-f", "lavfi", "-i", $"testsrc2=s=360x640:r=25:d={6 - secondCut}",
        "-filter_complex", "[0:v][1:v][2:v]concat=n=3:v=1[v]", "-map", "[v]", "-pix_fmt", "yuv420p");

    [Fact]
    public async Task CutsThatMissThePlannedTableAreRetimedOntoItAndCloseOnesAreLeftAlone()
    {
        // The prompt carries a cut table of 3, 5 and 6 seconds; ConformAsync reads the planned
        // cuts from it.
        const string prompt = "镜头1 … 【切点表】必须在 3/5/6 秒硬切";
        // Cuts at 2.4 s and 5 s against the planned 3 s and 5 s: the first cut is 0.6 s off,
        // inside the 0.5–0.7 range asserted before conforming.
        var late = await ShotsAsync("late.mp4", 2.4, 5);
        var result = await OotdCutConform.ConformAsync(late, prompt, null, CancellationToken.None);
        Assert.True(result.Applied, result.Message);
        Assert.InRange(result.MaxDriftBefore, 0.5, 0.7);
        // After retiming, the worst drift may be at most 0.35 s, and the probe checks that the
        // clip still runs 6 s.
        Assert.InRange(result.MaxDriftAfter, 0, 0.35);
        Assert.Contains("Duration: 00:00:06", await ProbeAsync(late));

        var close = await ShotsAsync("close.mp4", 3, 5);
        // Cuts at exactly 3 s and 5 s leave nothing to retime, so the file's bytes must come back
        // unchanged.
        var before = File.ReadAllBytes(close);
        var kept = await OotdCutConform.ConformAsync(close, prompt, null, CancellationToken.None);
        Assert.False(kept.Applied);
        Assert.Equal(before, File.ReadAllBytes(close));
        // A prompt without a cut table is reported through the result's message.
        Assert.Contains("没有可用的切点表", (await OotdCutConform.ConformAsync(close, "镜头1", null, CancellationToken.None)).Message);
    }

    [Fact]
    public async Task TheMusicReplacesTheClipsSoundForTheClipsLength()
    {
        var clip = await FfmpegAsync("clip.mp4", "-f", "lavfi", "-i", "color=c=gray:s=160x284:r=25:d=3", "-pix_fmt", "yuv420p");
        var music = await FfmpegAsync("music.m4a", "-f", "lavfi", "-i", "sine=frequency=440:duration=8");

        // A 3 s clip and an 8 s tone: the result must hold both a video and an audio stream and
        // last the clip's 3 s, not the music's 8.
        var output = await OotdMusicMuxer.ReplaceAudioAsync(clip, music, Path.Combine(_folder, "clip-music.mp4"), 2, 3, 0.8);

        var probe = await ProbeAsync(output);
        Assert.Contains("Audio:", probe);
        Assert.Contains("Video:", probe);
        Assert.Contains("Duration: 00:00:03", probe);
    }

    [Fact]
    public async Task AProjectIsRestoredAsSavedAndDroppedOnceOneOfItsPicturesIsGone()
    {
        var asset = Path.Combine(_folder, "sku.png");
        File.WriteAllBytes(asset, [1, 2, 3]);
        OotdProjectStore.Save(new OotdProjectState
        {
            DurationSeconds = 15, LookCount = 2, AssetPaths = [asset], Recipe = new JsonObject { ["looks"] = new JsonArray() },
            Scenes = [new OotdProjectScene { Number = 1, VideoTaskId = "task-1", VideoTier = "1080P", VideoSeconds = 15 }],
        });

        var restored = OotdProjectStore.Load()!;
        Assert.Equal((15, 2, asset), (restored.DurationSeconds, restored.LookCount, restored.AssetPaths.Single()));
        Assert.Equal(("task-1", "1080P"), (restored.Scenes[0].VideoTaskId, restored.Scenes[0].VideoTier));
        Assert.True(restored.SavedAt > 0);
        var replay = await HintReplayService.FetchAsync();
        // The asserted seconds and tier equal the saved scene's VideoSeconds and VideoTier.
        Assert.Equal((15, "1080P", 24m), (replay.SecondsFor(10), replay.TierFor(), replay.TotalRmb));

        File.Delete(asset);
        // Once a saved asset path no longer exists, Load returns null instead of a project missing
        // a picture.
        Assert.Null(OotdProjectStore.Load());
        OotdProjectStore.Clear();
        // Clear removes the store's file itself, not just its contents.
        Assert.False(File.Exists(OotdProjectStore.PathFile));
    }
}
