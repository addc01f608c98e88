namespace AIVideoStudio.Core.Services;

/// <summary>
/// Keeps a product's facts in its work folder together with the fingerprint of the input they
/// were made from, so facts made from other material are never read back as current.
/// </summary>
public static class DetailProductionFactsStore
{
    private sealed record Stored(string InputFingerprint, DetailProductionFacts Facts);

    /// <summary>The stored facts when they were made from this very input; null otherwise.</summary>
    public static async Task<DetailProductionFacts?> ReadAsync(string path, DetailProductionFolderInput input, CancellationToken token)
    {
        if (!File.Exists(path)) return null;
        await using var stream = File.OpenRead(path);
        var stored = await System.Text.Json.JsonSerializer.DeserializeAsync<Stored>(stream, DetailProductionJson.Options, token);
        return stored is not null && stored.InputFingerprint == input.Fingerprint ? stored.Facts : null;
    }

    /// <summary>Stores <paramref name="facts"/>; without facts there is nothing to keep.</summary>
    public static void Save(string path, DetailProductionFolderInput input, DetailProductionFacts? facts)
    {
        if (facts is not null) DetailProductionJson.Write(path, new Stored(input.Fingerprint, facts));
    }

    public static Task SaveAsync(string path, DetailProductionFolderInput input, DetailProductionFacts facts, CancellationToken token) =>
        DetailProductionJson.WriteAsync(path, new Stored(input.Fingerprint, facts), token);
}
