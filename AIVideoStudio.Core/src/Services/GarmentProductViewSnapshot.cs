using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>Everything the product view shows, read together: the product, its records, its attributes and its material packages.</summary>
public sealed record GarmentProductViewSnapshot(JsonElement Product, List<JsonElement> Records, JsonElement Attributes,
    List<JsonElement> MaterialPackages, JsonElement? Activity = null)
{
    public static async Task<GarmentProductViewSnapshot> LoadAsync(CloudGarmentClient client, string garment, CancellationToken ct)
    {
        var path = "garments/" + Uri.EscapeDataString(garment);
        var product = client.GetAsync(path, ct);
        var records = client.ListAsync(path + "/records?include_deleted=true", ct);
        var attributes = client.GetAttributesAsync(garment, ct);
        var packages = client.MaterialPackagesAsync(garment, ct);
        var activity = ActivityAsync(client, garment, ct);
        await Task.WhenAll(product, records, attributes, packages, activity);
        var items = packages.Result.ValueKind == JsonValueKind.Object && packages.Result.TryGetProperty("items", out var list)
            ? list.EnumerateArray().ToList() : [];
        return new GarmentProductViewSnapshot(product.Result, records.Result, attributes.Result, items, activity.Result);
    }

    /// <summary>The product's group-style activity; null when it cannot be read, which leaves the rest of the view standing.</summary>
    private static async Task<JsonElement?> ActivityAsync(CloudGarmentClient client, string garment, CancellationToken ct)
    {
        try { return await client.GetGroupStyleActivityAsync(garment, ct); }
        catch (HttpRequestException) { return null; }
    }
}
