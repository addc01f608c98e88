using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Saves the board picture as a photo of a style-library style: of <paramref name="target"/>, or of
    /// a new style named <paramref name="name"/>. A picture the style already holds is not sent again.
    /// The board's button then shows it is saved.
    /// </summary>
    async Task SaveBoardStyleAsync(CloudStyleLibraryClient client, StyleLibraryStyle? target, string name, string sourceStyle, string board, Button button)
    {
        if (target is null && name.Length == 0) throw new InvalidOperationException("请填写风格名称。");
        var path = await OriginalImageFileAsync(board);
        CheckIdentity();
        var style = target ?? await client.CreateAsync(name, "", _lifetime.Token);
        var size = new FileInfo(path).Length;
        var sha = FileFingerprint.Sha256(path);
        var init = await client.CreateUploadInitializationAsync(style.StyleId, sha, size, sha, _lifetime.Token);
        if (init.Session is { } session)
        {
            await client.UploadPreparedSessionAsync(session, path, path, size, sha, _lifetime.Token);
            await client.FinalizeStyleUploadAsync(session with { Photo = init.Photo }, _lifetime.Token);
        }
        CheckIdentity();
        button.Content = "已收藏";
        button.IsEnabled = false;
        Message($"已保存到风格库「{style.Name}」。", InfoBarSeverity.Success);
    }
}
