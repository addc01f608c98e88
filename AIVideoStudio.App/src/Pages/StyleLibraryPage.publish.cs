/*
 * Confirms publishing or unpublishing a board, sends the change through the client, then patches
 * both local board lists from the server's reply and redraws.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    async Task ToggleBoardPublicAsync(StyleLibraryBoard board, bool publish)
    {
        // _dialogOpen stays set throughout, which also pauses batch progress refreshes.
        if (_dialogOpen || _busy || _client is not { } client) return;
        _dialogOpen = true;
        try
        {
            CheckSession();
            var choice = await Dialog(publish ? "设为公共搭配板" : "取消公共搭配板", Text(publish
                ? $"发布「{board.Name}」后，所有客户都能在公共搭配板里看到并带入拍摄。继续？"
                : $"取消后，公共列表不再显示「{board.Name}」，已经带入的拍摄不受影响。", 14), publish ? "设为公共" : "取消公共").ShowAsync();
            if (choice != ContentDialogResult.Primary) return;
            CheckSession();
            var updated = await client.SetBoardPublicAsync(board.BoardId, publish, _lifetime.Token);
            CheckSession();
            // The server's returned board replaces the local copy; a board absent from _boards is
            // not added.
            var index = _boards.FindIndex(item => item.BoardId == board.BoardId);
            if (index >= 0) _boards[index] = updated;
            // Removing first prevents duplicates; a board still public moves to the front.
            _publicBoards.RemoveAll(item => item.BoardId == board.BoardId);
            if (updated.Public) _publicBoards.Insert(0, updated);
            _publicBoardsLoaded = true;
            ShowList();
            Status.Text = publish ? "搭配板已设为公共。" : "已取消公共，搭配板回到我的列表。";
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { Status.Text = $"更新公共状态失败：{error.Message}"; }
        finally { _dialogOpen = false; }
    }
}
