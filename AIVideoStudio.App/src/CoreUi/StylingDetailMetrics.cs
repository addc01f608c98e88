using Microsoft.UI.Xaml;

namespace AIVideoStudio.Core.Services;

/// <summary>The style detail view's checks when a source photo is clicked in the styling center.</summary>
public static class StylingDetailMetrics
{
    /// <summary>Whether the clicked photo still belongs to the style, so its detail can be opened.</summary>
    public static bool SourceStillAccessible(string photoId, IEnumerable<string> stylePhotoIds) =>
        !string.IsNullOrWhiteSpace(photoId) && stylePhotoIds.Contains(photoId, StringComparer.Ordinal);

    /// <summary>Scrolls the detail's original picture into view.</summary>
    public static void Focus(UIElement original) =>
        original.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = true });
}
