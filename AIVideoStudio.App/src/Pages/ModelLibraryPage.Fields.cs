using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// Members the page's parts call and none of them declares.
public sealed partial class ModelLibraryPage : Page
{
    /// <summary>A digital human's original: kind 0 the full-body three views (its photo), 1 the head-shoulder six views.</summary>
    private static Task<string> LoadDigitalHumanOriginalAsync(CloudModelLibraryClient library, ModelLibraryCard card, int kind, CancellationToken token) =>
        kind == 1 ? library.HeadPhotoAsync(card.Model, token) : library.PhotoAsync(card.Model, token);
}
