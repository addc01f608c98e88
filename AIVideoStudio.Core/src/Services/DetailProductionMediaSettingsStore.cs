namespace AIVideoStudio.Core.Services;

/// <summary>Keeps the detail media settings in one JSON file of the account's detail folder.</summary>
public static class DetailProductionMediaSettingsStore
{
    /// <summary>The stored settings, or the defaults when there are none or the file cannot be read.</summary>
    public static DetailProductionMediaSettings Load(string path)
    {
        try { return (DetailProductionJson.Read<DetailProductionMediaSettings>(path) ?? DetailProductionMediaSettings.Default).Normalized(); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            return DetailProductionMediaSettings.Default;
        }
    }

    /// <summary>Stores the settings as they are, keeping their timestamp (used when they come from the cloud).</summary>
    public static void Save(string path, DetailProductionMediaSettings settings) => DetailProductionJson.Write(path, settings.Normalized());

    /// <summary>Stores a local change, stamped now so that it wins over older copies elsewhere; returns what was stored.</summary>
    public static async Task<DetailProductionMediaSettings> SaveAsync(string path, DetailProductionMediaSettings settings)
    {
        var stored = (settings with { UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }).Normalized();
        await DetailProductionJson.WriteAsync(path, stored, CancellationToken.None);
        return stored;
    }

    /// <summary>
    /// The order of <paramref name="count"/> main-image sources (indexes in adding order) under the
    /// list-order setting, which applies alike to every product: as added, reversed, or starting
    /// at the picked image from the end and walking back, with the first-added images skipped to the end.
    /// </summary>
    public static int[] ResolveMainImageOrder(DetailProductionMediaSettings settings, string inputFingerprint, int count)
    {
        var indexes = Enumerable.Range(0, Math.Max(0, count)).ToArray();
        if (settings.MainCarouselOrder == DetailProductionMediaSettings.MainCarouselReversed) return indexes.Reverse().ToArray();
        if (settings.MainCarouselOrder != DetailProductionMediaSettings.MainCarouselIntentOrdered || count == 0) return indexes;
        var start = Math.Max(0, count - Math.Clamp(settings.MainReversePickerValue, 1, 5));
        var walked = indexes.Take(start + 1).Reverse().Concat(indexes.Skip(start + 1).Reverse()).ToArray();
        var skip = Math.Min(settings.MainReverseSkip, count);
        return walked.Where(index => index >= skip).Concat(walked.Where(index => index < skip)).ToArray();
    }
}
