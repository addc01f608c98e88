/*
 * Shows the user's buyer-show photo batches as cards, where each batch is a set of real photos
 * whose Nth photo drives the Nth generated image. Reload first renders the local store, then runs
 * a cloud sync and renders again. Clicking a card opens a detail dialog. From there the user can
 * apply the batch to the composer, open the editor, delete it, or, as admin, toggle whether it is
 * public. Every change goes into the shared _batches list, is saved to the store, and is
 * re-rendered. The _dialogOpen flag keeps these dialogs from overlapping, because only one
 * ContentDialog can be open at a time.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System.Linq;
using System.Net.Http;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

/// <summary>买家秀-照片批次：一批真人照片当模板，选一个 = 生成 N 张派生图（第 N 张对第 N 镜）。</summary>
public sealed partial class PhotoBatchPage : Page
{
    /// <summary>
    /// Set while a detail or editor dialog is showing. Every dialog path must clear it, or no later
    /// dialog can open.
    /// </summary>
    private bool _dialogOpen;
    /// <summary>
    /// Set while a cloud sync is running. Reload fires from both Loaded and OnNavigatedTo, and this
    /// flag stops the second call from starting a parallel sync. That call still reloads and
    /// renders the local list.
    /// </summary>
    private bool _syncing;

    /// <summary>保存完整的批次集合；卡片显示时再按当前账户过滤，更新时原地替换。</summary>
    private List<BuyerShowPhotoBatch> _batches = new();

    public PhotoBatchPage()
    {
        InitializeComponent();
        // Reload can run from both Loaded and OnNavigatedTo in one visit; the _syncing flag stops
        // the syncs from doubling.
        Loaded += (_, _) => Reload();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        Reload();
    }

    /// <summary>先用本地快照秒开，再同步云端批次后重读本地文件。</summary>
    private async void Reload()
    {
        // Loads the local snapshot first, so cards appear before any network work starts.
        _batches = BuyerShowPhotoBatchStore.Load().ToList();
        RenderCards();
        if (_syncing) return;
        _syncing = true;
        try
        {
            // Progress messages go through DispatcherQueue, so the sync may report from any thread
            // and StatusText is still only written on the UI thread.
            await BuyerShowPhotoBatchCloudSync.SyncAsync(Services.HttpClient, Services.Settings,
                message => DispatcherQueue.TryEnqueue(() => StatusText.Text = message),
                CancellationToken.None);
            // Reads the store again after the sync instead of using a return value, so the cards
            // reflect whatever the sync wrote to disk.
            _batches = BuyerShowPhotoBatchStore.Load().ToList();
            RenderCards();
        }
        catch (Exception ex)
        {
            // On failure the cards from the local snapshot stay on screen; only the status line
            // reports the error.
            StatusText.Text = "同步公共买家秀批次失败：" + ex.Message;
        }
        finally
        {
            // Cleared in finally so a failed sync does not block every later Reload from syncing.
            _syncing = false;
        }
    }

    private void RenderCards()
    {
        var cards = new List<PhotoBatchCard>();
        // _batches keeps every batch. Only the displayed cards are filtered to what the current
        // account in Settings may see. EmptyText can therefore show even when _batches is not
        // empty.
        foreach (var batch in BuyerShowPhotoBatchAccess.Filter(_batches, Services.Settings))
        {
            // The cover is the first photo whose file still exists. If none exist, cover is null
            // and the card has no image.
            var cover = batch.Photos.FirstOrDefault(File.Exists);
            ImageSource? thumb = null;
            if (!string.IsNullOrWhiteSpace(cover))
            {
                // A path that cannot become a Uri or bitmap is ignored, and the card is shown
                // without a cover instead of stopping the whole render.
                try { thumb = Thumbnail(cover, 480); } catch { }
            }
            cards.Add(new PhotoBatchCard { Batch = batch, CoverSource = thumb });
        }

        BatchGrid.ItemsSource = cards;
        EmptyText.Visibility = cards.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ReplaceBatch(BuyerShowPhotoBatch updated)
    {
        // Matches ids case-insensitively and swaps in the updated record. If no id matches, the
        // list is saved unchanged.
        _batches = _batches
            .Select(batch => string.Equals(batch.Id, updated.Id, StringComparison.OrdinalIgnoreCase) ? updated : batch)
            .ToList();
        BuyerShowPhotoBatchStore.Save(_batches);
        RenderCards();
    }

    private bool IsAdmin => CloudAdmin.IsSignedInAsAdmin(Services.Settings);

    /// <summary>点批次打开详情菜单（默认动作=用我的商品拍这套）。</summary>
    private async void OnBatchClick(object sender, ItemClickEventArgs e)
    {
        // Any clicked item that is not a PhotoBatchCard is ignored.
        if (e.ClickedItem is not PhotoBatchCard card) return;
        try
        {
            await ShowDetailAsync(card.Batch);
        }
        catch (Exception ex)
        {
            // ShowDetailAsync only clears the flag around ShowAsync. An exception while building
            // the dialog, for example Thumbnail throwing on a bad path, would otherwise leave
            // _dialogOpen stuck at true.
            _dialogOpen = false;
            StatusText.Text = "打开照片批次失败：" + ex.Message;
        }
    }

    private async void OnCreateBatch(object sender, RoutedEventArgs e)
    {
        // Passing null makes the editor create a new batch instead of editing one.
        await ShowEditorAsync(null);
    }

    private async Task ShowDetailAsync(BuyerShowPhotoBatch batch)
    {
        // A second click while any dialog is open is silently ignored.
        if (_dialogOpen) return;
        _dialogOpen = true;
        var strip = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        // Photos whose files are gone get no thumbnail. The caption below still counts every
        // stored path.
        foreach (var photo in batch.Photos.Where(File.Exists))
        {
            strip.Children.Add(new Border
            {
                Width = 120,
                Height = 160,
                CornerRadius = new CornerRadius(6),
                Child = new Image
                {
                    Width = 120,
                    Height = 160,
                    Stretch = Stretch.UniformToFill,
                    Source = Thumbnail(photo, 240)
                }
            });
        }
        var content = new StackPanel
        {
            Spacing = 10,
            Width = 540,
            Children =
            {
                new TextBlock
                {
                    Text = $"照片 {batch.Photos.Count} 张 · 第 N 张对第 N 镜 · 生成 {batch.Photos.Count} 张 · 无场景费",
                    Style = (Style)Application.Current.Resources["CaptionStyle"],
                    TextWrapping = TextWrapping.Wrap
                },
                new TextBlock
                {
                    Text = batch.AutoStyle
                        ? "搭配：自动搭配（从公共搭配库选下装/鞋/包；参考图只提供动作/背景/光/色调）"
                        : "搭配：沿用照片里的穿搭（只替换目标商品，其它衣服/鞋/包/配饰原样保留，不换季）",
                    Style = (Style)Application.Current.Resources["CaptionStyle"],
                    TextWrapping = TextWrapping.Wrap
                },
                new TextBlock
                {
                    Text = batch.ActionMode == "design"
                        ? "动作：设计新动作（照片只提供风格/场景/光线/色调，动作由系统重新设计）"
                        : "动作：保持原动作（第 N 张照片的构图/动作/背景/光线/色调原样复刻）",
                    Style = (Style)Application.Current.Resources["CaptionStyle"],
                    TextWrapping = TextWrapping.Wrap
                },
                new ScrollViewer
                {
                    Content = strip,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollMode = ScrollMode.Enabled,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                    VerticalScrollMode = ScrollMode.Disabled,
                    MaxHeight = 170
                },
                new TextBlock
                {
                    Text = "同一批最好同一个人、同一组光线。套用后人物默认用照片里的人；在拍照页换成自己的模特或随机模特时，参考脸会自动遮掉。",
                    Style = (Style)Application.Current.Resources["CaptionStyle"],
                    TextWrapping = TextWrapping.Wrap
                }
            }
        };
        // An empty SecondaryButtonText hides the Edit button. Remote batches and batches the
        // current account cannot manage cannot be edited here.
        var dialog = new ContentDialog
        {
            Title = batch.Name,
            Content = new ScrollViewer
            {
                Content = content,
                MaxHeight = 560
            },
            PrimaryButtonText = "用我的商品拍这套",
            SecondaryButtonText = batch.Remote || !BuyerShowPhotoBatchAccess.CanManage(batch, Services.Settings) ? "" : "编辑",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        // 管理员：把这个批次设为/取消公共
        if (IsAdmin)
        {
            // The label depends on the current state: a public batch offers to withdraw, a private
            // one offers to publish.
            var publishButton = new Button { Content = batch.Public ? "取消公共" : "发布为公共", HorizontalAlignment = HorizontalAlignment.Left };
            publishButton.Click += async (_, _) =>
            {
                try
                {
                    // Hide makes ShowAsync return None, so its finally clears _dialogOpen and no
                    // follow-up action runs. Yielding lets that finish before status updates and
                    // later dialogs.
                    dialog.Hide();
                    await Task.Yield();
                    StatusText.Text = batch.Public ? "正在取消公共…" : "正在发布公共批次…";
                    // 没有 CloudPackId 的批次走完整发布，写回返回的权威批次。
                    if (!string.IsNullOrEmpty(batch.CloudPackId) && (batch.Public || batch.Remote))
                    {
                        await BuyerShowPhotoBatchCloudSync.SetPublicAsync(Services.HttpClient, Services.Settings,
                            batch.CloudPackId!, !batch.Public,
                            message => DispatcherQueue.TryEnqueue(() => StatusText.Text = message), CancellationToken.None);
                        // The batch captured here keeps its old Public value. The status message
                        // below uses it: if the batch was public, it reports the withdrawal.
                        ReplaceBatch(batch with { Public = !batch.Public });
                        StatusText.Text = batch.Public ? $"「{batch.Name}」已取消公共。" : $"「{batch.Name}」已设为公共。";
                    }
                    else
                    {
                        var admin = await BuyerShowPhotoBatchCloudSync.PublishAsync(Services.HttpClient, Services.Settings, batch, true,
                            message => DispatcherQueue.TryEnqueue(() => StatusText.Text = message), CancellationToken.None);
                        // The batch returned by PublishAsync replaces the local one, so its
                        // CloudVersion and any other server-set fields are kept.
                        ReplaceBatch(admin);
                        StatusText.Text = $"「{batch.Name}」已发布为公共批次（v{admin.CloudVersion}）。";
                    }
                    // Reload runs a new sync so the list reflects the server after the change.
                    Reload();
                }
                catch (Exception ex)
                {
                    StatusText.Text = "公共批次发布失败：" + ex.Message;
                }
            };
            content.Children.Add(publishButton);
        }
        // Deleting is only offered for local batches the current account can manage.
        if (!batch.Remote && BuyerShowPhotoBatchAccess.CanManage(batch, Services.Settings))
        {
            var deleteButton = new Button { Content = "删除这个批次", Foreground = (Brush)Application.Current.Resources["BrandAccentBrush"] };
            deleteButton.Click += async (_, _) =>
            {
                try
                {
                    dialog.Hide();
                    await Task.Yield();
                    // The confirmation is shown only after the detail dialog is hidden, since two
                    // ContentDialogs cannot be open at once.
                    if (!await ConfirmAsync("删除照片批次", $"删除「{batch.Name}」？照片文件会保留在本地，只移除这个批次入口。", "删除"))
                        return;
                    if (!string.IsNullOrEmpty(batch.CloudPackId))
                    {
                        // The cloud pack is disabled before the local entry is removed. If this
                        // throws, the catch runs and the local list is left unchanged.
                        await BuyerShowPhotoBatchCloudSync.SetEnabledAsync(Services.HttpClient, Services.Settings,
                            batch.CloudPackId!, false, message => DispatcherQueue.TryEnqueue(() => StatusText.Text = message), CancellationToken.None);
                    }
                    // Removal matches ids exactly, unlike the case-insensitive match in
                    // ReplaceBatch. Photo files on disk are not touched.
                    _batches = _batches.Where(item => item.Id != batch.Id).ToList();
                    BuyerShowPhotoBatchStore.Save(_batches);
                    Reload();
                    StatusText.Text = $"已删除批次「{batch.Name}」。";
                }
                catch (Exception ex)
                {
                    StatusText.Text = "删除照片批次失败：" + ex.Message;
                }
            };
            content.Children.Add(deleteButton);
        }
        ApplyDialogStyle(dialog, 620);
        ContentDialogResult result;
        try
        {
            // The finally clears _dialogOpen before the follow-up below. Without it,
            // ShowEditorAsync would see the flag still set and return at once.
            result = await dialog.ShowAsync();
        }
        finally
        {
            _dialogOpen = false;
        }
        if (result == ContentDialogResult.Primary)
        {
            await ApplyBatchAsync(batch);
        }
        else if (result == ContentDialogResult.Secondary)
        {
            await ShowEditorAsync(batch);
        }
    }

    /// <summary>
    /// Guards against overlapping dialogs and turns any editor exception into a status message. The
    /// flag is reset in all cases.
    /// </summary>
    private async Task ShowEditorAsync(BuyerShowPhotoBatch? existing)
    {
        if (_dialogOpen) return;
        _dialogOpen = true;
        try
        {
            await ShowEditorCoreAsync(existing);
        }
        catch (Exception ex)
        {
            StatusText.Text = "照片批次编辑失败：" + ex.Message;
        }
        finally
        {
            _dialogOpen = false;
        }
    }

    private async Task ShowEditorCoreAsync(BuyerShowPhotoBatch? existing)
    {
        var name = new TextBox { Text = existing?.Name ?? "", PlaceholderText = "批次名称，例如：山系 · 草甸 8 张" };
        // Missing files are dropped up front. An edited batch with missing photos therefore
        // differs from existing.Photos and is imported again on save.
        var photos = existing?.Photos.Where(File.Exists).ToList() ?? new List<string>();
        var strip = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var scroll = new ScrollViewer
        {
            Content = strip,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollMode = ScrollMode.Enabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollMode = ScrollMode.Disabled,
            MaxHeight = 170
        };
        // Rebuilds the whole strip from the current photos list, and shows a placeholder text when
        // the list is empty.
        void RefreshStrip()
        {
            strip.Children.Clear();
            foreach (var photo in photos)
                strip.Children.Add(new Border { Width = 120, Height = 160, CornerRadius = new CornerRadius(6), Child = new Image { Width = 120, Height = 160, Stretch = Stretch.UniformToFill, Source = Thumbnail(photo, 240) } });
            if (strip.Children.Count == 0) strip.Children.Add(new TextBlock { Text = "还没有照片", Style = (Style)Application.Current.Resources["CaptionStyle"], VerticalAlignment = VerticalAlignment.Center });
        }
        RefreshStrip();
        var pickButton = new Button { Content = photos.Count > 0 ? $"已选 {photos.Count} 张照片（最多 12 张）" : "选择照片（1–12 张）" };
        pickButton.Click += async (_, _) =>
        {
            // A new pick replaces the selection instead of adding to it. An empty pick keeps the
            // previous photos. Anything beyond 12 is silently cut off.
            var picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, false);
            if (picked.Paths.Count == 0) return;
            photos = picked.Paths.Take(12).ToList();
            pickButton.Content = $"已选 {photos.Count} 张照片（最多 12 张）";
            RefreshStrip();
        };
        // The keep-outfit option is checked for new batches and for any batch whose AutoStyle is
        // not true.
        var outfitKeep = new RadioButton { Content = "沿用照片里的穿搭（默认）", GroupName = "photo-batch-outfit", IsChecked = existing?.AutoStyle != true };
        var outfitAuto = new RadioButton { Content = "自动搭配（从公共搭配库选下装/鞋/包）", GroupName = "photo-batch-outfit", IsChecked = existing?.AutoStyle == true };
        var outfitTip = new TextBlock
        {
            Text = "沿用：只替换目标商品，其他原样保留——不按季节重配，鞋/包/配饰也不换。\n自动：照片只提供动作/背景/光线/色调，穿搭从公共搭配库选。",
            Style = (Style)Application.Current.Resources["CaptionStyle"],
            TextWrapping = TextWrapping.Wrap
        };
        // Any ActionMode other than "design", including null on a new batch, is shown as keep.
        var actionKeep = new RadioButton { Content = "保持原动作（默认）", GroupName = "photo-batch-action", IsChecked = existing?.ActionMode != "design" };
        var actionDesign = new RadioButton { Content = "设计新动作", GroupName = "photo-batch-action", IsChecked = existing?.ActionMode == "design" };
        var actionTip = new TextBlock
        {
            Text = "保持原动作：第 N 张照片的构图/动作/背景/光线/色调原样复刻。\n设计新动作：照片只提供风格/场景/光线/色调，动作由系统重新设计。",
            Style = (Style)Application.Current.Resources["CaptionStyle"],
            TextWrapping = TextWrapping.Wrap
        };
        // Holds validation and import errors. It stays empty until a save attempt fails, and then
        // shows on the re-opened dialog.
        var tip = new TextBlock { Text = string.Empty, FontSize = 12, Foreground = (Brush)Application.Current.Resources["BrandAccentBrush"], TextWrapping = TextWrapping.Wrap };
        var form = new StackPanel
        {
            Spacing = 8,
            Width = 460
        };
        // Always adds a caption TextBlock above the control, even when the label is empty.
        void Row(string label, UIElement control)
        {
            form.Children.Add(new TextBlock { Text = label, Style = (Style)Application.Current.Resources["CaptionStyle"] });
            form.Children.Add(control);
        }
        Row("", name);
        Row("照片", pickButton);
        form.Children.Add(scroll);
        form.Children.Add(new TextBlock { Text = "第 1 张自动做封面；第 N 张对第 N 镜；最多 12 张。建议同一批同一个人、同一组光线。", Style = (Style)Application.Current.Resources["CaptionStyle"], TextWrapping = TextWrapping.Wrap });
        Row("", outfitKeep);
        form.Children.Add(outfitAuto);
        form.Children.Add(outfitTip);
        Row("", actionKeep);
        form.Children.Add(actionDesign);
        form.Children.Add(actionTip);
        form.Children.Add(tip);
        var dialog = new ContentDialog
        {
            Title = existing == null ? "新建照片批次" : "编辑照片批次",
            Content = new ScrollViewer { Content = form, MaxHeight = 580 },
            PrimaryButtonText = "保存",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };
        ApplyDialogStyle(dialog, 560);
        // A ContentDialog closes on any button press. Each failed check therefore re-shows the
        // same dialog, with the user's input and the tip text kept.
        while (true)
        {
            var result = await dialog.ShowAsync();
            if (result != ContentDialogResult.Primary) return;
            var trimmedName = name.Text.Trim();
            if (trimmedName.Length == 0)
            {
                tip.Text = "请填写批次名称。";
                continue;
            }
            if (photos.Count is < 1 or > 12)
            {
                tip.Text = "请选择 1–12 张照片。";
                continue;
            }
            var id = existing?.Id ?? BuyerShowPhotoBatchStore.NewId();
            // The comparison is order-sensitive but case-insensitive. Example: the same three
            // files in a new order count as changed and are imported again.
            var changedPhotos = existing == null || !photos.SequenceEqual(existing.Photos, StringComparer.OrdinalIgnoreCase);
            List<string> importedPhotos;
            try
            {
                // Importing runs off the UI thread under the batch id. Unchanged photos keep their
                // current paths without copying.
                importedPhotos = changedPhotos
                    ? await Task.Run(() => BuyerShowPhotoBatchStore.ImportPhotos(id, photos).ToList())
                    : photos;
            }
            catch (Exception ex)
            {
                tip.Text = "照片导入失败：" + ex.Message;
                continue;
            }
            // An import that yields no paths is treated as a failure, so a batch is never saved
            // with zero photos.
            if (importedPhotos.Count == 0)
            {
                tip.Text = "照片导入失败，请重新选择。";
                continue;
            }
            // The cloud pack id, cloud version, sort order, creation time and owner key carry over
            // from an edited batch. New batches get the next sort order, the current time and the
            // current account's owner key.
            var batch = new BuyerShowPhotoBatch(
                id,
                trimmedName,
                importedPhotos,
                outfitAuto.IsChecked == true,
                existing?.BuiltIn == true,
                existing?.SortOrder ?? NextSortOrder(),
                existing?.CreatedAt ?? DateTimeOffset.Now,
                actionDesign.IsChecked == true ? "design" : "keep",
                false,
                existing?.CloudPackId,
                existing?.CloudVersion ?? 0,
                false,
                existing?.OwnerKey ?? BuyerShowPhotoBatchAccess.CurrentOwnerKey(Services.Settings));
            // New batches are appended. Edited ones replace the entry with exactly the same id.
            if (existing == null) _batches.Add(batch);
            else _batches = _batches.Select(item => item.Id == id ? batch : item).ToList();
            BuyerShowPhotoBatchStore.Save(_batches);
            // Reload re-reads the store just saved and starts a sync, so the cards show the new
            // batch.
            Reload();
            StatusText.Text = existing != null ? $"已保存「{batch.Name}」：{batch.Photos.Count} 张照片 · {(batch.AutoStyle ? "自动搭配" : "沿用照片穿搭")}。" : $"已新建「{batch.Name}」：{batch.Photos.Count} 张照片 · {(batch.AutoStyle ? "自动搭配" : "沿用照片穿搭")}。";
            return;
        }
    }

    /// <summary>把批次变成 composer 待办模板：跳转拍照页（home）由用户补商品图后点发送开始。</summary>
    private Task ApplyBatchAsync(BuyerShowPhotoBatch batch)
    {
        // The composer is null until the workspace view model exists. In that case only a status
        // message is shown.
        var composer = App.ViewModel?.Composer;
        if (composer == null)
        {
            StatusText.Text = "工作区尚未就绪，请稍后再试。";
            return Task.CompletedTask;
        }
        // Blank and missing paths are skipped and at most 12 are used. The count left over sets
        // how many images are generated.
        var existing = batch.Photos.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path)).Take(12).ToArray();
        if (existing.Length == 0)
        {
            StatusText.Text = "这批照片已经不在本地，请重新选择照片。";
            return Task.CompletedTask;
        }
        try
        {
            // Resets first so leftovers of an earlier template do not mix with the settings
            // applied below.
            composer.ResetForBuyerShowTemplate();
            composer.IsImageMode = true;
            composer.IsPersonPhoto = true;
            composer.IsLongVideoWorkspace = false;
            composer.RestoreTargetKind(false, false);
            composer.ImageAspectRatioIndex = 0; // 每张按各自照片比例，保持一致性不改比例
            composer.Title = "买家秀 · " + batch.Name;
            // One image per photo. Example: 8 photos that still exist give 8 generated images.
            composer.ImageGenerationCount = existing.Length;
            composer.SetPhotoBackgroundPaths(Array.Empty<string>());
            composer.BuyerShowFixedActionPaths = existing;
            composer.BuyerShowStyling = null;
            composer.BuyerShowFramingPlan = null;
            // The first surviving photo becomes the appearance reference for the person.
            composer.SetAppearanceImagePath(existing[0], "照片批次人物");
            // 套用照片后人物默认用“照片里的人”；在拍照页切到自己的模特或随机模特，参考脸就自动遮掉。
            composer.ImageIdentityModeIndex = 1;
            // 本批照片作为待办带到拍照页，发送前补上商品图即可。
            composer.PendingBuyerShow = new BuyerShowPending(
                batch.Id, batch.Name, "", "casual", "photo", "", "3:4", "", "", existing.Length, "", "",
                AutoStyle: batch.AutoStyle, ActionMode: batch.ActionMode);
            StatusText.Text = $"已套用「{batch.Name}」：{existing.Length} 张照片 · 生成 {existing.Length} 张 · 无场景费 · {(batch.AutoStyle ? "自动搭配" : "沿用照片穿搭")}{(batch.ActionMode == "design" ? " · 设计新动作" : " · 保持原动作")}。请补商品图后开始生成。";
            // Switches to the photo workspace only if a ShellPage ancestor is found. Otherwise the
            // page stays put with the status message set.
            if (TryGetShell(out var shell)) shell.ShowPhotoWorkspace();
        }
        catch (Exception ex)
        {
            StatusText.Text = "套用照片批次失败：" + ex.Message;
        }
        // All the work is synchronous, so a completed task is returned to match the awaited call
        // site.
        return Task.CompletedTask;
    }

    private int NextSortOrder()
    {
        // Takes the highest SortOrder across all batches, not just the visible ones, and adds one.
        // Example: orders 0, 3 and 5 give 6; an empty list gives 0.
        return _batches.Count == 0 ? 0 : _batches.Max(batch => batch.SortOrder) + 1;
    }

    private async Task<bool> ConfirmAsync(string title, string message, string confirmText)
    {
        // Close is the default button, so pressing Enter cancels the delete instead of confirming
        // it.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = confirmText,
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };
        ApplyDialogStyle(dialog, 460);
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Overrides the dialog's own resources for background, corner radius and max width, so each
    /// dialog can get its own width.
    /// </summary>
    private void ApplyDialogStyle(ContentDialog dialog, double maxWidth)
    {
        dialog.RequestedTheme = ElementTheme.Dark;
        dialog.Resources["ContentDialogBackground"] = Application.Current.Resources["SurfaceSolidBrush"];
        dialog.Resources["ContentDialogCornerRadius"] = new CornerRadius(16);
        dialog.Resources["ContentDialogMaxWidth"] = maxWidth;
    }

    private static BitmapImage Thumbnail(string path, int decodeWidth)
    {
        // DecodePixelWidth decodes the image at reduced width to keep memory low. A path that is
        // not absolute makes the Uri constructor throw, which the callers catch.
        return new BitmapImage { DecodePixelWidth = decodeWidth, UriSource = new Uri(path) };
    }

    private bool TryGetShell(out ShellPage shell)
    {
        // Walks up the visual tree from this page until it reaches a ShellPage or runs out of
        // parents.
        DependencyObject? candidate = this;
        while (candidate != null && candidate is not ShellPage)
            candidate = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(candidate);
        shell = candidate as ShellPage;
        return shell != null;
    }

}
