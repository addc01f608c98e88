using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>The sample products of the offline demo, kept as JSON files per account under the data folder.</summary>
public static class DemoAssetSeeder
{
    private static string Directory(string appId) => Path.Combine(AppPaths.RootDirectory, "demo-assets", appId, "garments");

    /// <summary>The sample product's record; a default element when there is none.</summary>
    public static JsonElement LoadGarment(string appId, string garment)
    {
        var path = Path.Combine(Directory(appId), GarmentModelPhotoExport.SafeName(garment) + ".json");
        if (!File.Exists(path)) return default;
        using var document = JsonDocument.Parse(File.ReadAllText(path));
        return document.RootElement.Clone();
    }
}
