using System.IO;
using System.Reflection;
using System.Text.Json;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private async Task BoardDialogAsync(StyleLibraryBoard board)
    {
        StackPanel content = new()
        {
            Spacing = 10,
            MinWidth = 760
        };
        content.Children.Add(new TextBlock
        {
            Text = IsMyBoard(board) ? "搭配板内容一眼即可查看。重命名会长期保留。" : "搭配板是只读副本；需要修改时可复制到我的搭配板。",
            TextWrapping = TextWrapping.Wrap,
            Opacity = .72
        });
        TextBox? nameBox = null;
        if (IsMyBoard(board))
        {
            nameBox = new TextBox
            {
                Header = "搭配板名称",
                Text = board.Name,
                IsSpellCheckEnabled = false,
                Width = 420,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            content.Children.Add(nameBox);
        }
        else
        {
            content.Children.Add(new TextBlock
            {
                Text = board.Name,
                TextWrapping = TextWrapping.Wrap,
                Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"]
            });
        }
        content.Children.Add(new TextBlock
        {
            Text = $"{board.OutputCount} 张输出图 · {board.Items.Count} 件商品 · 拆图会按当前 GPU 背压自动限流",
            Opacity = .62,
            TextWrapping = TextWrapping.Wrap
        });
        ItemsRepeater items = new();
        items.ItemTemplate = (DataTemplate)Resources["BoardItemTemplate"];
        items.ItemsSource = StyleLibraryBoardView.Build(board, IsMyBoard(board));
        items.Layout = new AispGridLayout(4);
        ScrollViewer scroll = new()
        {
            MaxHeight = 720,
            MaxWidth = 780,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = items
        };
        TextBlock message = new() { Opacity = .72, TextWrapping = TextWrapping.Wrap };
        content.Children.Add(scroll);
        content.Children.Add(message);
        bool mine = IsMyBoard(board);
        bool copied = false;
        bool admin = CloudAdmin.IsSignedInAsAdmin(Services.Settings);
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = mine ? "\u67e5\u770b / \u91cd\u547d\u540d" : "查看搭配板",
            Content = content,
            PrimaryButtonText = mine ? "保\u5b58名称" : "复制",
            SecondaryButtonText = "拿去拍视频",
            CloseButtonText = "拿去拍照",
            DefaultButton = ContentDialogButton.Secondary
        };
        // Runs for every button, but only the primary result is handled here. The photo and video
        // buttons cancel in their own click handlers, so this returns early for them.
        dialog.Closing += async (_, closing) =>
        {
            if (closing.Result != ContentDialogResult.Primary) return;
            // Keeps the dialog open while the rename or copy is awaited. Success paths close it
            // with dialog.Hide(), and failures leave it open with the error shown in message.
            closing.Cancel = true;
            if (mine && closing.Result == ContentDialogResult.Primary)
            {
                string name = nameBox?.Text.Trim() ?? "";
                if (string.IsNullOrWhiteSpace(name)) { message.Text = "名称不能为空。"; return; }
                // Both action buttons stay disabled while the request runs, which stops a second
                // rename or copy from starting. The finally block turns them back on even when the
                // dialog has already been hidden.
                dialog.IsPrimaryButtonEnabled = dialog.IsSecondaryButtonEnabled = false;
                try
                {
                    CheckSession();
                    // Takes the name the server returns rather than the typed text, so whatever
                    // the server stores is what the card shows.
                    board.Name = (await _client!.RenameBoardAsync(board.BoardId, name, _lifetime!.Token)).Name;
                    CheckSession();
                    await LoadBoardsAsync();
                    Status.Text = "搭配板名称已保存。";
                    dialog.Hide();
                }
                catch (Exception ex)
                {
                    // The error text is written in the dialog so the user can see it and retry.
                    message.Text = "保存失败：" + ex.Message;
                }
                finally { dialog.IsPrimaryButtonEnabled = dialog.IsSecondaryButtonEnabled = true; }
                return;
            }
            if (!mine && closing.Result == ContentDialogResult.Primary)
            {
                dialog.IsPrimaryButtonEnabled = dialog.IsSecondaryButtonEnabled = false;
                try
                {
                    Status.Text = "正在复制搭配板…";
                    string image = await _client!.BoardPhotoAsync(board, false, _lifetime!.Token);
                    CheckSession();
                    StyleLibraryBoard copy = await _client.CreateBoardAsync(image, board.Name + " · 副本", board.Items, _lifetime.Token);
                    CheckSession();
                    // Inserting the copy at index 0 makes it show first in the list right away,
                    // without waiting for a reload. Setting _boardsLoaded keeps ShowList from
                    // treating the list as unloaded.
                    _boards!.Insert(0, copy);
                    _boardsLoaded = true;
                    ShowList();
                    Status.Text = "已复制到我的搭配板，可以重命名、删除或继续使用。";
                    // Read after the dialog closes. It skips the access record and starts a
                    // background reload of the boards.
                    copied = true;
                    dialog.Hide();
                }
                catch (Exception ex)
                {
                    message.Text = "复制失败：" + ex.Message;
                }
                finally { dialog.IsPrimaryButtonEnabled = dialog.IsSecondaryButtonEnabled = true; }
            }
        };
        dialog.SecondaryButtonClick += async (_, args) =>
        {
            // Cancels the default close so the dialog stays open if the import fails.
            // ImportBoardAsync hides it only after the import succeeds.
            args.Cancel = true;
            await ImportBoardAsync(board, true, message, dialog);
        };
        dialog.CloseButtonClick += async (_, args) =>
        {
            args.Cancel = true;
            await ImportBoardAsync(board, false, message, dialog);
        };
        // Only boards that are not the user's own are tied to the cloud login state. When the user
        // signs out, the token below is cancelled and the role is applied again.
        CancellationTokenSource? bindCancel = null;
        if (!mine)
        {
            bindCancel = new CancellationTokenSource();
            Views.CloudLogin.BindDialog(dialog, Views.CloudLogin.TokenOrNull, signedIn =>
            {
                if (!signedIn) bindCancel.Cancel();
                ApplyRole(Views.CloudLogin.IsAdminToken);
            }, bindCancel.Token);
        }
        await dialog.ShowAsync();
        // The binding token is cancelled and disposed once ShowAsync returns, so the login
        // callback stops firing after the dialog is gone.
        if (bindCancel != null)
        {
            bindCancel.Cancel();
            bindCancel.Dispose();
        }
        CheckSession();
        // Access is recorded only for boards that are not the user's own, were not just copied,
        // and only when the viewer is not an admin. The call is fire-and-forget and is not
        // awaited.
        if (!mine && !copied && !admin) _ = _client!.RecordAccessAsync(board.BoardId);
        // A copied board has already been inserted locally, and this background reload brings the
        // list in line with the server.
        if (copied) _ = LoadBoardsAsync();
    }

    // ========== 风格配件（搭配品） ==========

    /// <summary>
    /// 搭配品卡片的「更多」菜单。与搭配板一一对应：查看（放大）、带入拍视频、带入拍照、删除。
    /// 删除只作用于自己的配件，公共配件的删除菜单项会被隐藏。
    /// </summary>
    private void OnItemAction(object sender, RoutedEventArgs e)
    {
        // The card must carry an item. Whether PublicItemOwner is null decides between the public
        // and private paths for every action in this menu.
        if (sender is not Button button || button.Tag is not StyleLibraryCard { Item: { } item } card) return;
        MenuFlyout menu = new();

        MenuFlyoutItem view = new() { Text = "查看" };
        view.Click += async (_, _) =>
        {
            if (card.PublicItemOwner is { } owner) await PublicAccessoryDialog(owner, item);
            else await AddAccessoryAsync(item);
        };
        MenuFlyoutItem fromVideo = new() { Text = "带入拍视频" };
        fromVideo.Click += async (_, _) => await ImportStylingItemAsync(card, true);
        MenuFlyoutItem fromPhoto = new() { Text = "带入拍照" };
        fromPhoto.Click += async (_, _) => await ImportStylingItemAsync(card, false);

        menu.Items.Add(view);
        menu.Items.Add(fromVideo);
        menu.Items.Add(fromPhoto);
        // Only the user's own accessories, where PublicItemOwner is null, get a delete entry.
        if (card.PublicItemOwner == null)
        {
            MenuFlyoutItem remove = new() { Text = "删除搭配品" };
            remove.Click += async (_, _) => await DeleteStylingItemAsync(item);
            menu.Items.Add(new MenuFlyoutSeparator());
            menu.Items.Add(remove);
        }
        menu.ShowAt(button);
    }

    private async Task DeleteStylingItemAsync(StyleLibraryItem item)
    {
        ContentDialog confirm = new()
        {
            XamlRoot = XamlRoot,
            Style = (Style)Application.Current.Resources["DangerContentDialogStyle"],
            Title = $"删除搭配品「{item.Name}」？",
            Content = "删除后将从云端移除，不可恢复。已在搭配里成功生成的图片仍可查看。",
            PrimaryButtonText = "确认删除",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };
        // Any result other than the primary button, including Esc, is treated as a cancel and
        // nothing is deleted.
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;
        try
        {
            Status.Text = "正在删除搭配品…";
            await _client!.DeleteStylingItemAsync(item, _lifetime!.Token);
            Status.Text = "搭配品已删除。";
            // The cached styling-item page is cleared before reloading, so the deleted item does
            // not come back from the cache.
            ClearPageCache(ref _stylingItems);
            _ = LoadAccessoriesAsync();
        }
        catch (Exception ex) { Status.Text = "删除失败：" + ex.Message; }
    }

    /// <summary>把一张卡片带入搭配（作为编辑主图或细节图）。加载原图失败时明确提示。</summary>
    private Task ImportStylingItemAsync(StyleLibraryCard card, bool video)
    {
        if (card.Item is not { } item) return Task.CompletedTask;
        // A card without an item does nothing and returns a task that is already completed.
        return ImportStylingItemAsync(item, card.PublicItemOwner, video);
    }

    private async Task ImportStylingItemAsync(StyleLibraryItem item, PublicStyle? owner, bool video)
    {
        // Quietly does nothing when the client or the main view model is missing.
        if (_client is null || App.ViewModel is not { } main) return;
        CancellationToken cancellation = _lifetime!.Token;
        try
        {
            Status.Text = "正在带入搭配品…";
            // Public accessories are fetched through the owner's PublicId. The user's own
            // accessories use the private endpoint.
            string image = owner is not null
                ? await _client.PublicAccessoryPhotoAsync(owner.PublicId, item, false, cancellation)
                : await _client.AccessoryPhotoAsync(item, false, cancellation);
            // Throws if the session ended while the photo was loading, so nothing gets imported
            // into a composer whose session is gone.
            CheckSession();
            // The second argument is the inverse of video, so the photo path imports the accessory
            // as a detail image.
            main.Composer.ImportStylingMaterial(image, !video);
            main.RequestNavigation(video ? "shoot-video" : "shoot-photo");
            Status.Text = video ? "搭配品已加入新增搭配；主图请选择模特/商品图。" : "搭配品已加入细节图；主图请选择模特/服装图。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "带入搭配品失败：" + ex.Message; }
    }

    private async Task PublicAccessoryDialog(PublicStyle owner, StyleLibraryItem item)
    {
        if (_client is null) return;
        // suppressCleanupOnLoss is set so that losing this temporary accessory wrapper does not
        // clean up the shared preview.
        StyleLibraryAccessory accessory = item.ToAccessory(suppressCleanupOnLoss: true);
        // The negative margins cancel out the dialog's content padding, which lets the image run
        // edge to edge. The text blocks add their own 20 px padding back.
        StackPanel panel = new() { Spacing = 6, Margin = new Thickness(-20, -20, -20, -16) };
        Image image = SmoothImage("ms-appx:///Assets/model-placeholder.svg");
        panel.Children.Add(image);
        panel.Children.Add(new TextBlock
        {
            Text = accessory.Name,
            Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"],
            Margin = new Thickness(20, 8, 20, 0)
        });
        panel.Children.Add(new TextBlock
        {
            Text = "来自：公共幸运搭配 · " + owner.Name,
            Opacity = .58,
            FontSize = 12,
            Margin = new Thickness(20, 0, 20, 16)
        });
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = $"{accessory.CategoryLabel} · 细节图",
            Content = panel,
            PrimaryButtonText = "带入拍照",
            SecondaryButtonText = "带入拍视频",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary
        };
        dialog.PrimaryButtonClick += async (_, _) => await ImportStylingItemAsync(item, owner, false);
        dialog.SecondaryButtonClick += async (_, _) => await ImportStylingItemAsync(item, owner, true);
        CancellationToken cancellation = _lifetime!.Token;
        // Called both from Closed and from finally. The dialog may close through Hide() on
        // cancellation or through ShowAsync returning, and the release has to run on both paths,
        // so it may run twice.
        void releaseBitmap()
        {
            ViewKit.ReleasePreview(image);
            accessory.SuppressPreviewCleanupIfUnloaded();
        }
        void dialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => releaseBitmap();
        dialog.Closed += dialogClosed;
        // When the page lifetime is cancelled, the dialog is hidden on the UI thread. The
        // registration is disposed when the method returns.
        using var registration = cancellation.Register(() => DispatcherQueue.TryEnqueue(dialog.Hide));
        // The image load is deliberately not awaited, so the dialog opens right away with a
        // placeholder. Load failures are reported through LoadImageAsync with the given message.
        _ = LoadImageAsync(image, _client.GetPublicAccessoryImageAsync(owner.PublicId, item, false, cancellation), "加载单品失败");
        try
        {
            await dialog.ShowAsync();
        }
        finally
        {
            dialog.Closed -= dialogClosed;
            releaseBitmap();
        }
    }

    /// <summary>
    /// A board counts as "mine" only when its BoardId is present in _boards. If _boards is null
    /// this throws, so callers assume the boards have already loaded.
    /// </summary>
    private bool IsMyBoard(StyleLibraryBoard board) => _boards.Any(mine => mine.BoardId == board.BoardId);

    private void OnBoardAction(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button || button.Tag is not StyleLibraryCard { Board: { } board }) return;
        bool mine = IsMyBoard(board);
        bool admin = CloudAdmin.IsSignedInAsAdmin(Services.Settings);
        MenuFlyout menu = new();
        MenuFlyoutItem open = new() { Text = mine ? "查看 / 重命名" : "查看" };
        open.Click += async (_, _) => await BoardDialogAsync(board);
        MenuFlyoutItem fromVideo = new() { Text = "带入拍视频" };
        fromVideo.Click += async (_, _) => await ImportBoardFromCardAsync(board, true);
        MenuFlyoutItem fromPhoto = new() { Text = "带入拍照" };
        fromPhoto.Click += async (_, _) => await ImportBoardFromCardAsync(board, false);
        menu.Items.Add(open);
        menu.Items.Add(fromVideo);
        menu.Items.Add(fromPhoto);
        // Deleting, and publishing or unpublishing for admins, is offered only on the user's own
        // boards. Other boards can only be copied.
        if (mine)
        {
            // 自己的搭配板：可删除；管理员还可设为公共或取消公共。
            MenuFlyoutItem remove = new() { Text = "删除搭配板" };
            remove.Click += async (_, _) => await DeleteBoardFromCardAsync(board);
            menu.Items.Add(new MenuFlyoutSeparator());
            menu.Items.Add(remove);
            if (admin)
            {
                MenuFlyoutItem publish = new() { Text = board.Public ? "取消公共" : "设为公共" };
                // The target state is read from board.Public when the item is clicked, not when
                // the menu is built.
                publish.Click += async (_, _) => await ToggleBoardPublicAsync(board, !board.Public);
                menu.Items.Add(publish);
            }
        }
        else
        {
            MenuFlyoutItem copy = new() { Text = "复制到我的搭配板" };
            copy.Click += async (_, _) => await CopyBoardToMineAsync(board);
            menu.Items.Add(new MenuFlyoutSeparator());
            menu.Items.Add(copy);
        }
        menu.ShowAt(button);
    }

    private async Task ImportBoardFromCardAsync(StyleLibraryBoard board, bool video)
    {
        if (_client is null || App.ViewModel is not { } main) return;
        CancellationToken cancellation = _lifetime!.Token;
        try
        {
            Status.Text = "正在带入搭配板…";
            string image = await _client.BoardPhotoAsync(board, false, cancellation);
            CheckSession();
            if (video)
            {
                main.Composer.ImportWhiteBoardAsStyling(image, false);
                main.RequestNavigation("shoot-video");
                Status.Text = "搭配板已放入整套搭配；请选择主商品/模特图。";
            }
            else
            {
                ComposerViewModel composer = main.Composer;
                // A model image counts as present only when there is a file and a non-blank path.
                // With a model, the board is paired with it as outfit materials. Without one, the
                // board becomes white-board styling and the user is asked to pick a model.
                bool hasModel = composer.Image.HasFile && !string.IsNullOrWhiteSpace(composer.Image.Path);
                if (hasModel) composer.ImportOutfitMaterials(composer.Image.Path, image, true);
                else composer.ImportWhiteBoardAsStyling(image, true);
                main.RequestNavigation("shoot-photo");
                Status.Text = hasModel
                    ? "搭配板已放入整套搭配。"
                    : "搭配板已放入整套搭配；请先选择模特图。";
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "带入搭配板失败：" + ex.Message; }
    }

#if false // second copy of 设为公共/取消公共: the board card's menu calls ToggleBoardPublicAsync (StyleLibraryPage.publish.cs), which confirms first and updates the public list
    private async Task SetBoardPublicAsync(StyleLibraryBoard board, bool publish)
    {
        try
        {
            if (publish)
            {
                await _client!.PublishBoardAsync(board.BoardId, _lifetime!.Token);
                // The local flag changes only after the server call succeeds, so the menu label
                // stays accurate if the call fails.
                board.Public = true;
                Status.Text = "搭配板已设为全员公共，所有账号的匿名用户都能看到。";
            }
            else
            {
                await _client!.UnpublishBoardAsync(board.BoardId, _lifetime!.Token);
                board.Public = false;
                Status.Text = "搭配板已从全员公共中移除。";
            }
            _ = LoadBoardsAsync();
        }
        catch (Exception ex) { Status.Text = "操作失败：" + ex.Message; }
    }
#endif

    private async Task CopyBoardToMineAsync(StyleLibraryBoard board)
    {
        // The _busy flag blocks a second copy from the card menu while one is still running.
        if (_busy || _client is null) return;
        _busy = true;
        try
        {
            CheckSession();
            Status.Text = "正在复制搭配板…";
            string image = await _client.BoardPhotoAsync(board, false, _lifetime!.Token);
            StyleLibraryBoard copy = await _client.CreateBoardAsync(image, board.Name + " · 副本", board.Items, _lifetime.Token);
            CheckSession();
            _boards!.Insert(0, copy);
            _boardsLoaded = true;
            ShowList();
            Status.Text = "已复制到我的搭配板，可以重命名、删除或继续使用。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "复制搭配板失败：" + ex.Message; }
        finally { _busy = false; }
    }

    private async Task DeleteBoardFromCardAsync(StyleLibraryBoard board)
    {
        ContentDialog confirm = new()
        {
            XamlRoot = XamlRoot,
            Style = (Style)Application.Current.Resources["DangerContentDialogStyle"],
            Title = "删除搭配板？",
            Content = $"将从云端和本地缓存中移除「{board.Name}」。\n删除后将无法继续使用；如果有任务正在使用它，请先等任务完成。",
            PrimaryButtonText = "确认删除（不可恢复）",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close
        };
        if (await confirm.ShowAsync() != ContentDialogResult.Primary) return;
        try
        {
            await _client!.DeleteBoardAsync(board.BoardId, _lifetime!.Token);
            if (_boards != null) _boards.RemoveAll(item => item.BoardId == board.BoardId);
            // A public board leaves the public list too, which is not loaded again.
            _publicBoards.RemoveAll(item => item.BoardId == board.BoardId);
            // Marks the list as not loaded after removing the board locally. ShowList can then
            // refetch it rather than trust the edited cache.
            _boardsLoaded = false;
            ShowList();
            Status.Text = $"「{board.Name}」已删除。";
        }
        catch (Exception ex) { Status.Text = "删除失败：" + ex.Message; }
    }

    private async Task ImportBoardAsync(StyleLibraryBoard board, bool video, TextBlock message, ContentDialog dialog)
    {
        if (_client is null || App.ViewModel is not { } main) return;
        CancellationToken cancellation = _lifetime!.Token;
        try
        {
            string image = await _client.BoardPhotoAsync(board, false, cancellation);
            CheckSession();
            if (video)
            {
                main.Composer.ImportWhiteBoardAsStyling(image, false);
                main.RequestNavigation("shoot-video");
                dialog.Hide();
                Status.Text = "搭配板已放入整套搭配；请选择主商品/模特图。";
            }
            else
            {
                ComposerViewModel composer = main.Composer;
                bool hasModel = composer.Image.HasFile && !string.IsNullOrWhiteSpace(composer.Image.Path);
                if (hasModel) composer.ImportOutfitMaterials(composer.Image.Path, image, true);
                else composer.ImportWhiteBoardAsStyling(image, true);
                main.RequestNavigation("shoot-photo");
                dialog.Hide();
                Status.Text = hasModel
                    ? "搭配板已放入整套搭配。"
                    : "搭配板已放入整套搭配；请先选择模特图。";
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { message.Text = "带入失败：" + ex.Message; }
    }

    private void StartClientBoardBatch(StyleLibraryStyle style, JsonElement preview,
        IReadOnlyCollection<string> selectedIds, string gender, LibraryModel? selectedModel)
    {
        List<ClientBatchItem> items = [];
        foreach (JsonElement item in preview.GetProperty("items").EnumerateArray())
        {
            // Only selected rows whose reason is "GENERATE" are submitted. Rows with no non-empty
            // source_ids are dropped as well. For example, a source_ids value of ["a",""] becomes
            // ["a"].
            if (!selectedIds.Contains(GroupStyleSelection.Id(item)) || BatchText(item, "reason") != "GENERATE") continue;
            string[] sources = item.TryGetProperty("source_ids", out JsonElement values) && values.ValueKind == JsonValueKind.Array
                ? values.EnumerateArray().Select(value => value.GetString() ?? "").Where(value => value.Length > 0).ToArray()
                : [];
            if (sources.Length > 0)
                items.Add(new(BatchText(item, "garment_id"), BatchText(item, "name"), GroupStyleSelection.Color(item), sources));
        }
        if (items.Count == 0) { Status.Text = "没有可生成的商品颜色，未提交。"; return; }
        string token = Services.Settings.CloudAccountToken ?? "";
        // The token is captured once here and passed into the background run, so the whole batch
        // uses this one token.
        if (token.Length == 0) { Status.Text = "登录已失效，请重新登录后再批量生成。"; return; }
        // Fire-and-forget. Progress and errors reach the UI only through report, and
        // RunClientBoardBatchAsync catches its own exceptions.
        _ = RunClientBoardBatchAsync(style.StyleId, style.Name, items, gender, selectedModel, token);
    }

    private sealed record ClientBatchItem(string GarmentId, string Name, string Color, IReadOnlyList<string> SourceIds);

    private async Task RunClientBoardBatchAsync(string styleId, string styleName,
        List<ClientBatchItem> items, string gender, LibraryModel? selectedModel, string token)
    {
        ClientBatchState state = new();
        // Progress updates can come from worker continuations, so they are marshalled to the UI
        // thread.
        void report(string message) => DispatcherQueue.TryEnqueue(() => Progress.Text = message);
        report($"客户端批量生成 0/{items.Count}…");
        try
        {
            string baseUrl = BaseUrl;
            CloudGarmentClient garments = new(Services.HttpClient, baseUrl, token,
                Path.Combine(AppPaths.RootDirectory, "garment-cache", "client-batch"), Services.Logger.Write);
            CloudModelLibraryClient models = new(Services.HttpClient, baseUrl, token,
                Path.Combine(AppPaths.RootDirectory, "model-cache"));
            CloudStyleLibraryClient styles = new(Services.HttpClient, baseUrl, token,
                Path.Combine(AppPaths.RootDirectory, "style-library-cache"));
            LibraryModel? model = selectedModel;
            if (model is null)
            {
                List<LibraryModel> all = await models.ListForAutomaticSelectionAsync();
                // An empty gender means "any". If no model matches the gender, the pick falls back
                // to the full list instead of failing.
                List<LibraryModel> matching = all.Where(item => gender.Length == 0 || item.Gender == gender).ToList();
                model = PublicModelMatcher.Pick(matching.Count > 0 ? matching : all, styleName, styleId);
            }
            if (model is null) { report("没有可用的模特，客户端批量生成已取消。"); return; }
            string batchId = Guid.NewGuid().ToString("N");
            int configured = BoardConcurrencyPolicy.Limit(Services.Settings);
            using SemaphoreSlim boardGate = new(configured);
            await Task.WhenAll(Enumerable.Range(0, items.Count)
                .Select(index => ProcessClientBoardAsync(garments, models, styles, model, batchId,
                    boardGate, styleId, styleName, items, index, state, report)));
            report($"客户端批量完成：成功 {state.Done}/{items.Count}，失败 {state.Failed} 张。任务在任务历史里。");
        }
        catch (Exception ex) { Services.Logger.Write("客户端批量搭配失败：" + ex); report("客户端批量搭配失败：" + ex.Message); }
    }

    private static async Task<string[]> DownloadBatchTargetsAsync(CloudGarmentClient garments,
        ClientBatchItem item, string batchId)
    {
        // Files are grouped by batch and then by garment. An existing file is reused, so running
        // the same batchId again skips downloads that are already done.
        string directory = Path.Combine(AppPaths.RootDirectory, "client-boards", "batch", batchId, item.GarmentId);
        Directory.CreateDirectory(directory);
        List<string> files = [];
        foreach (string sourceId in item.SourceIds)
        {
            string destination = Path.Combine(directory, sourceId + ".jpg");
            if (!File.Exists(destination)) await File.WriteAllBytesAsync(destination,
                await garments.DownloadAsync(item.GarmentId, sourceId));
            files.Add(destination);
        }
        return files.ToArray();
    }

    private static JobRecord CreateClientBatchJob(ClientBatchItem item, string styleName,
        string targetStyleId, string scope, LibraryModel model)
    {
        string id = Guid.NewGuid().ToString("N");
        // The output folder is shared per garment across batches, unlike the download folder,
        // which is per batch.
        string output = Path.Combine(AppPaths.RootDirectory, "client-boards", item.GarmentId);
        Directory.CreateDirectory(output);
        JobRecord job = new()
        {
            Id = id,
            Title = $"搭配图 · {styleName} · {item.Name}" + (item.Color.Length > 0 ? " / " + item.Color : ""),
            TaskKind = JobTaskKind.StyleImage,
            ImageGenerationCount = 1,
            ImageOutputDirectory = output,
            WorkDirectory = Services.JobStore.GetWorkDirectory(id),
            Status = JobStatus.Running,
            StatusDetail = "正在生成搭配图",
            ClientBoard = new ClientBoardJobSpec
            {
                GarmentId = item.GarmentId,
                StyleId = targetStyleId,
                StyleName = styleName,
                SourceIds = item.SourceIds.ToArray(),
                TargetScope = scope,
                ModelId = model.ModelId,
                ModelName = model.Name,
                ModelSha256 = model.Sha256,
                ModelGender = model.Gender
            }
        };
        Directory.CreateDirectory(job.WorkDirectory);
        return job;
    }

    private static string ReadBatchRecordString(JsonElement element, string name)
    {
        // Looks for the string first at the top level, then recursively under "record" and then
        // "data". The first non-empty match wins, and "" means it was not found.
        if (element.ValueKind != JsonValueKind.Object) return "";
        if (element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String) return value.GetString() ?? "";
        foreach (string wrapper in new[] { "record", "data" })
            if (element.TryGetProperty(wrapper, out JsonElement wrapped) && wrapped.ValueKind == JsonValueKind.Object)
            {
                string nested = ReadBatchRecordString(wrapped, name);
                if (nested.Length > 0) return nested;
            }
        return "";
    }
    // payload 在 JSON 中是字符串载荷，也可能在历史/代理响应中展开成对象。
    private static string ReadBatchPayloadString(JsonElement record, string name)
    {
        if (record.ValueKind != JsonValueKind.Object || !record.TryGetProperty("payload", out JsonElement payload)) return "";
        if (payload.ValueKind == JsonValueKind.String)
        {
            // A string payload is parsed again as JSON and cloned, so the result does not depend
            // on the temporary document. A malformed string yields "" instead of throwing.
            try { payload = JsonDocument.Parse(payload.GetString() ?? "{}").RootElement.Clone(); }
            catch (JsonException) { return ""; }
        }
        return payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? "" : "";
    }

    /// <summary>
    /// 没有指定风格时，把「生成配件」带到风格列表，等用户选好风格后再从这里进入批量搭配。
    /// 指定风格后生成仍直接跳批量搭配。
    /// </summary>
    private async void OnUploadAccessory(object sender, RoutedEventArgs e) => await UploadLibraryAccessoryAsync();

    private async Task UploadLibraryAccessoryAsync()
    {
        StyleLibraryStyle[]? styles = [.. _styles];
        // A status text starting with the load-failure prefix means the style list is unusable,
        // even if _styles still holds an older value.
        if (_client is null || Status.Text.StartsWith("风格库加载失败", StringComparison.Ordinal))
        {
            Status.Text = "风格列表尚未可用，请稍后重试。";
            return;
        }
        if (styles is null || styles.Length == 0)
        {
            Status.Text = "还没有可用的配件风格。";
            return;
        }
        ScrollViewer scroll = new()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            MaxHeight = 520,
            Content = new ItemsControl { ItemsSource = styles.Select(StyleLibraryCard.ForStyle).ToArray(), ItemTemplate = (DataTemplate)Resources["StyleTemplate"] }
        };
        TextBlock hint = new()
        {
            Text = "搭配配件品先选定风格：在这里生成后会进入该风格的批量搭配。",
            TextWrapping = TextWrapping.Wrap,
            Opacity = .7
        };
        TextBlock error = new() { Opacity = 0, TextWrapping = TextWrapping.Wrap };
        void dismiss(object sender, RoutedEventArgs _) => ((Popup)((Button)sender).Tag!).IsOpen = false;
        // Queued onto the dispatcher so the panel's click handler returns first. If the clicked
        // button has no style as its DataContext, the first style is used.
        void select(object sender, RoutedEventArgs e) => DispatcherQueue.TryEnqueue(() => _ = UploadCompanionAsync(((Button)sender).DataContext as StyleLibraryStyle ?? styles[0]));
        Popup popup = ViewKit.Panel(Background!, "选择配件风格", 620, hint, scroll, error,
            ViewKit.Footer(dismiss, ("关闭", ViewKit.ButtonStyle.Secondary)));
        ViewKit.ApplyPanelButtonClicks(popup, select);
        ViewKit.ShowCentered(popup);
    }

    /// <summary>为指定风格拍摄/上传搭配配件品，生成后直接进入该风格的批量搭配。</summary>
    private async Task UploadCompanionAsync(StyleLibraryStyle style)
    {
        if (_client is null || _lifetime is null) return;
        CancellationToken cancellation = _lifetime.Token;
        RendererEndpoint? renderer = Services.CreateRenderer();
        if (renderer is null) { Status.Text = "本机图形模型不可用，无法生成配件品。"; return; }
        try
        {
            Status.Text = $"正在为「{style.Name}」生成搭配配件品…";
            string task = await _client.CreateCompanionAccessoryTaskAsync(style.StyleId, cancellation);
            CheckSyntax();
            string prompt = CompanionAccessoryPrompt.ForStyle(style.Name);

            async Task<string> render(int round)
            {
                using RendererJob job = await renderer.CreateCompanionAccessoryJobAsync(prompt, round, cancellation);
                if (await job.RunAsync(cancellation)?.FirstPath() is not { } temporary)
                    throw new InvalidOperationException($"配件品生成失败{(string.IsNullOrWhiteSpace(job.ErrorSummary) ? "" : ": " + job.ErrorSummary)}");
                return temporary;
            }
            async Task<CompanionAccessoryChoice> attempt(string temporary, bool cancel)
            {
                // The renderer output is copied to a unique temp file before uploading, so the
                // upload never reads the renderer's own file. The copy is removed in finally, and
                // delete errors are ignored.
                string final = Path.Combine(Path.GetTempPath(), "AIVideoStudio", "generation-publish", Guid.NewGuid().ToString("N") + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(final)!);
                File.Copy(temporary, final, true);
                StyleLibraryAccessory accessory;
                try
                {
                    // When cancel is set, the temporary path is returned before upload and nothing
                    // is submitted. The check after the upload returns only the uploaded id.
                    if (cancel) return new(temporary, null, null);
                    string uploaded = await _client!.UploadGenerationImageAsync(final, cancellation);
                    if (cancel) return new(null, uploaded, null);
                    accessory = await _client.SubmitCompanionAccessoryAsync(style.StyleId, task, uploaded, false, cancellation);
                }
                finally { try { File.Delete(final); } catch (IOException) { } catch (UnauthorizedAccessException) { } }
                CheckSyntax();
                string image = await _client.GetCompanionAccessoryImageAsync(style.StyleId, accessory.Slug, false, cancellation);
                CheckSyntax();
                return new(null, null, new StyleLibraryItem
                {
                    Name = accessory.Name, Slug = accessory.Slug, ImageUrl = image,
                    Category = accessory.Category, Description = accessory.Description
                });
            }

            CompanionAccessoryChoice? choice = await CompanionAccessoryDialogRunner.RunAsync(
                XamlRoot, $"为「{style.Name}」生成搭配配件品", Background!,
                $"生成搭配配件品：将结合「{style.Name}」的风格描述，生成一件适合这一风格的摄影棚单品。\n" +
                "每次生成 2 张候选（换个方向），选中满意的一张点「保存并进入搭配」即可——保存后会进入「" + style.Name + "」的批量搭配。",
                render, attempt, CheckSyntax, cancellation);
            CheckSyntax();
            // A choice with a temporary result means the image was kept without being submitted,
            // but the styling-item cache is still cleared.
            if (choice?.Temporary is not null) ClearPageCache(ref _stylingItems);
            if (choice?.Image is { } image)
            {
                App.ViewModel?.Composer.ForgetSingleStyleMaterialGeneration(image.StyleId);
                // 刷新配件缓存，进入该风格的批量搭配（批量搭配会用到刚加进去的配件）。
                ClearPageCache(ref _accessories);
                await LoadAccessoriesAsync();
                ClearPageCache(ref _stylingItems);
                Status.Text = $"配件品「{image.Name}」已保存，进入「{style.Name}」批量搭配…";
                OnOutfitClick(style);
            }
            else Status.Text = "配件品已保存到图上，可在搭配里挑用。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = (ex is HttpRequestException request ? $"上传配件品失败（{Hint(request)}）：" : "上传配件品失败：") + ex.Message; }
    }

    /// <summary>给公共搭配板批量添加新搭配项（组合名 / 风格 / 版单 / 附加图 / 时刻图），走 CompanionAdd。</summary>
    private async Task AddPublicCompanionsAsync(StyleLibraryStyle style)
    {
        if (_client is null || _lifetime is null) return;
        CancellationToken cancellation = _lifetime.Token;
        RendererEndpoint? renderer = Services.CreateRenderer();
        if (renderer is null)
        {
            Status.Text = "本机图形模型不可用，无法批量生成配件品。";
            return;
        }
        // The renderer is probed before any work starts. The message points admins to device
        // management, while other users are told to ask operations to start ComfyUI.
        if (!await RendererProbe.ReachableAsync(renderer.BaseAddress, cancellation))
        {
            if (CloudAdmin.IsSignedInAsAdmin(Services.Settings))
            {
                Status.Text = $"服务端 ComfyUI（{renderer.BaseAddress}）不可达，无法批量添加搭配图：请先到设备管理确认它已在线。";
                return;
            }
            Status.Text = $"服务端 " + renderer.BaseAddress + "（ComfyUI）不可达，运维设备管理哪台机器显示此地址，让该机启动 ComfyUI。";
            return;
        }
        try
        {
            System.Collections.ObjectModel.ObservableCollection<StyleLibraryAccessory> items = await _client.PublicBoardItemsAsync(style.StyleId, cancellation);
            if (items.Count == 0)
            {
                Status.Text = "这张公共搭配板还没有搭配项，无需生成。";
                return;
            }
            System.Collections.Generic.IReadOnlyList<StyleLibraryAccessory> templates = items.Where(i => i.IsTemplate).ToArray();
            System.Collections.Generic.IReadOnlyList<StyleLibraryAccessory> attachments = items.Where(i => i.IsAttachment).ToArray();
            System.Collections.Generic.IReadOnlyList<StyleLibraryAccessory> looks = items.Where(i => i.IsLook).ToArray();
            // The title and style counts are added to the template, attachment and look counts. The
            // total is compared with results.Count at the end to tell full success from partial
            // success.
            int total = items.Count(i => i.IsTitle) + items.Count(i => i.IsStyle) + templates.Count + attachments.Count + looks.Count;
            Status.Text = $"正在为公共搭配板生成 {total} 张搭配图…";
            List<CompanionBatchWork> companionBatch = [];
            RendererEndpoint? companionRenderer = renderer;

            // 准备某类搭配项的批量生成器：为每个搭配项取配件参考图，
            // 返回"执行第 n 项"的委托。
            async Task<(int Count, Func<int, Task<(string? Label, string Result)>> Generate)> BatchFor(
                System.Collections.Generic.IReadOnlyList<StyleLibraryAccessory> menu)
            {
                // All references are resolved and all cloud jobs are waited on before any step
                // runs. Any failure here aborts the whole kind before step 1.
                var batch = new (string? Label, CloudGeneration Source, CloudStyleJob Job, Func<RendererOutput, Task<string>> Download, string? SubmitKind)[menu.Count];
                for (int m = 0; m < menu.Count; m++)
                {
                    StyleLibraryAccessory accessory = menu[m];
                    string reference;
                    // A look item uses a reference found by display name. Other items download
                    // their own image.
                    if (accessory.IsLook)
                    {
                        ViewKit.AccessorySearch search = await ViewKit.ResolveAccessoryByDisplayNameAsync(
                            _client, Services.HttpClient, [accessory], cancellation);
                        if (search.Error is not null || search.Match is null)
                            throw new InvalidOperationException(search.Error ?? $"「{accessory.Name}」没有参考图，无法批量生成时刻图。请先上传参考图或换一个搭配项。");
                        reference = search.Match.ImagePath;
                    }
                    else reference = await _client.DownloadGenerationImageAsync(accessory.ImageUrl, cancellation);
                    CloudGeneration source;
                    CloudStyleJob job;
                    Func<RendererOutput, Task<string>> download;
                    string? submitKind = null;
                    if (accessory.IsLook)
                    {
                        using RendererJob companion = await companionRenderer.CreateCompanionLookGapJobAsync(reference, 1, cancellation);
                        if (await companion.RunAsync(cancellation) is not { Filenames.Count: > 0 } temporary)
                            throw new InvalidOperationException($"「{accessory.Name}」时刻图生成失败{(string.IsNullOrWhiteSpace(companion.ErrorSummary) ? "" : ": " + companion.ErrorSummary)}");
                        string publishPath = Path.Combine(Path.GetTempPath(), "AIVideoStudio", "generation-publish", Guid.NewGuid().ToString("N") + ".png");
                        Directory.CreateDirectory(Path.GetDirectoryName(publishPath)!);
                        File.Copy(temporary.FullName, publishPath, true);
                        try
                        {
                            string uploaded = await _client.UploadGenerationImageAsync(publishPath, cancellation);
                            source = await _client.AppendNonSelectableJobImageAsync(style.StyleId,
                                await _client.CreateCompanionLookGapTaskAsync(uploaded, cancellation), cancellation);
                            submitKind = AdminApiPaths.CompanionLookGap;
                        }
                        finally
                        {
                            try { File.Delete(publishPath); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                        }
                        // Look jobs go through the cloud GPU queue with a 10-minute wait.
                        job = await _client.WaitStyleJobAsync(source.JobId, cancellation, "GPU", TimeSpan.FromMinutes(10), "CLOUD_GPU_QUEUE");
                        download = output => _client.DownloadStyleJobImageAsync(accessory.Slug, source.JobId, false, output.Filenames[0].Index, null, output.Filenames[0].Subfolder, output.Filenames[0].Type, cancellation);
                    }
                    else
                    {
                        source = await _client.CreateCompanionPublicAddTaskAsync(style.StyleId, accessory.Slug);
                        job = await _client.WaitStyleJobAsync(source.JobId, cancellation);
                        download = output => _client.DownloadStyleJobImageAsync(accessory.Slug, source.JobId, false, output.Filenames[0].Index, null, output.Filenames[0].Subfolder, output.Filenames[0].Type, cancellation);
                    }
                    batch[m] = (accessory.Name, source, job, download, submitKind);
                }
                return (menu.Count, async step =>
                {
                    var (label, source, job, download, submitKind) = batch[step];
                    System.Collections.Generic.List<OutputCandidate> candidates = [];
                    using RendererJob companionJob = await companionRenderer.CreateCompanionAddJobAsync(source, job.StyleId, 1, null, cancellation);
                    if (await companionJob.RunAsync(cancellation) is not { Filenames.Count: > 0 } output)
                        throw new InvalidOperationException($"桌面配件品生成失败（{companionJob.ErrorSummary}）");
                    string path = await download(output);
                    candidates.Add(new(source.JobId, job.StyleId, path, Path.GetExtension(output.Filenames[0].Filename).TrimStart('.')));
                    string result;
                    // Each step adds exactly one candidate, so it is applied directly. The
                    // candidate dialog path runs only when there is more than one.
                    if (candidates.Count == 1) result = await ApplyStyleAsync(candidates[0]);
                    else
                    {
                        Func<OutputCandidate, Task<string>> apply = each => ApplyStyleAsync(each);
                        if (submitKind is not null)
                        {
                            apply = async each =>
                            {
                                OutputCandidate stored = await _client.AppendNonSelectableJobImageAsync(style.StyleId, source, cancellation);
                                CheckSyntax();
                                await _client.CompleteStyleJobAsync(stored.JobId, submitKind, each.Path, Path.GetFileNameWithoutExtension(each.Path), cancellation);
                                CheckSyntax();
                                return "公共搭配板｜" + label;
                            };
                        }
                        result = await SaveOutputsAsync(apply, await PublicCandidateDialog.ResolveAsync(XamlRoot, $"「{label}」的候选参考图", candidates, cancellation: cancellation)) ?? "";
                    }
                    return (label, result);
                });
            }

            List<string> results = [];
            List<string> errors = [];
            async Task batchKind(string kindName, IReadOnlyList<StyleLibraryAccessory> menu)
            {
                if (menu.Count == 0) return;
                int position = 0;
                try
                {
                    var (count, generate) = await BatchFor(menu);
                    for (int i = 0; i < count; i++)
                    {
                        position = i + 1;
                        Status.Text = $"正在生成{kindName}…（{i + 1}/{count}）";
                        (string? label, string result) = await generate(i);
                        results.Add(result);
                        // Waits between steps for the policy interval, so cloud jobs do not start
                        // too close together.
                        await Task.Delay(CloudStyleJobPolicy.StartIntervalMilliseconds, cancellation);
                    }
                }
                catch (OperationCanceledException ex) { errors.Add("\n" + kindName + "已中断，保存失败的项可重新生成：" + ex.Message); }
                catch (Exception ex) { errors.Add(kindName + (position == 0 ? "未开始" : "卡在第" + position + "步") + "（未成功的项可重新生成）：" + ex.Message); }
            }
            // Kinds run in a fixed order, one after another. A failed kind does not stop the ones
            // after it.
            await batchKind("组合名", items.Where(i => i.IsTitle).ToArray());
            await batchKind("风格", items.Where(i => i.IsStyle).ToArray());
            await batchKind("版单", templates);
            await batchKind("附加图", attachments);
            await batchKind("时刻图", looks);
            try { await GenerateBatchCompanionMenusAsync(companionBatch, cancellation); }
            catch (Exception ex) { errors.Add("配件品批量已卡住（未成功的项可重新生成）：" + ex.Message); }

            if (results.Count == 0)
                Status.Text = "公共搭配板没有成功生成可展示的搭配图。" + string.Join(" ", errors);
            else
            {
                // Only after at least one success are the library, garment and gallery caches
                // cleared and the public gallery reloaded.
                ClearPageCache(ref _library);
                ClearPageCache(ref _garmentsByStyleId);
                ClearPageCache(ref _galleries);
                _ = ViewKit.LoadItemsAsync(Gallery, (_, cancel) => _client.PublicGalleryAsync(style.StyleId, cancel),
                    error => _ = Status.ShowTransientAsync(error, ViewKit.RequestFailureHint), ErrorPanel, message => _gallerySnapshot = message,
                    snapshot: new GallerySnapshotPolicy(_ => true));
                Status.Text = results.Count == total
                    ? $"已为公共搭配板生成 {results.Count} 张搭配图。" + (errors.Count == 0 ? "" : " " + string.Join(" ", errors))
                    : $"已生成 {results.Count}/{total} 张搭配图；未完成项可重新生成。" + string.Join(" ", errors);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = (ex is HttpRequestException request ? $"批量添加失败（{Hint(request)}）：" : "批量添加失败：") + ex.Message; }
    }

    /// <summary>
    /// Checks the session and then page cancellation. It is called between awaited steps so work
    /// stops once the page or session ends.
    /// </summary>
    private void CheckSyntax()
    {
        CheckSession();
        _lifetime!.Token.ThrowIfCancellationRequested();
    }

    private static StackPanel StyleToolContent(string title, Symbol symbol) => new()
    {
        Orientation = Orientation.Horizontal,
        Spacing = 6,
        VerticalAlignment = VerticalAlignment.Center,
        Children =
        {
            new Viewbox
            {
                Width = 16,
                Height = 16,
                Child = new SymbolIcon { Symbol = symbol },
                Stretch = Stretch.Uniform
            },
            new TextBlock { Text = title, VerticalAlignment = VerticalAlignment.Center }
        }
    };
}
