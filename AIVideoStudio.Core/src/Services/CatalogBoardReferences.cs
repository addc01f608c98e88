/*
 * Reads a look's JSON to recover the product photo ids and companion garments it was built from.
 * FromLook takes the look's payload object and reads source_ids and the companions array through
 * two tolerant readers, returning null when both come out empty.
 */
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The catalog photos a look was made from: the target product's own and those of products worn with it.</summary>
public sealed record CatalogBoardReferences(string[] Sources, CloudGarmentClient.CatalogCompanion[] Companions)
{
    /// <summary>
    /// Gives "" for a non-object, a missing field or a non-string value, so a companion without
    /// source_garment is filtered out below.
    /// </summary>
    private static string Text(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.String ? field.GetString()! : "";

    /// <summary>
    /// Array items are turned to text whatever their kind, and empty ones are dropped.
    /// </summary>
    private static string[] Strings(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out var field) && field.ValueKind == JsonValueKind.Array
            ? [.. field.EnumerateArray().Select(item => item.ToString()).Where(item => item.Length > 0)] : [];

    /// <summary>Read from the look's payload (source_ids, companions); null when it names neither.</summary>
    public static CatalogBoardReferences? FromLook(string? garment, JsonElement look)
    {
        var payload = look.ValueKind == JsonValueKind.Object && look.TryGetProperty("payload", out var p) ? p : default;
        // Companions naming the target garment itself are excluded.
        var companions = payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("companions", out var list) && list.ValueKind == JsonValueKind.Array
            ? list.EnumerateArray()
                .Select(c => new CloudGarmentClient.CatalogCompanion(Text(c, "source_garment"), Text(c, "role"), Strings(c, "sources")))
                .Where(c => c.SourceGarment.Length > 0 && c.SourceGarment != garment).ToArray()
            : [];
        var sources = Strings(payload, "source_ids");
        return sources.Length == 0 && companions.Length == 0 ? null : new CatalogBoardReferences(sources, companions);
    }
}
