using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The account's catalog as outfit candidates: product metadata and the ids and hashes of their
/// original photos, read without downloading the photos and kept per account scope under
/// <c>catalog/</c> of the cache folder. A photo is downloaded only when a candidate is used, and
/// only bytes matching the recorded hash are kept (<c>catalog-images/</c>).
/// </summary>
public sealed class StyleOutfitCatalogIndex(CloudGarmentClient catalog, string cacheDirectory, string scope)
{
    private string SnapshotPath => Path.Combine(cacheDirectory, "catalog",
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(scope)))[..24].ToLowerInvariant() + ".json");

    public async Task<StyleOutfitCatalogSnapshot?> ReadCachedAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(SnapshotPath)) return null;
        try
        {
            return JsonSerializer.Deserialize<StyleOutfitCatalogSnapshot>(
                await File.ReadAllTextAsync(SnapshotPath, cancellationToken), StyleOutfitAuthoring.JsonOptions);
        }
        catch (JsonException) { return null; }
    }

    /// <summary>Reads every product's source photos and saves the snapshot; a product that fails to read is recorded as a failure.</summary>
    public async Task<StyleOutfitCatalogSnapshot> RefreshAsync(CancellationToken cancellationToken)
    {
        var entries = new List<StyleOutfitCatalogEntry>();
        var failures = new List<string>();
        foreach (var garment in await catalog.ListAsync("garments", cancellationToken))
        {
            var id = Text(garment, "garment_id");
            if (id.Length == 0) continue;
            List<JsonElement> records;
            try { records = await catalog.ListAsync($"garments/{Uri.EscapeDataString(id)}/records", cancellationToken); }
            catch (Exception error) when (error is HttpRequestException or JsonException) { failures.Add(id); continue; }
            var sources = records.Where(record => Text(record, "kind") == "ASSET" && Text(record, "deleted") is not ("true" or "True")
                    && Text(record, "asset_type") == "PRODUCT_SOURCE" && Payload(record, "sha256").Length > 0)
                .Select(record => (Color: Payload(record, "color_name"),
                    Source: new StyleOutfitCatalogSource(Text(record, "record_id"), Payload(record, "sha256"), Payload(record, "view"))));
            foreach (var colour in sources.GroupBy(source => source.Color))
                entries.Add(new StyleOutfitCatalogEntry(id, Text(garment, "name"), colour.Key, Element(garment, "attributes"),
                    Element(garment, "report"), colour.Key.Length > 0 ? [colour.Key] : [],
                    colour.Key.Length > 0 ? [] : ["color_unrecorded"], colour.Select(source => source.Source).ToArray()));
        }
        var snapshot = new StyleOutfitCatalogSnapshot(DateTimeOffset.UtcNow, entries, [.. failures]);
        Directory.CreateDirectory(Path.GetDirectoryName(SnapshotPath)!);
        await File.WriteAllTextAsync(SnapshotPath, JsonSerializer.Serialize(snapshot, StyleOutfitAuthoring.JsonOptions), cancellationToken);
        return snapshot;
    }

    public sealed record Resolved(StyleOutfitCatalogSource Source, string Path);

    /// <summary>The entry's photos on disk, in source order; a photo whose bytes do not match its recorded hash is left out.</summary>
    public async Task<IReadOnlyList<Resolved>> ResolveAsync(StyleOutfitCatalogEntry entry, CancellationToken cancellationToken)
    {
        var resolved = new List<Resolved>();
        var directory = Path.Combine(cacheDirectory, "catalog-images");
        Directory.CreateDirectory(directory);
        foreach (var source in entry.Sources)
        {
            var path = Path.Combine(directory, source.Sha256.ToLowerInvariant() + ".jpg");
            if (!File.Exists(path))
            {
                var bytes = await catalog.DownloadAsync(entry.ProductId, source.AssetId, cancellationToken);
                if (!Convert.ToHexString(SHA256.HashData(bytes)).Equals(source.Sha256, StringComparison.OrdinalIgnoreCase)) continue;
                await File.WriteAllBytesAsync(path, bytes, cancellationToken);
            }
            resolved.Add(new Resolved(source, path));
        }
        return resolved;
    }

    private static string Text(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) &&
        value.ValueKind is not (JsonValueKind.Null or JsonValueKind.Object or JsonValueKind.Array) ? value.ToString() : "";

    private static string Payload(JsonElement record, string name) =>
        record.ValueKind == JsonValueKind.Object && record.TryGetProperty("payload", out var payload) ? Text(payload, name) : "";

    private static JsonElement? Element(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.Object ? value.Clone() : null;
}
