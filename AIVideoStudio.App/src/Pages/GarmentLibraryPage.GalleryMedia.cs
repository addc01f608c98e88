using System.Text.Json;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Fills a gallery card's picture once it nears the viewport. A model photo (listed under a
    /// model-photo context) loads through the model-photo preview while that listing is still the
    /// one shown; any other record loads by its id for the garment the card was built for.
    /// </summary>
    Task EnsureImageLoadedAsync(JsonElement asset, string garment, Image image, string modelContext = "")
    {
        if (Equals(image.Tag, "loaded")) return Task.CompletedTask;
        if (modelContext.Length == 0) return FillGalleryImageAsync(image, Id(asset), garment);
        return modelContext == _modelPhotoContext ? LoadModelPhotoPreviewAsync(garment, asset, image, _modelPhotoRevision) : Task.CompletedTask;
    }
}
