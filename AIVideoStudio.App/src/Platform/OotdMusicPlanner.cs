/*
 * Chooses a music track for a look and plans beat-aligned cut times for its shots. LoadManifest
 * reads track metadata from a JSON manifest. SelectTrack filters those tracks by playable length,
 * scores them against a mood and target BPM derived from the scene and format ids, then picks
 * deterministically among the top scorers. StartFor gives the offset to start playback from, and
 * PlanCuts turns a track's BPM into cut times snapped to a beat grid. No state is shared between
 * calls.
 */
using System.Text.Json;

namespace AIVideoStudio.App.Platform;

public static class OotdMusicPlanner
{
    public sealed record Track(
        string Id,
        string Title,
        string FilePath,
        double Bpm,
        double FirstBeatSeconds,
        double DurationSeconds,
        double StartSeconds = 0,
        IReadOnlyList<string>? Moods = null,
        string Energy = "");

    public static Track? SelectTrack(
        IReadOnlyList<Track> tracks,
        string sceneId,
        string formatId,
        int lookIndex,
        int seconds)
    {
        if (tracks.Count == 0) return null;
        var mood = MoodFor(sceneId, formatId);
        var targetBpm = TargetBpmFor(mood, sceneId);
        // Tracks must cover the requested length from their start point, with 0.05 s of slack. A
        // track with unknown duration counts as 999 s usable.
        var usable = tracks.Where(t => UsableSeconds(t) >= seconds - 0.05).ToList();
        if (usable.Count == 0) return null;
        var scored = usable
            .Select(track => (track, score: Score(track, mood, targetBpm, lookIndex, sceneId, formatId)))
            .OrderByDescending(item => item.score)
            .ToList();
        var bestScore = scored[0].score;
        // Any track within 0.8 of the best score is a candidate, up to three. For example, scores
        // 5.2, 4.9, 4.5 and 3.0 give the first three as candidates.
        var candidates = scored.Where(item => item.score >= bestScore - 0.8).Take(3).ToList();
        var seed = Hash($"{formatId}|{sceneId}|{lookIndex}");
        // The hash of format, scene and look index picks the candidate, so the same inputs always
        // return the same track while different looks can vary.
        return candidates[(int)(seed % (uint)candidates.Count)].track;
    }

    public static double StartFor(Track track, int seconds)
    {
        // A positive StartSeconds wins; otherwise playback begins at the first beat.
        var start = track.StartSeconds > 0 ? track.StartSeconds : track.FirstBeatSeconds;
        if (track.DurationSeconds > 0 && start + seconds > track.DurationSeconds)
        {
            // If the clip would run past the end, it is pulled back to end exactly at the
            // duration, never before 0. For example, start 2, duration 30 and 30 seconds gives a
            // start of 0.
            start = Math.Max(0, track.DurationSeconds - seconds);
        }
        return start;
    }

    private static double UsableSeconds(Track track)
    {
        if (track.DurationSeconds <= 0) return 999;
        var start = track.StartSeconds > 0 ? track.StartSeconds : track.FirstBeatSeconds;
        return Math.Max(0, track.DurationSeconds - start);
    }

    private static string MoodFor(string sceneId, string formatId)
    {
        if (formatId == "F01") return "mirror";
        return sceneId switch
        {
            "S18" or "S16" or "S14" or "S21" => "cool",
            "S12" or "S02" or "S08" => "cozy",
            "S06" or "S09" or "S07" => "urban",
            _ => "street"
        };
    }

    /// <summary>
    /// Scene ids listed here override the mood's default BPM.
    /// </summary>
    private static double TargetBpmFor(string mood, string sceneId) => sceneId switch
    {
        "S10" or "S11" => 104,
        "S13" or "S15" => 112,
        "S12" or "S02" or "S08" => 100,
        "S21" or "S18" or "S14" or "S16" => 118,
        "S06" or "S07" or "S09" => 110,
        _ => mood switch
        {
            "cozy" => 102,
            "cool" => 118,
            "urban" => 110,
            "mirror" => 104,
            _ => 112
        }
    };

    private static double Score(Track track, string mood, double targetBpm, int lookIndex, string sceneId, string formatId)
    {
        var score = 0d;
        if (track.Moods?.Any(item => item.Equals(mood, StringComparison.OrdinalIgnoreCase)) == true) score += 3;
        // The BPM term adds up to 2 and falls to 0 at 50 BPM off target. Track 110 against target
        // 118 gives 2 × (1 − 8/50) = 1.68.
        score += 2 * Math.Max(0, 1 - Math.Abs(track.Bpm - targetBpm) / 50);

        var energy = track.Energy.Trim().ToLowerInvariant();
        if ((mood is "street" or "cool" or "urban") && energy is "high" or "medium") score += 0.5;
        if (mood == "cozy" && energy is "low" or "medium") score += 0.5;

        // This adds 0–0.39, but the hash input does not depend on the track, so every track in one
        // call gets the same offset and the ranking is unchanged.
        score += (Hash($"{formatId}|{sceneId}|{lookIndex}") % 40) / 100d;
        return score;
    }

    private static uint Hash(string text)
    {
        unchecked
        {
            // These are the 32-bit FNV-1a offset basis and prime. unchecked lets the multiply
            // wrap.
            var hash = 2166136261u;
            foreach (var c in text)
            {
                hash ^= c;
                hash *= 16777619u;
            }
            return hash;
        }
    }

    public static IReadOnlyList<double> PlanCuts(double bpm, int seconds, int shotCount, double firstShotSeconds = 3, double lastShotSeconds = 1.5)
    {
        if (bpm is < 30 or > 300) throw new ArgumentOutOfRangeException(nameof(bpm), "BPM 应在 30–300 之间。");
        if (seconds < 2) throw new ArgumentOutOfRangeException(nameof(seconds));
        if (shotCount < 2) return Array.Empty<double>();
        // The grid is half a beat, or a full beat when a half beat exceeds 0.6 s. 120 BPM gives
        // 0.25 s, and 40 BPM gives 1.5 s.
        var grid = 60 / bpm / 2;
        if (grid > 0.6) grid = 60 / bpm;
        var middleCount = shotCount - 2;
        var middleSpan = seconds - firstShotSeconds - lastShotSeconds;
        if (middleSpan <= 0)
        {
            // When the default first and last shots leave no middle, both shrink to at most 1.2 s
            // or 30% of the length. For example, 4 s gives 1.2 s each and a 1.6 s middle.
            firstShotSeconds = Math.Min(1.2, seconds * 0.3);
            lastShotSeconds = Math.Min(1.2, seconds * 0.3);
            middleSpan = seconds - firstShotSeconds - lastShotSeconds;
        }
        var interval = middleCount > 0 ? middleSpan / middleCount : 0;

        var cuts = new List<double>(shotCount - 1);
        var cursor = firstShotSeconds;
        // The loop emits shotCount − 1 cuts, evenly spaced from the end of the first shot. For 120
        // BPM, 10 s and 5 shots, the interval is 5.5/3 and the cuts are 3, 4.75, 6.75 and 8.5.
        for (var index = 0; index < shotCount - 1; index++)
        {
            cuts.Add(Quantize(cursor, grid));
            cursor += interval;
        }
        // The last cut is pinned to the start of the final shot. With two shots, this overwrites
        // the only cut.
        cuts[^1] = Quantize(seconds - lastShotSeconds, grid);

        for (var index = 0; index < cuts.Count; index++)
        {
            var minimum = index == 0 ? 0.6 : cuts[index - 1] + 0.8;
            // This enforces a 0.6 s first shot and 0.8 s between cuts, rounding up to the next
            // grid point. The 1e-9 stops an exact multiple from being bumped a step.
            if (cuts[index] < minimum) cuts[index] = Math.Ceiling(minimum / grid - 1e-9) * grid;
        }
        var maximumLast = seconds - 0.8;
        if (cuts[^1] > maximumLast)
        {
            var delta = cuts[^1] - maximumLast;
            // When the last shot is shorter than 0.8 s, every cut shifts earlier by the same
            // amount, keeping the spacing.
            for (var index = 0; index < cuts.Count; index++) cuts[index] -= delta;
        }
        if (cuts[0] <= 0) throw new InvalidOperationException("音乐切点无法满足最短镜头长度，请换 BPM 或减少镜头数。");
        for (var index = 1; index < cuts.Count; index++)
        {
            if (cuts[index] <= cuts[index - 1]) throw new InvalidOperationException("音乐切点无法满足最短镜头长度，请换 BPM 或减少镜头数。");
        }
        return cuts;
    }

    public static IReadOnlyList<Track> LoadManifest(string manifestPath)
    {
        if (!File.Exists(manifestPath)) return Array.Empty<Track>();
        using var document = JsonDocument.Parse(File.ReadAllText(manifestPath));
        var root = document.RootElement;
        // The manifest may be a bare array or an object with a "tracks" array. Anything else
        // yields no tracks.
        var array = root.ValueKind == JsonValueKind.Array ? root : root.TryGetProperty("tracks", out var tracks) ? tracks : default;
        if (array.ValueKind != JsonValueKind.Array) return Array.Empty<Track>();
        var root2 = Path.GetDirectoryName(Path.GetFullPath(manifestPath)) ?? "";
        var list = new List<Track>();
        foreach (var item in array.EnumerateArray())
        {
            var file = Text("file");
            if (file.Length == 0) continue;
            // Relative file paths are resolved against the manifest's directory.
            if (!Path.IsPathRooted(file)) file = Path.Combine(root2, file);
            var bpm = Number("bpm");
            // Entries without a file or a positive bpm are skipped.
            if (bpm <= 0) continue;
            var moods = new List<string>();
            if (item.TryGetProperty("moods", out var moodsNode))
            {
                if (moodsNode.ValueKind == JsonValueKind.Array)
                    moods.AddRange(moodsNode.EnumerateArray().Where(node => node.ValueKind == JsonValueKind.String).Select(node => node.GetString() ?? "").Where(text => text.Length > 0));
                else if (moodsNode.ValueKind == JsonValueKind.String)
                    moods.AddRange((moodsNode.GetString() ?? "").Split(new[] { ',', '，', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            var firstBeat = Number("firstBeat");
            // A missing "start" falls back to firstBeat.
            list.Add(new Track(Text("id"), Text("title"), file, bpm, firstBeat, Number("duration"), Number("start", firstBeat), moods, Text("energy")));
            string Text(string name)
            {
                if (!item.TryGetProperty(name, out var node)) return "";
                // Non-string values return their raw JSON text, so a numeric id 7 becomes "7".
                return node.ValueKind == JsonValueKind.String ? node.GetString() ?? "" : node.ToString();
            }
            double Number(string name, double fallback = 0)
                => item.TryGetProperty(name, out var node) && node.TryGetDouble(out var value) ? value : fallback;
        }
        return list;
    }

    private static double Quantize(double seconds, double grid)
        => Math.Round(seconds / grid, MidpointRounding.AwayFromZero) * grid;
}
