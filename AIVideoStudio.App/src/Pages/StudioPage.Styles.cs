/*
 * Reads the user's own styles and the public styles at the same time, merges them newest first
 * into `_styleSource`, and moves them into the bound `Styles` list one page at a time.
 * `_styleOffset` and `_styleHasMore` record how far that list has got, and scrolling near its end
 * adds the next page. Thumbnails load lazily as tile containers are filled, one gate limits how
 * many run at once, and they share the current load's cancellation token. Clicking a tile ticks or
 * unticks it, hands a newly ticked one to `ApplyStyleTileAsync`, and may show a one-time
 * background prompt.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using static AIVideoStudio.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

/// <summary>The style list: personal and public styles, newest first, shown a page at a time.</summary>
public sealed partial class StudioPage
{
    /// <summary>Every tile of the last load; <see cref="Styles"/> shows the first <see cref="_styleOffset"/>.</summary>
    private List<StudioStyleTile> _styleSource = new();

    private async Task LoadStylesAsync(bool forceRefresh)
    {
        // Once styles are loaded, only a forced refresh reloads them.
        if (_stylesLoaded && !forceRefresh) return;
        var client = CreateStyleClient();
        if (client is null)
        {
            SetStyleStatus("登录后显示风格。");
            return;
        }
        // Starting a new load cancels the previous one, so an older load that finishes late stops
        // at the cancellation check after its awaits and never overwrites the list.
        _styleLoad?.Cancel();
        _styleLoad?.Dispose();
        var cts = new CancellationTokenSource();
        _styleLoad = cts;
        _styleMoreCts?.Cancel();
        SetStyleStatus("正在读取风格…");
        try
        {
            // Both requests start before either is awaited, so they run at the same time.
            var privateTask = client.ListTilesAsync(cts.Token);
            var publicTask = client.PublicListAsync(cts.Token);
            var personal = await privateTask;
            var published = await publicTask;
            if (cts.IsCancellationRequested) return;
            // A published personal style shows once, as its public tile.
            _publishedSourceStyleIds = published.Where(style => style.WithdrawnAt == 0 && style.SourceStyleId is not null)
                .Select(style => style.SourceStyleId!).ToHashSet(StringComparer.Ordinal);
            // A personal style is dropped when a public style that is not withdrawn (`WithdrawnAt`
            // 0) names it as its source. For example, personal A published as public P with
            // `SourceStyleId` A shows only P.
            _styleSource = personal.Where(style => !_publishedSourceStyleIds.Contains(style.Id)).Select(style => new StudioStyleTile(style))
                .Concat(published.Where(style => style.WithdrawnAt == 0).Select(style => new StudioStyleTile(style)))
                .OrderByDescending(tile => tile.SortTimestamp)
                .ToList();
            Styles.Clear();
            // The offset goes back to 0 before the first page is added, so paging restarts from
            // the top of the new source list.
            _styleOffset = 0;
            AppendStylePage();
            _stylesLoaded = true;
            SetStyleStatus(Styles.Count == 0 ? "风格库还是空的，先去风格库添加风格。" : string.Empty);
            RefreshAll();
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            Logger.Write("风格拍摄场：读取风格失败：" + ex.Message);
            SetStyleStatus("读取风格失败：" + ex.Message);
        }
    }

    private void AppendStylePage()
    {
        foreach (var tile in _styleSource.Skip(_styleOffset).Take(StylePageSize)) Styles.Add(tile);
        // The offset is taken from the shown count rather than added to. For example, with a page
        // size of 30 and 70 tiles, successive calls give 30, 60 and 70, and then `_styleHasMore`
        // turns false.
        _styleOffset = Styles.Count;
        _styleHasMore = _styleOffset < _styleSource.Count;
    }

    private void OnStyleContainerChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // The list's scroller is found and subscribed only on the first container, so the scroll
        // handler is attached once.
        if (_styleScroller is null && FindScrollViewer(sender) is { } scroller)
        {
            _styleScroller = scroller;
            scroller.ViewChanged += OnStyleListScrolled;
        }
        if (args.InRecycleQueue || args.Item is not StudioStyleTile tile) return;
        HookClick(args.ItemContainer.ContentTemplateRoot, OnStyleTileClick);
        // A tile already loading, or one with a path, is skipped. A tile whose lookup gave an
        // empty path is tried again each time its container is filled.
        if (tile.ThumbnailLoading || !string.IsNullOrEmpty(tile.ThumbnailPath)) return;
        tile.ThumbnailLoading = true;
        _ = LoadStyleThumbnailAsync(tile, _styleLoad?.Token ?? CancellationToken.None);
    }

    private async Task LoadStyleThumbnailAsync(StudioStyleTile tile, CancellationToken ct)
    {
        var client = CreateStyleClient();
        if (client is null) return;
        // A cancelled wait throws before the `try`, so `Release` runs only for a slot that was
        // actually taken.
        await _styleThumbnailGate.WaitAsync(ct);
        try
        {
            // Without a cover or a background the card shows a reference photo, and choosing it asks once for a background.
            tile.NeedsBackgroundPrompt = (tile.Public?.Cover ?? tile.Style?.Cover) is null
                && (tile.Public?.Background ?? tile.Style?.Background) is null && tile.Style?.Backgrounds is not { Count: > 0 };
            // Sources are tried in this order: public cover (background only), public reference,
            // personal cover, then the first personal photo. Without any of these the path is
            // empty.
            tile.ThumbnailPath = tile.Public is { } publicStyle
                ? publicStyle.Cover is not null
                    ? await client.PublicCoverAsync(publicStyle, backgroundOnly: true, ct)
                    : await client.PublicReferenceAsync(publicStyle, true, ct)
                : tile.Style!.Cover is { } cover
                    ? await client.CoverThumbnailAsync(tile.Style.Id, cover, ct)
                    : tile.Style.Photos.Count > 0 ? await client.ThumbnailAsync(tile.Style.Id, tile.Style.Photos[0], ct) : "";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Failures are only logged; cancellation is not caught and leaves the method.
            Logger.Write($"风格拍摄场：「{tile.Name}」缩略图读取失败：{ex.Message}");
        }
        finally
        {
            _styleThumbnailGate.Release();
            // The flag is cleared in `finally`, so a failed tile can be loaded again later.
            tile.ThumbnailLoading = false;
        }
    }

    /// <summary>Near the end of the list (within one screen), the next page is shown.</summary>
    private void OnStyleListScrolled(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        if (sender is not ScrollViewer scroller || !_styleHasMore || _styleLoadingMore) return;
        // Pages are added once the viewport's top is within two viewport heights of the end. For
        // example, an extent of 3000, a viewport of 800 and an offset of 1400 give 1400 + 1600 =
        // 3000, which is not below the extent, so a page is added.
        if (scroller.VerticalOffset + scroller.ViewportHeight * 2 < scroller.ExtentHeight) return;
        _styleLoadingMore = true;
        AppendStylePage();
        _styleLoadingMore = false;
        // The count shows the tiles displayed so far, not the total.
        StyleCountText.Text = Styles.Count.ToString();
    }

    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);
            // Children are searched depth first, and the first `ScrollViewer` found at any depth
            // is returned.
            if ((child as ScrollViewer ?? FindScrollViewer(child)) is { } found) return found;
        }
        return null;
    }

    /// <summary>A click ticks or unticks a style; a newly ticked one is prepared and previewed.</summary>
    private async void OnStyleTileClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: StudioStyleTile tile }) return;
        if (_vm.IsSubmitting) return;
        // The tick changes even without a client; only preparing the tile needs one.
        tile.IsSelected = !tile.IsSelected;
        var client = CreateStyleClient();
        if (tile.IsSelected && client is not null) await ApplyStyleTileAsync(tile, client);
        // `BackgroundPromptShown` limits the prompt to once per tile.
        if (tile.IsSelected && tile.NeedsBackgroundPrompt && !tile.BackgroundPromptShown)
        {
            tile.BackgroundPromptShown = true;
            await ShowMissingBackgroundPromptAsync(tile);
        }
        RefreshStudioStyleMakeupChoice();
        UpdateStyleSelectionStatus();
        RefreshAll();
    }

    private async Task ShowPublicStyleAsync(CloudStyleLibraryClient client, PublicStyle style)
    {
        try
        {
            var path = await client.PublicCoverAsync(style);
            await ImageViewer.ShowAsync(XamlRoot, path, style.DisplayTitle);
        }
        catch (Exception ex)
        {
            // Failures are reported in the style status instead of being thrown.
            SetStyleStatus($"打开「{style.DisplayTitle}」失败：{ex.Message}");
        }
    }

    /// <summary>A tile without a background plate still shoots when it carries a direction: a library style or a reference brief.</summary>
    private static bool IsFactLineTile(StudioStyleTile tile) =>
        tile.Style is not null || tile.Reference?.StyleBrief is not null;
}
