using System.Text.Json;
using Microsoft.UI.Xaml.Controls;
using Windows.Media.Core;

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

    /// <summary>Gives a video card its media only once it is on screen: the local copy when it is on
    /// this machine, else the cloud address. Leaving the tree releases the media.</summary>
    static void AttachViewportVideo(MediaPlayerElement player, string localPath, string url)
    {
        player.EffectiveViewportChanged += (_, args) =>
        {
            if (player.Source is not null || args.EffectiveViewport.Width <= 0 || args.EffectiveViewport.Height <= 0) return;
            var source = localPath.Length > 0 && File.Exists(localPath) ? localPath : url;
            if (Uri.TryCreate(source, UriKind.Absolute, out var uri)) player.Source = MediaSource.CreateFromUri(uri);
        };
        player.Unloaded += (_, _) => player.Source = null;
    }
}
