using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // The card's delete/restore button: a listed style moves to the trash, a trashed one comes
    // back; the lists are reloaded so both tabs show the server's state.
    async Task ChangeTrash(StyleLibraryStyle style)
    {
        if (_busy || _client is not { } client) return;
        var restore = style.DeletedAt > 0;
        try
        {
            CheckSession();
            if (restore) await client.RestoreAsync(style.StyleId, _lifetime.Token);
            else await client.DeleteAsync(style.StyleId, _lifetime.Token);
            CheckSession();
            if (_selected?.StyleId == style.StyleId) _selected = null;
            await Refresh();
            Status.Text = restore ? $"已恢复风格「{style.Name}」。" : $"风格「{style.Name}」已移入回收站。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = (restore ? "恢复失败：" : "删除失败：") + ex.Message; }
    }

    // The plain detail view points at a photo by its 1-based number; without one the detail is
    // drawn again as it is.
    async Task ShowLegacyDetailAsync(StyleLibraryStyle style, int? photoNumber, int version)
    {
        if (version != _detailVersion || _selected?.StyleId != style.StyleId) return;
        if (photoNumber is int number && number >= 1 && number <= style.Photos.Count)
            await SelectDetailPhotoAsync(style.Photos[number - 1].PhotoId, _lifetime.Token, version);
        else await ShowDetailSafe();
    }
}
