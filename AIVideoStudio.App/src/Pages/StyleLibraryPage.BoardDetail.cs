using System.Net.Http.Json;
using System.IO.Pipes;
using System.Text.Json;
using WinRT.Interop;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.Platform;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
#if false // second copy of the board detail: a board card and its 查看 / 重命名 open BoardDialogAsync (StyleLibraryPage.BoardActions.cs)
    async Task ShowBoardDetailAsync(StyleLibraryBoard board)
    {
        // One detail dialog at a time; the outer finally always clears _dialogOpen, including on
        // cancellation or error.
        if (_dialogOpen || _busy || _client is null) return;
        _dialogOpen = true;
        var mine = IsMyBoard(board);
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            var image = new Image { Width = 320, Height = 320, Stretch = Stretch.Uniform };
            var previewPath = "";
            image.IsDoubleTapEnabled = true;
            // The handler reads previewPath when the tap happens, not when it is attached, so a
            // tap after the preview has loaded uses the path fetched below.
            image.DoubleTapped += (_, _) => _ = SelectBoardAssetAsync(board, previewPath);
            var detailMessage = Text("", 14);
            var action = new Button { Content = "带入拍视频", HorizontalAlignment = HorizontalAlignment.Stretch, Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"] };
            var photo = new Button { Content = "带入拍照", HorizontalAlignment = HorizontalAlignment.Stretch };
            var actions = new Grid { ColumnSpacing = 8 };
            actions.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            actions.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            actions.Children.Add(action);
            Grid.SetColumn(photo, 1);
            actions.Children.Add(photo);
            var body = new StackPanel { Spacing = 10, Width = 360 };
            body.Children.Add(image);
            body.Children.Add(Text($"{board.Items.Count} 件单品 · {(board.Public ? "公共搭配板" : "白底搭配板")}", 12));
            TextBox? name = null;
            Button? save = null;
            Button? delete = null;
            if (mine)
            {
                name = new TextBox { Header = "搭配板名称", Text = board.Name, MaxLength = 100 };
                save = new Button { Content = "保存名称", HorizontalAlignment = HorizontalAlignment.Stretch };
                delete = new Button { Content = "删除搭配板", HorizontalAlignment = HorizontalAlignment.Stretch };
                var manage = new Grid { ColumnSpacing = 8 };
                manage.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
                manage.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
                manage.Children.Add(save);
                Grid.SetColumn(delete, 1);
                manage.Children.Add(delete);
                body.Children.Add(name);
                body.Children.Add(manage);
            }
            else body.Children.Add(Text("公共搭配板 · 只读，可直接带入拍摄；需要修改时先复制到我的搭配板。", 12));
            body.Children.Add(actions);
            body.Children.Add(detailMessage);
            // Names that already start with a board prefix are used as they are, so the prefix is
            // not doubled in the title.
            var dialogTitle = board.Name.StartsWith("搭配板", StringComparison.Ordinal)
                || board.Name.StartsWith("公共搭配板", StringComparison.Ordinal)
                ? board.Name
                : $"{(board.Public ? "公共搭配板" : "搭配板")} · {board.Name}";
            var dialog = Dialog(dialogTitle, Scroll(body));
            dialog.CloseButtonText = "关闭";
            try
            {
                previewPath = await _client.BoardPhotoAsync(board, selfie: false, ct);
                // Checks the session again after the await and before the image is touched.
                CheckSession();
                image.Source = await LocalBitmap.LoadAsync(previewPath, 900, ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException) { detailMessage.Text = $"预览加载失败：{ex.Message}"; }
            if (mine && save is not null && name is not null)
                save.Click += async (_, _) =>
                {
                    try
                    {
                        save.IsEnabled = false;
                        var updated = await _client.RenameStyleLibraryBoardAsync(board.Id, name.Text, ct);
                        // The renamed board replaces its entry only if it is still in the list.
                        // WindowContent is then refreshed without a full rebuild.
                        var index = _boards.FindIndex(item => item.Id == updated.Id);
                        if (index >= 0) _boards[index] = updated;
                        WindowContent(rebuild: false);
                        detailMessage.Text = "已保存";
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException) { detailMessage.Text = ex.Message; }
                    finally { save.IsEnabled = true; }
                };
            // A single-item board is labelled by its garment category, and a multi-item board by
            // "板". The dialog closes only after the tasks have started.
            action.Click += async (_, _) => { try { var item = await _client.BoardTryOnAsync(board, ct); Tabs.SelectedIndex = 3; await StartTryOnTasksAsync([item], board.Items.Count == 1 ? ClothingCategory.FromStyle(item.Style) : "板"); dialog.Hide(); } catch (Exception ex) { detailMessage.Text = ex.Message; } };
            // Same as the video action, but passes true for a photo shoot and adds "·拍照" to the
            // label.
            photo.Click += async (_, _) => { try { var item = await _client.BoardTryOnAsync(board, ct, true); Tabs.SelectedIndex = 3; await StartTryOnTasksAsync([item], (board.Items.Count == 1 ? ClothingCategory.FromStyle(item.Style) : "板") + "·拍照"); dialog.Hide(); } catch (Exception ex) { detailMessage.Text = ex.Message; } };
            if (mine && delete is not null)
            {
                var deleteArmed = false;
                delete.Click += async (_, _) =>
                {
                    // Delete needs two clicks. The first only arms it and relabels the button; the
                    // second does the delete.
                    if (!deleteArmed) { deleteArmed = true; delete.Content = "再点一次确认删除"; return; }
                    try
                    {
                        delete.IsEnabled = false;
                        await _client.DeleteStyleLibraryBoardAsync(board.Id, ct);
                        _boards.RemoveAll(item => item.Id == board.Id);
                        // Keeps the current page in range after a removal, with 4 boards per page.
                        // For example, 5 boards fill 2 pages; after deleting one, 4 boards fill 1
                        // page, so page 2 drops to 1. Math.Max keeps the page at 1 or more even
                        // when no boards remain.
                        _page = Math.Min(_page, Math.Max(1, PageCount(_boards.Count, 4)));
                        WindowContent();
                        dialog.Hide();
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        detailMessage.Text = ex.Message;
                        // Failure disarms the button, so the next attempt again needs two clicks.
                        deleteArmed = false;
                        delete.Content = "删除搭配板";
                        delete.IsEnabled = true;
                    }
                };
            }
            await dialog.ShowAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = ex.Message; }
        finally { _dialogOpen = false; }
    }
#endif

    async Task CaptureBatchSelectionProbe(string folder)
    {
        var ct = _lifetime.Token;
        var client = new CloudGarmentClient(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "");
        var groups = await client.ListAsync("garment-groups", ct);

        JsonElement preview = default;
        foreach (var group in groups)
        {
            preview = await _client!.PreviewBatchAsync(_selected.StyleId, BatchText(group, "group_id"), "SKIP", "FEMALE", ct);
            // Stops at the first garment group whose preview has something to generate; otherwise
            // the last group's preview is kept.
            if (BatchNumber(preview, "generate_count") > 0) break;
        }
        var chosen = new HashSet<string>(StringComparer.Ordinal);
        var dialog = BatchSelectionDialog(preview, chosen);
        var completed = new TaskCompletionSource();
        // Thumbnails load after the dialog opens, so the dialog appears without waiting for them.
        dialog.Opened += new BatchSelectionProbe { ct = ct, page = this, dialog = dialog, preview = preview, chosen = chosen, folder = folder, completed = completed }.OnDialogOpened;
        await dialog.ShowAsync();
        await completed.Task;
    }
}
