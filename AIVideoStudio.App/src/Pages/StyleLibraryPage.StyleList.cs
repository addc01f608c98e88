/*
 * Builds the style library's list view from in-memory styles, accessories, boards and trash.
 * ShowList turns the active tab's data into StyleLibraryCard objects in _allCards, then calls
 * Filter, which narrows them by search text and the filter box and copies one page into Cards.
 * UpdatePager and UpdateLegacyStyleNotice refresh their controls from the same _page, _pageCount,
 * _tab and _selected state. The search, filter, visibility and paging handlers reset or move _page
 * and then re-run Filter or ShowList. LoadCard fetches a card's preview bitmaps through the client
 * under the _images gate, and OnCardClick opens the detail view or dialog that matches the card's
 * kind.
 */
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using System.Net.Http;
using System.Text.Json;
using Windows.UI;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Rebuilds _allCards for _tab and ends by calling Filter, so callers set _tab, the source
    /// filters and _page before calling it. An unrecognised tab produces an empty list.
    /// </summary>
    private void ShowList()
    {
        LibraryHeading.Visibility = LibraryTabs.Visibility = Visibility.Visible;
        UploadAccessoryButton.Visibility = _tab == "items" ? Visibility.Visible : Visibility.Collapsed;
        CreateBoardButton.Visibility = _tab == "boards" ? Visibility.Visible : Visibility.Collapsed;
        ReleaseGeneratedOutfits();
        UpdateLibraryCounts();
        _detailVersion++;
        Gallery.Visibility = Filters.Visibility = Visibility.Visible;
        DetailScroll.Visibility = Visibility.Collapsed;
        BackToStylesButton.Visibility = Visibility.Collapsed;
        if (_tab == "items")
        {
            var mine = _items.Select(i => new StyleLibraryCard { Item = i }).ToList();
            // Public accessories come from every public style's Companions, with null treated as
            // none, and are sorted by name. Each card keeps its owning style in PublicItemOwner,
            // which LoadCard and OnCardClick use to choose the public accessory path.
            var shared = _publicStyles.SelectMany(style => (style.Companions ?? [])
                .Select(companion => new StyleLibraryCard { Item = PublicItem(style, companion), PublicItemOwner = style }))
                .OrderBy(card => card.Name).ToList();
            // Any source value other than the two named ones shows the user's own accessories
            // first, then the public ones.
            _allCards = _itemSourceFilter switch { "公共搭配品" => shared, "我的搭配品" => mine, _ => [.. mine, .. shared] };
        }
        else if (_tab == "boards")
        {
            // In the combined view, a public board whose BoardId matches one of the user's boards
            // (ordinal compare) is dropped, so no board appears twice. For example, own boards A
            // and B plus public boards B and C give A, B, C.
            var mineIds = _boards.Select(b => b.BoardId).ToHashSet(StringComparer.Ordinal);
            var mine = _boards.Select(b => new StyleLibraryCard { Board = b }).ToList();
            var publicMine = _publicBoards.Select(b => new StyleLibraryCard { Board = b }).ToList();
            _allCards = _boardSourceFilter switch
            {
                "我的搭配板" => mine,
                "公共搭配板" => publicMine,
                _ => [.. mine, .. publicMine.Where(card => !mineIds.Contains(card.Board.BoardId))]
            };
        }
        else if (_tab == "trash")
            _allCards = _trash.Select(s => new StyleLibraryCard { Style = s }).ToList();
        else if (_tab == "styles")
        {
            var publicCards = _publicStyles.Select(p => new StyleLibraryCard { Public = p }).ToList();
            // Published is set when any public style names this style as its SourceStyleId.
            var privateCards = _styles.Select(s => new StyleLibraryCard { Style = s, Published = _publicStyles.Any(p => p.SourceStyleId == s.StyleId) }).ToList();
            // With neither the public nor the private filter chosen, a signed-in admin sees only
            // private styles, and everyone else sees private styles followed by public ones.
            _allCards = _visibilityFilter == "公共风格" ? publicCards
                : _visibilityFilter == "私有风格" ? privateCards
                : CloudAdmin.IsSignedInAsAdmin(Services.Settings) ? privateCards
                : [.. privateCards, .. publicCards];
        }
        else
            _allCards = [];
        // Only the button of the active tab is disabled.
        StylesTab.IsEnabled = _tab != "styles";
        AccessoriesTab.IsEnabled = _tab != "items";
        BoardsTab.IsEnabled = _tab != "boards";
        TrashTab.IsEnabled = _tab != "trash";
        Filter();
        RenderBatchProgress();
    }

    private void UpdateLibraryCounts()
    {
        // Each public style contributes the length of its Companions array, and a null array
        // counts as 0.
        var publicCompanions = _publicStyles.Sum(style => style.Companions?.Length ?? 0);
        // While _tilesOnly is set, only the style count is shown, with a loading note. The board
        // count appears once _boardsLoaded is set, and each public segment appears only when its
        // count is above zero.
        LibraryCounts.Text = _tilesOnly
            ? $"{_styles.Count} 个风格 · 正在加载搭配品…"
            : $"{_styles.Count} 个风格 · {_items.Count} 件搭配品" +
            (_boardsLoaded ? $" · {_boards.Count} 个搭配板" : "") +
            (_publicBoards.Count > 0 ? $" · 公共搭配板 {_publicBoards.Count} 个" : "") +
            (_publicStyles.Count > 0 ? $" · {_publicStyles.Count} 个公共风格" : "") +
            (publicCompanions > 0 ? $" · 公共搭配品 {publicCompanions} 件" : "");
    }

    private void Filter()
    {
        // Does nothing while Gallery is still null.
        if (Gallery == null) return;
        var query = Search.Text.Trim();
        var filter = FilterBox.SelectedItem as string ?? "";
        // Previews of the current page are released before Cards is cleared and refilled.
        ReleaseCardPreviews(true);
        Cards.Clear();
        // A card passes the query and the tab's status, category or board-source filter (CardFilter).
        var filtered = _allCards.Where(new CardFilter { query = query, filter = filter, owner = this }.Matches).ToList();
        // Ceiling division. With a PageSize of 12, 25 matches give (25 + 11) / 12 = 3 pages. Zero
        // matches still give one page, so _page clamps to 1.
        _pageCount = Math.Max(1, (filtered.Count + PageSize - 1) / PageSize);
        // Keeps _page in range after a narrower filter shrinks the page count.
        _page = Math.Clamp(_page, 1, _pageCount);
        foreach (var card in filtered.Skip((_page - 1) * PageSize).Take(PageSize)) Cards.Add(card);
        UpdatePager(filtered.Count);
        // The message separates a tab that has no data at all from one whose filters hide
        // everything. On the public accessories source with no public styles loaded, it asks for a
        // refresh instead.
        Empty.Text = _allCards.Count == 0
            ? _tab == "trash" ? "回收站是空的。删除的风格会保留在这里，可随时恢复。" : _tab == "styles" ? "还没有风格。新建一个名称并保存穿搭照片，再选择需要的照片提取。" : _tab == "boards" ? (_boardSourceFilter == "公共搭配板" ? "还没有公共搭配板。管理员把搭配板设为公共后会出现在这里。" : "还没有搭配板。点右上角「制作搭配板」，从我的搭配品选单品或上传整套搭配图生成白底板。") : (_itemSourceFilter == "公共搭配品" && _publicStyles.Count == 0
                ? "公共搭配品还没加载出来，请点右上角「刷新」重试。"
                : "还没有搭配品。点右上角「上传搭配品」，或到风格详情勾选已提取单品保存。")
            : "没有找到匹配内容，试试其他名称或筛选。";
        // The empty message shows only in list mode, when no style is selected.
        Empty.Visibility = _selected == null && filtered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        UpdateLegacyStyleNotice();
    }

    private void UpdatePager(int total)
    {
        if (Pager == null) return;
        // The pager is hidden while a style is selected.
        Pager.Visibility = _selected == null ? Visibility.Visible : Visibility.Collapsed;
        PageText.Text = $"第 {_page}/{_pageCount} 页 · 共 {total} 件";
        PrevPageButton.IsEnabled = _page > 1;
        NextPageButton.IsEnabled = _page < _pageCount;
    }

    private void UpdateLegacyStyleNotice()
    {
        if (LegacyStyleNotice == null) return;
        if (_tilesOnly)
        {
            LegacyStyleNotice.Visibility = Visibility.Collapsed;
            return;
        }
        // Styles failing NeedsV5 are counted only on the styles tab in list mode; any other state
        // gives 0, which hides the notice.
        var count = _tab == "styles" && _selected == null ? _styles.Count(NeedsV5) : 0;
        LegacyStyleNotice.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
        LegacyStyleNoticeText.Text = count > 0 ? $"发现 {count} 个风格尚未使用 V5 分析，请重新提取后再用于新版搭配。" : "";
    }

    private void ShowLegacyStylesClick(object sender, RoutedEventArgs e)
    {
        _tab = "styles"; _selected = null; SetFilters(); ShowList();
        // The re-extract filter is chosen only if SetFilters put that entry into FilterBox.
        var item = FilterBox.Items.IndexOf("需要重新提取");
        if (item >= 0) FilterBox.SelectedIndex = item;
    }

    private void OnSearch(object sender, TextChangedEventArgs e) { _page = 1; Filter(); }
    private void OnFilterChanged(object sender, SelectionChangedEventArgs e) { _page = 1; Filter(); }
    /// <summary>
    /// The same VisibilityBox serves three tabs, so the selection is stored as the item source, the
    /// board source or the style visibility, depending on _tab. The list is rebuilt only when no
    /// style is selected.
    /// </summary>
    private void OnVisibilityChanged(object sender, SelectionChangedEventArgs e)
    {
        var selected = VisibilityBox?.SelectedItem as string;
        if (selected == null) return;
        if (_tab == "items")
        {
            _itemSourceFilter = selected;
            _page = 1;
            if (_selected == null) ShowList();
            return;
        }
        if (_tab == "boards")
        {
            _boardSourceFilter = selected;
            _page = 1;
            // Any choice other than own boards needs the public boards, so they are requested. The
            // call is not awaited, so the ShowList below uses whatever public boards are already
            // loaded.
            if (selected != "我的搭配板") LoadPublicBoardsAsync();
            if (_selected == null) ShowList();
            return;
        }
        // On tabs other than items and boards the value is still saved, but only the styles tab
        // list is rebuilt.
        _visibilityFilter = selected;
        if (_tab != "styles" || _selected != null) return;
        _page = 1;
        ShowList();
    }
    private void OnPrevPage(object sender, RoutedEventArgs e)
    {
        if (_page <= 1) return;
        _page--;
        Filter();
        // After a page change the gallery scrolls back to the first card of the new page.
        if (Cards.Count > 0) Gallery.ScrollIntoView(Cards[0]);
    }
    private void OnNextPage(object sender, RoutedEventArgs e)
    {
        if (_page >= _pageCount) return;
        _page++;
        Filter();
        if (Cards.Count > 0) Gallery.ScrollIntoView(Cards[0]);
    }

    /// <summary>
    /// Takes an _images slot before any download. The entered flag makes sure the finally block
    /// releases only a slot that was actually taken, for example when cancellation hits during
    /// WaitAsync.
    /// </summary>
    private async Task LoadCard(StyleLibraryCard card, CloudStyleLibraryClient client, CancellationToken ct)
    {
        var entered = false;
        try
        {
            await _images.WaitAsync(ct); entered = true;
            if (card.Public is { } p)
            {
                // A card that already has its image is skipped, so repeated calls do not fetch it
                // again.
                if (card.FirstImage != null) return;
                string path;
                // If the public cover fails, the reference image is used instead. Cancellation is
                // rethrown so it is not treated as a failed cover.
                try { path = await client.PublicCoverAsync(p, true, ct); }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Services.Logger.Write("公共风格封面缩略图读取失败，回退隐藏参考图：" + ex.Message);
                    path = await client.PublicReferenceAsync(p, true, ct);
                }
                // CheckSession and the token are checked after each await, before the result is
                // stored on the card.
                CheckSession(); ct.ThrowIfCancellationRequested();
                card.FirstImage = await LocalBitmap.LoadAsync(path, 440, ct);
                CheckSession(); ct.ThrowIfCancellationRequested(); return;
            }
            if (card.Style is { } s)
            {
                // The cover fills the first slot. The loop then fills only the slots still empty,
                // so a style with a cover and three photos gets the cover plus photos[1], and
                // photos[0] is not used.
                if (s.Cover is { } c && card.FirstImage == null)
                {
                    var path = await client.CoverThumbnailAsync(s.StyleId, c, ct);
                    CheckSession(); ct.ThrowIfCancellationRequested();
                    card.FirstImage = await LocalBitmap.LoadAsync(path, 440, ct);
                    CheckSession(); ct.ThrowIfCancellationRequested();
                }
                var photos = StyleHeroPhoto.Ordered(s);
                for (var i = 0; i < Math.Min(2, photos.Count); i++)
                {
                    if ((i == 0 ? card.FirstImage : card.SecondImage) != null) continue;
                    var path = await client.PhotoAsync(s.StyleId, photos[i], true, ct);
                    CheckSession(); ct.ThrowIfCancellationRequested();
                    var img = await LocalBitmap.LoadAsync(path, 440, ct);
                    CheckSession(); ct.ThrowIfCancellationRequested();
                    if (i == 0) card.FirstImage = img; else card.SecondImage = img;
                }
                return;
            }
            if (card.Item is { } item)
            {
                if (card.FirstImage != null) return;
                string path;
                // The first attempt passes true. Any failure other than cancellation retries the
                // same call with false.
                try { path = card.PublicItemOwner is { } owner ? await client.PublicAccessoryPhotoAsync(owner.PublicId, item, true, ct) : await client.AccessoryPhotoAsync(item, true, ct); }
                catch (OperationCanceledException) { throw; }
                catch { path = card.PublicItemOwner is { } owner ? await client.PublicAccessoryPhotoAsync(owner.PublicId, item, false, ct) : await client.AccessoryPhotoAsync(item, false, ct); }
                CheckSession(); ct.ThrowIfCancellationRequested();
                var itemImage = await LocalBitmap.LoadAsync(path, 440, ct);
                CheckSession(); ct.ThrowIfCancellationRequested();
                card.FirstImage = itemImage;
                return;
            }
            if (card.Board is { } b)
            {
                if (card.FirstImage != null) return;
                var path = await client.BoardPhotoAsync(b, true, ct);
                CheckSession(); ct.ThrowIfCancellationRequested();
                var boardImage = await LocalBitmap.LoadAsync(path, 440, ct);
                CheckSession(); ct.ThrowIfCancellationRequested();
                card.FirstImage = boardImage;
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            // Cancellation ends silently. Other failures show a retry hint, but only if the load
            // was not cancelled.
            if (!ct.IsCancellationRequested) Status.Text = "部分预览未加载，可点刷新重试。";
        }
        finally { if (entered) _images.Release(); }
    }

    private async void OnCardClick(object sender, Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
    {
        if (e.ClickedItem is not StyleLibraryCard card) return;
        if (card.Public is { } p)
        {
            // A public style that came from one of the user's own styles opens that own style's
            // detail view.
            if (p.SourceStyleId is { } sourceId && _styles.FirstOrDefault(s => s.StyleId == sourceId) is { } own)
            {
                _selected = own; _photoId = null; await ShowDetailSafe();
            }
            else await ShowStyleDetailAsync(p);
        }
        else if (card.Board is { } b) await BoardDialogAsync(b);
        else if (card.Style is { } s)
        {
            // Trashed styles, those with DeletedAt above zero, do not open.
            if (s.DeletedAt > 0) return;
            _selected = s;
            _photoId = null;
            // In tiles-only mode the full style is fetched first. If that fails, the list entry is
            // shown. If it is cancelled, nothing opens.
            if (_tilesOnly && _client != null)
            {
                try { _selected = await _client.GetAsync(s.StyleId, _lifetime!.Token); }
                catch (OperationCanceledException) { return; }
                catch (Exception ex)
                {
                    Services.Logger.Write("风格详情读取失败，先显示列表摘要：" + ex.Message);
                }
            }
            await ShowDetailSafe();
        }
        else if (card.Item is { } item)
        {
            if (card.PublicItemOwner is { } owner) await PublicAccessoryDialog(owner, item);
            else await AddAccessoryAsync(item);
        }
    }

    /// <summary>
    /// Any change to the page size re-runs the detail layout.
    /// </summary>
    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e) => ArrangeDetail();
}
