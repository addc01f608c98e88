using System.Text.Json;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>A finished material package handed to the photo workspace: the package, its items and its atlas.</summary>
    public sealed record MaterialHandoffResult(JsonElement Package, JsonElement[] Entries, string AtlasAssetId);
}
