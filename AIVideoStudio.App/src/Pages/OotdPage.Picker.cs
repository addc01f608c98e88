using System.Text.Json;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage
{
    private sealed partial class ProductPicker
    {
        /// <summary>Client-side search over the loaded rows: an empty query keeps every row.</summary>
        private static bool MatchesQuery(JsonElement product, string query) =>
            query.Length == 0 || ReadString(product, "name").Contains(query, StringComparison.OrdinalIgnoreCase);

        /// <summary>A product row shows the garment's cover thumbnail.</summary>
        private void LoadRowThumbnail(Image image, JsonElement product) =>
            _ = LoadThumbnailAsync(image, ReadString(product, "garment_id"), null, Session.Previews.Token);
    }
}
