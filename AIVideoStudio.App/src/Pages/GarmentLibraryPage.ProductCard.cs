using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    // One entry of the other-product picker; OnImageLoaded (GarmentLibraryPage.CatalogPickers.cs) reads its
    // pictures when the entry is shown.
    private sealed partial class ProductCard
    {
        public GarmentLibraryPage page = null!;
        public JsonElement product;
        public Image image = null!;
        public TextBlock available = null!;
        public ListViewItem entry = null!;
    }

    /// <summary>Reads a listed product's pictures once its picker entry is shown: the entry becomes
    /// selectable only when the product has usable pictures.</summary>
    void LoadCatalogEntry(JsonElement product, Image image, TextBlock available, ListViewItem entry) =>
        new ProductCard { page = this, product = product, image = image, available = available, entry = entry }
            .OnImageLoaded(entry, new RoutedEventArgs());
}
