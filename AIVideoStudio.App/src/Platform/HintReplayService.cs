namespace AIVideoStudio.App.Platform;

/// <summary>
/// The OOTD page's video settings as last saved with its project: the clip length, the resolution
/// tier its videos were made at, and what one clip costs at those.
/// </summary>
public static class HintReplayService
{
    public sealed record VideoSettings(int Seconds, string Tier)
    {
        /// <summary>Per second: 160 fen at 1080P, 120 otherwise.</summary>
        public decimal TotalRmb => Seconds * (Tier.Equals("1080P", StringComparison.OrdinalIgnoreCase) ? 160 : 120) / 100m;

        /// <summary>The length a clip now <paramref name="current"/> seconds long is remade at: whatever it was, the page's length.</summary>
        public int SecondsFor(int current) => Seconds;

        public string TierFor() => Tier;
    }

    public static Task<VideoSettings> FetchAsync() => Task.Run(() =>
    {
        var state = OotdProjectStore.Load();
        var tier = state?.Scenes.LastOrDefault(scene => !string.IsNullOrWhiteSpace(scene.VideoTier))?.VideoTier ?? "720P";
        return new VideoSettings(state?.DurationSeconds ?? 10, tier);
    });
}
