using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // A style made from a board to try on goes into the shoot, as the board dialog's 带入拍视频 /
    // 带入拍照 say: its photos become the shoot's style references and the video shoot opens, or
    // the photo shoot for a label ending in ·拍照.
    async Task StartTryOnTasksAsync(IReadOnlyList<StyleLibraryStyle> styles, string label)
    {
        if (App.ViewModel is not { } main || _client is not { } client || styles.Count == 0) return;
        var style = styles[^1];
        List<string> references = [];
        foreach (var photo in style.Photos) references.Add(await client.PhotoAsync(style.StyleId, photo, false, _lifetime.Token));
        CheckSession();
        main.Composer.SelectPhotoStyle(new PhotoStyleReference(style.StyleId, style.Name, false), references, null, null, null, null);
        var photoShoot = label.EndsWith("·拍照", StringComparison.Ordinal);
        main.RequestNavigation(photoShoot ? "shoot-photo" : "shoot-video");
        Status.Text = $"「{label}」已带入{(photoShoot ? "拍照" : "拍视频")}。";
    }
}
