/*
 * Handles two board dialogs: a board's detail dialog, and the picker that composes a
 * white-background board from selected items. BoardEditor holds one detail dialog's controls. Its
 * methods have event-handler signatures for double-tap and click, and after a rename it swaps in
 * the returned board. The picker path downloads each selected item's full photo from the own or
 * public library and composes them into a new temporary JPEG. It then shows that file as the
 * preview. On the primary button, it uploads the preview and the item list and puts the new board
 * at the front of the page's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed class BoardEditor
    {
        private readonly StyleLibraryPage page;
        private readonly CloudStyleLibraryClient client;
        private readonly CancellationToken ct;
        private readonly Button save;
        private readonly TextBox name;
        private readonly TextBlock message;
        private readonly ContentDialog dialog;

        public BoardEditor(
            StyleLibraryPage page,
            StyleLibraryBoard board,
            CloudStyleLibraryClient client,
            CancellationToken ct,
            Button save,
            TextBox name,
            TextBlock message,
            ContentDialog dialog)
        {
            this.page = page;
            Board = board;
            this.client = client;
            this.ct = ct;
            this.save = save;
            this.name = name;
            this.message = message;
            this.dialog = dialog;
        }

        /// <summary>
        /// SaveName replaces this with the renamed record, so later handlers such as Import use the
        /// updated board.
        /// </summary>
        public StyleLibraryBoard Board { get; set; }

        public string PreviewPath { get; set; }

        /// <summary>
        /// If there is no path yet or the file is gone, the tap is left unhandled so other handlers
        /// can still react to it. It is marked handled only when the viewer opens.
        /// </summary>
        public async void OpenPreview(object sender, DoubleTappedRoutedEventArgs args)
        {
            if (string.IsNullOrWhiteSpace(PreviewPath) || !File.Exists(PreviewPath))
            {
                return;
            }
            args.Handled = true;
            await ImageViewer.ShowAsync(page.XamlRoot, PreviewPath, Board.Name);
        }

        /// <summary>
        /// The button stays disabled for the whole request and is re-enabled in finally. Every
        /// exception, including cancellation, is shown as a rename failure.
        /// </summary>
        public async void SaveName(object sender, RoutedEventArgs e)
        {
            save.IsEnabled = false;
            try
            {
                var renamed = await client.RenameBoardAsync(Board.BoardId, name.Text, ct);
                // The session is rechecked after the await and before page state is changed.
                page.CheckSession();
                var index = page._boards.FindIndex(b => b.BoardId == Board.BoardId);
                // The list entry is replaced only if the board is still in the list. Board is
                // updated either way.
                if (index >= 0)
                {
                    page._boards[index] = renamed;
                }
                Board = renamed;
                page.ShowList();
                message.Text = "名称已保存。";
            }
            catch (Exception ex)
            {
                message.Text = "重命名失败：" + ex.Message;
            }
            finally
            {
                save.IsEnabled = true;
            }
        }

        public async void Import(object sender, RoutedEventArgs e)
        {
            await page.ImportBoardAsync(Board, true, message, dialog);
        }
    }

    // The board picker's own steps, on its state (PickerState, StyleLibraryPage.BoardPickerState.cs).
    sealed partial class PickerState
    {
    /// <summary>
    /// A pick without SourceStyle comes from the user's own library. Otherwise it is fetched from
    /// the public library through the source's PublicId.
    /// </summary>
    private Task<string> LoadBoardAccessoryPreviewPathAsync(BoardPick pick, StyleLibraryItem item, bool thumbnail)
        => pick.SourceStyle == null
            ? client.AccessoryPhotoAsync(item, thumbnail, ct)
            : client.PublicAccessoryPhotoAsync(pick.SourceStyle.PublicId, item, thumbnail, ct);

    private bool MatchesBoardFilter(BoardPick pick, string sourceTag, string categoryTag)
    {
        // The tag "public" keeps public picks, and any other tag keeps non-public picks. An empty
        // categoryTag accepts every category.
        if (sourceTag == "public" ? pick.IsPublic : !pick.IsPublic)
        {
            if (categoryTag.Length == 0
                || string.Equals(NormalizeCategory(pick.Item.Category), categoryTag, StringComparison.OrdinalIgnoreCase))
            {
                return MatchesBoardSearch(pick.Item);
            }
        }
        return false;
    }

    /// <summary>
    /// Photos are downloaded one at a time in selection order. Before each download the method
    /// checks cancellation and the session, so Compose gets the paths in the order the items were
    /// picked.
    /// </summary>
    private async Task PreviewStyleBoardAsync()
    {
        var picks = SelectedPicks();
        if (picks.Count == 0)
        {
            status.Text = "请先选择单品。";
            return;
        }

        previewButton.IsEnabled = false;
        ShowComposeProgress($"正在下载 {picks.Count} 件单品并排版…");
        try
        {
            var paths = new List<string>();
            foreach (var pick in picks)
            {
                ct.ThrowIfCancellationRequested();
                CheckSession();
                paths.Add(await LoadBoardAccessoryPreviewPathAsync(pick, pick.Item, false));
            }

            // Each preview gets a new GUID folder, so an earlier board.jpg is never overwritten.
            var directory = Path.Combine(
                Path.GetTempPath(), "AIVideoStudio", "style-boards", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            previewPath = await Task.Run(
                () => StyleBoardComposer.Compose(paths, Path.Combine(directory, "board.jpg")), ct);
            CheckSession();
            preview.Source = await LocalBitmap.LoadAsync(previewPath, 700, ct);
            previewHint.Visibility = Visibility.Collapsed;
            // The preview alone does not enable saving; the name must also be non-blank.
            dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(name.Text);
            status.Text = $"已生成白底搭配板 · {picks.Count} 件单品。可以保存了。";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            status.Text = "生成预览失败：" + ex.Message;
        }
        finally
        {
            HideComposeProgress();
            previewButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// This handles the primary button. Cancel is set to true first, so the dialog stays open
    /// during the checks and the upload. It is set to false only after the board is created.
    /// </summary>
    private async void SaveStyleBoardAsync(
        ContentDialog dialog,
        ContentDialogButtonClickEventArgs args,
        string previewPath,
        TextBox name)
    {
        args.Cancel = true;
        if (string.IsNullOrWhiteSpace(previewPath)) { status.Text = "请先生成白底预览。"; return; }
        var picks = SelectedPicks();
        if (picks.Count == 0) { status.Text = "请先选择单品。"; return; }
        // The deferral is taken after the checks, so an early return keeps the dialog open without
        // a deferral.
        var deferral = args.GetDeferral();
        dialog.IsPrimaryButtonEnabled = false;
        ShowComposeProgress("正在保存搭配板…");
        try
        {
            CheckSession();
            var items = picks.Select(pick => new StyleLibraryBoardItem(
                pick.Item.ItemId,
                pick.Item.Name,
                pick.Item.Category,
                pick.Item.Sha256)).ToArray();
            var board = await client.CreateBoardAsync(previewPath, name.Text, items, ct);
            CheckSession();
            _boards.Insert(0, board);
            _boardsLoaded = true;
            args.Cancel = false;
            // On success the page's Status is used instead of the dialog's status, because the
            // dialog is about to close.
            Status.Text = "白底搭配板已保存。";
        }
        catch (Exception ex) { status.Text = "保存搭配板失败：" + ex.Message; }
        finally
        {
            HideComposeProgress();
            deferral.Complete();
        }
    }

    private async void ShowBoardPickOnDoubleTapped(BoardPick pick, DoubleTappedRoutedEventArgs args)
    {
        args.Handled = true;
        await ShowBoardPickAssemblyAsync(pick);
    }

    /// <summary>
    /// A tap already handled by an inner element does not open the viewer a second time.
    /// </summary>
    private async void ShowBoardPickOnUnhandledDoubleTapped(BoardPick pick, DoubleTappedRoutedEventArgs args)
    {
        if (args.Handled)
        {
            return;
        }
        args.Handled = true;
        await ShowBoardPickAssemblyAsync(pick);
    }

    private async Task ShowBoardPickAssemblyAsync(BoardPick pick)
    {
        try
        {
            ShowComposeProgress("正在加载大图…");
            var path = pick.SourceStyle == null
                ? await client.AccessoryPhotoAsync(pick.Item, false, ct)
                : await client.PublicAccessoryPhotoAsync(pick.SourceStyle.PublicId, pick.Item, false, ct);
            CheckSession();
            // The progress is hidden before the viewer is awaited, so it does not cover the image.
            // The finally block hides it again on the error paths.
            HideComposeProgress();
            await ImageViewer.ShowAsync(XamlRoot, path, pick.Item.Name);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            status.Text = "打开大图失败：" + ex.Message;
        }
        finally
        {
            HideComposeProgress();
        }
    }

    private void HookBoardPreviewHoverPlay(BoardPick pick, Image image, Border placeholder, int version)
    {
        // requested is captured per hook, so the hover preview is requested at most once even if
        // Loaded fires again. It is also skipped if the image already has a source.
        var requested = false;
        image.Loaded += (_, _) =>
        {
            if (requested || image.Source != null) { return; }
            requested = true;
            LoadBoardHoverPreview(pick, image, placeholder, version);
        };
    }
    }
}
