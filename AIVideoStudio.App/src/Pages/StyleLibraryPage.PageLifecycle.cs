/*
 * Runs the style library page's lifecycle: setup, navigation, loading and unloading, account
 * switches, refreshing the library, and lazy loading of boards. Every cached list is tied to the
 * account in _session, and a session mismatch clears lists, cards and detail content. Work started
 * for the current view takes its token from _lifetime, which is cancelled on unload, on refresh
 * and on account switch. A Refresh called while another is running (_busy) returns at once, and
 * OnLoaded waits for a running one before choosing between reusing the data and reloading. Refresh
 * shows an early list, either the items tab or a lightweight tile list, and then swaps in the full
 * lists.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Text.Json;
using SkiaSharp;
using WindowsAppStyle = Windows.UI.Text.FontStyle;
using Windows.UI;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Shared;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Microsoft.UI.Xaml.Controls.Page
{
    public ObservableCollection<StyleLibraryCard> Cards { get; } = [];
    /// <summary>
    /// _styles and _trash never hold styles whose name starts with the extraction prefix, because
    /// Refresh filters them through IsExtractionStyle.
    /// </summary>
    private List<StyleLibraryStyle> _styles = [], _trash = [];
    private List<PublicStyle> _publicStyles = [];
    private List<StyleLibraryItem> _items = [];
    private List<StyleLibraryBoard> _boards = [], _publicBoards = [];
    private string _batchProgressSession = "";
    private JsonElement[] _batchProgressSnapshots = [];
    private readonly List<GeneratedOutfitCard> _generatedCards = [];
    private readonly SemaphoreSlim _generatedImages = new(2);
    /// <summary>
    /// Each realized grid container is mapped to the card it shows and a token source that can
    /// cancel that card's preview.
    /// </summary>
    private readonly Dictionary<GridViewItem, (StyleLibraryCard, CancellationTokenSource)> _cardPreviews = [];
    /// <summary>
    /// Keys use ordinal comparison, so they are matched exactly and case-sensitively.
    /// </summary>
    private readonly Dictionary<string, CoverJobState> _coverJobs = new(StringComparer.Ordinal);
    private List<StyleLibraryCard> _allCards = [];
    /// <summary>
    /// Cancelled by OnUnloaded, Refresh and OnSettingsChanged, and replaced by Refresh and by the
    /// reuse path in OnLoaded, so a token taken earlier belongs to a view that is gone.
    /// </summary>
    private CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Lets at most three holders in at a time, and unlike _lifetime it is never replaced.
    /// </summary>
    private readonly SemaphoreSlim _images = new(3);
    /// <summary>
    /// _tab takes the values "styles", "items", "boards" or "trash"; the tab handlers set them and
    /// SetFilters and ShowList branch on them.
    /// </summary>
    private string _session = "", _tab = "styles", _visibilityFilter = "全部风格", _itemSourceFilter = "我的搭配品", _boardSourceFilter = "全部搭配板";
    private int _page = 1, _pageCount = 1;
    public StyleLibraryPage()
    {
        // The page instance and its fields survive navigation, which is why OnLoaded compares
        // _session with Session before reusing anything.
        NavigationCacheMode = NavigationCacheMode.Required;
        InitializeComponent();
        SetFilters();
        // The toolbar is re-evaluated whenever the status text, the loading ring state or the
        // filter bar visibility changes, wherever that change comes from.
        Status.RegisterPropertyChangedCallback(TextBlock.TextProperty,
            (_, _) => UpdateToolbar());
        LibraryLoading.RegisterPropertyChangedCallback(ProgressRing.IsActiveProperty,
            (_, _) => UpdateToolbar());
        Filters.RegisterPropertyChangedCallback(VisibilityProperty, (_, _) => UpdateToolbar());
        // Initial sync, because the callbacks only fire on later changes.
        UpdateToolbar();
    }
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Only the exact string parameter "styling-center" picks the styling center; null or any
        // other value opens the style library.
        _stylingCenter = e.Parameter is string mode && mode == "styling-center";
        _tab = _stylingCenter ? "items" : "styles";
        _selected = null;
        LibraryTitle.Text = _stylingCenter ? "搭配中心" : "风格库";
        LibrarySubtitle.Text = _stylingCenter ? "上传、整理自己的搭配品；后续可制作白底搭配板。" : "保存喜欢的穿搭照片，整理风格与搭配品。";
        // Must run after _tab is set, because the filter options and the disabled tab button
        // depend on the tab.
        SetFilters();
        ShowList();
    }
    private void UpdateToolbar()
    {
        // The status line shows while loading or while the status text is not blank, and the whole
        // toolbar also stays visible whenever the filters are visible.
        bool active = LibraryLoading.IsActive || !string.IsNullOrWhiteSpace(Status.Text);
        LibraryLoading.Visibility = LibraryLoading.IsActive
            ? Visibility.Visible
            : Visibility.Collapsed;
        StatusLine.Visibility = active
            ? Visibility.Visible
            : Visibility.Collapsed;
        LibraryToolbar.Visibility = active || Filters.Visibility == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;
    }
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        _loaded = true;
        // Unsubscribing first keeps the handler from being attached twice if Loaded fires again
        // without Unloaded in between.
        Services.SettingsChanged -= OnSettingsChanged;
        Services.SettingsChanged += OnSettingsChanged;
        // The account changed while the page was cached, so old cards and lists are dropped before
        // anything else is drawn.
        if (_session != Session)
        {
            ReleaseCardPreviews(clearImages: true);
            _styles.Clear(); _trash.Clear(); _items.Clear(); _allCards.Clear();
            Cards.Clear(); _selected = null; DetailContent.Children.Clear(); ShowList();
        }
        while (_busy && _loaded) await Task.Delay(25);
        if (!_loaded) return;
        // Navigation caching can rebuild a page after its view was released.
        // Keep an unchanged loaded account usable instead of reloading it.
        if (_client is not null && _session == Session && !_busy &&
            DateTimeOffset.UtcNow - _lastRefresh < TimeSpan.FromSeconds(30))
        {
            // OnUnloaded cancelled the old source, so reused data needs a fresh one. For example,
            // returning after 20 seconds on the same account with no refresh running takes this
            // path, while returning after 40 seconds calls Refresh.
            _lifetime.Dispose();
            _lifetime = new CancellationTokenSource(); _tracking = null;
            if (_selected is not null) await ShowDetailSafe();
            else ResumeCardPreviews();
            StartTracking();
        }
        else await Refresh();
        // Batch progress tracking starts on both the reuse path and the refresh path.
        StartBatchProgressTracking();
        await RunNativeProbeAsync();
    }
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Clearing _loaded also ends the wait loop of an OnLoaded that is still pending.
        _loaded = false;
        _batchProgressTimer?.Stop();
        // Keep _images so an in-flight shared cache download can finish.
        Services.SettingsChanged -= OnSettingsChanged;
        // The source is cancelled but not disposed here; Refresh or the next OnLoaded disposes it
        // and replaces it.
        _lifetime.Cancel();
        ReleaseCardPreviews(clearImages: false);
        ReleaseGeneratedOutfits();
        _activeDialog?.Hide();
        _detailVersion++;
    }
    /// <summary>
    /// The work is queued on the page's dispatcher because it changes UI elements and the list of
    /// cards.
    /// </summary>
    private void OnSettingsChanged() => DispatcherQueue.TryEnqueue(() =>
    {
        // A settings change for the same account does nothing here.
        if (_session == Session) return;
        // Cached pages can survive account switches. Drop every client/footage
        // closure immediately instead of waiting for the next page navigation.
        _lifetime.Cancel();
        ReleaseCardPreviews(clearImages: true);
        ReleaseGeneratedOutfits();
        _activeDialog?.Hide();
        _detailVersion++;
        _styles.Clear(); _trash.Clear(); _items.Clear(); _allCards.Clear();
        Cards.Clear(); _selected = null; DetailContent.Children.Clear();
        // Clearing the loaded flags makes LoadBoardsAsync and LoadPublicBoardsAsync fetch again
        // next time.
        _boards = []; _publicBoards = []; _boardsLoaded = _publicBoardsLoaded = false;
        LibraryCounts.Text = "";
        Status.Text = "账号已切换，请刷新风格库。";
    });
    private async void OnRefresh(object sender, RoutedEventArgs e) => await Refresh();
    private async Task Refresh()
    {
        if (_busy) return;
        _busy = true;
        LibraryLoading.IsActive = true;
        CreateButton.IsEnabled = false;
        // The old source is cancelled before the previews are released and before it is disposed,
        // so work that still holds the old token sees the cancellation first.
        _lifetime.Cancel();
        ReleaseCardPreviews(clearImages: true);
        _lifetime.Dispose();
        _lifetime = new CancellationTokenSource();
        _tracking = null;
        _boards = []; _publicBoards = []; _boardsLoaded = _publicBoardsLoaded = false;
        // _session is set before any await, so CheckSession after each load compares against this
        // account.
        _session = Session;
        var token = _lifetime.Token;
        // A new client is built on each refresh with the current account token, and a null token
        // becomes an empty string.
        _client = new CloudStyleLibraryClient(Services.HttpClient, BaseUrl,
            Services.Settings.CloudAccountToken ?? "",
            Path.Combine(AppPaths.RootDirectory, "style-library-cache"));
        try
        {
            Status.Text = "正在加载风格与搭配品…";
            // All four requests start at once and none is awaited yet.
            var styles = _client.ListAsync(token);
            var items = _client.AccessoriesAsync(token);
            var trash = _client.TrashAsync(token);
            var publicStyles = PublicNamesAsync(token);
            // Item loading must not block on the large remote styles
            // payload. Switching the Items tab awaits the collection directly;
            // joining style detail companions can finish afterwards.
            if (_tab == "items" && _selected is null)
            {
                // Items-tab shortcut: only the items request is awaited, and the list is shown
                // from it alone.
                var itemsWatch = Stopwatch.StartNew();
                var loadedItems = await items;
                _items = loadedItems;
                CheckSession();
                Services.Logger.Write($"风格库搭配品列表：{itemsWatch.ElapsedMilliseconds}ms，{_items.Count} 件");
                _tilesOnly = false;
                ShowList();
                UpdateLibraryCounts();
                Status.Text = "";
                _lastRefresh = DateTimeOffset.UtcNow;
                StartTracking();
                // LoadAsync finishes the other three requests without being awaited, so the
                // finally block clears _busy while it is still running.
                _ = LoadAsync(
                    styles, trash, publicStyles, token);
                return;
            }
            // New servers return a lightweight tile list immediately while the
            // full accounting/companion projection continues behind it.
            try
            {
                // A failed tile preload is only logged, and the full list below still loads;
                // cancellation is rethrown.
                var tiles = await _client.ListTilesAsync(token);
                CheckSession();
                // An empty tile list leaves the earlier _styles in place until the full list
                // arrives.
                if (tiles.Count > 0)
                {
                    _tilesOnly = true;
                    _styles = [.. tiles.Where(style => !IsExtractionStyle(style))];
                    // The tile list is drawn only when the styles list is on screen, not a detail
                    // view or another tab.
                    if (_selected is null && _tab == "styles")
                    {
                        ShowList(); Status.Text = ""; LibraryLoading.IsActive = false;
                    }
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex) { Services.Logger.Write("风格库 tile 预加载失败，等待全量列表：" + ex); }
            var fullWatch = Stopwatch.StartNew();
            // Waits for styles, items and trash together; the public styles request is awaited on
            // its own just below.
            await Task.WhenAll(styles, items, trash);
            CheckSession(); _tilesOnly = false;
            var loaded = await styles;
            _styles = [.. loaded.Where(style => !IsExtractionStyle(style))];
            _items = [.. await items];
            _trash = (await trash).Where(style => !IsExtractionStyle(style)).ToList();
            _publicStyles = await publicStyles;
            Services.Logger.Write($"风格库全量列表：{fullWatch.ElapsedMilliseconds}ms，风格 {_styles.Count} / 搭配品 {_items.Count} / 回收站 {_trash.Count} / 公共 {_publicStyles.Count}");
            // The selection is looked up again by Id in the new list; if that style is gone it
            // becomes null and the list is shown instead.
            if (_selected is not null)
                _selected = _styles.FirstOrDefault(style => style.Id == _selected.Id);
            if (_selected is null) ShowList();
            else await ShowDetail();
            UpdateLibraryCounts();
            Status.Text = "";
            _lastRefresh = DateTimeOffset.UtcNow;
            StartTracking();
            // Boards are fetched again here because their loaded flags were reset at the start of
            // Refresh.
            if (_tab == "boards") { _ = LoadBoardsAsync(); _ = LoadPublicBoardsAsync(); }
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            // The page token was not cancelled, so this cancellation came from the request itself
            // and is reported as a timeout.
            Status.Text = "读取超时：网络或云端 90 秒内没有响应，请点右上角「刷新」重试。";
            Services.Logger.Write("风格库读取超时：网络或云端 90 秒内没有响应。");
        }
        // A superseded Refresh can be cancelled while checking its session, even
        // though another Refresh owns _lifetime. Never publish that stale account's
        // 401 as the current screen's failure.
        catch (OperationCanceledException) { return; }
        catch (Exception ex) { Status.Text = ex.Message; Services.Logger.Write("风格库读取失败：" + ex); }
        finally
        {
            _busy = false;
            LibraryLoading.IsActive = false;
            CreateButton.IsEnabled = true;
            // Called without waiting for it, so the batch progress refresh runs after _busy is
            // cleared.
            RefreshBatchProgressAsync();
        }
    }
    private void SetFilters()
    {
        // Returns early if the filter box has not been created yet.
        if (FilterBox is null) return;
        FilterBox.Items.Clear();
        // The trash tab has no branch of its own and gets the same status options as the styles
        // tab.
        foreach (var item in _tab == "items"
            ? new[] { "全部分类", "上装", "下装", "外套", "连衣裙", "鞋履", "包袋", "配饰" }
            : _tab == "boards"
            ? new[] { "全部搭配板" }
            : new[] { "全部状态", "已分析", "分析未完成", "已提取", "提取未完成", "需要重新提取" })
            FilterBox.Items.Add(item);
        FilterBox.SelectedIndex = 0;
        Search.PlaceholderText = _tab switch
        {
            "items" => "搜索搭配品",
            "boards" => "搜索搭配板",
            _ => "搜索风格名称"
        };
        if (VisibilityBox is not null)
        {
            VisibilityBox.Items.Clear();
            if (_tab == "items")
            {
                foreach (var item in new[] { "全部搭配品", "我的搭配品", "公共搭配品" })
                    VisibilityBox.Items.Add(item);
                // The saved source filter is kept if it is still one of the options; otherwise it
                // falls back to the user's own items.
                if (!VisibilityBox.Items.Contains(_itemSourceFilter)) _itemSourceFilter = "我的搭配品";
                VisibilityBox.SelectedItem = _itemSourceFilter;
                VisibilityBox.Visibility = Visibility.Visible;
            }
            else if (_tab == "boards")
            {
                foreach (var item in new[] { "全部搭配板", "我的搭配板", "公共搭配板" })
                    VisibilityBox.Items.Add(item);
                if (!VisibilityBox.Items.Contains(_boardSourceFilter)) _boardSourceFilter = "全部搭配板";
                VisibilityBox.SelectedItem = _boardSourceFilter;
                VisibilityBox.Visibility = Visibility.Visible;
            }
            else
            {
                foreach (var item in new[] { "全部风格", "公共风格", "私有风格" })
                    VisibilityBox.Items.Add(item);
                _visibilityFilter = VisibilityBox.Items.Contains(_visibilityFilter)
                    ? _visibilityFilter : "全部风格";
                VisibilityBox.SelectedItem = _visibilityFilter;
                // The trash tab hides the visibility box.
                VisibilityBox.Visibility = _tab == "styles" ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        // The button for the current tab is disabled unless a detail view is open, in which case
        // clicking it returns to the list.
        StylesTab.IsEnabled = _tab != "styles" || _selected is not null;
        AccessoriesTab.IsEnabled = _tab != "items" || _selected is not null;
        BoardsTab.IsEnabled = _tab != "boards" || _selected is not null;
    }
    private void OnStylesTab(object sender, RoutedEventArgs e)
        { _tab = "styles"; _page = 1; _selected = null; SetFilters(); ShowList(); }
    private void OnAccessoriesTab(object sender, RoutedEventArgs e)
        { _tab = "items"; _page = 1; _selected = null; SetFilters(); ShowList(); }
    private async Task LoadBoardsAsync()
    {
        // The two flags keep a second concurrent load from starting and stop reloads until Refresh
        // or an account switch clears _boardsLoaded.
        if (_boardsLoading || _boardsLoaded) return;
        if (_client is not { } client)
        {
            Status.Text = "风格库还在加载，请稍后重试。";
            return;
        }
        _boardsLoading = true;
        Status.Text = "正在加载搭配板…";
        try
        {
            // The token is read at the start, so a later Refresh cancels this load and it ends
            // quietly in the cancellation catch.
            var token = _lifetime.Token;
            _boards = await client.BoardsAsync(token);
            CheckSession();
            _boardsLoaded = true;
            if (_tab == "boards") { ShowList(); Status.Text = ""; }
        }
        catch (StyleLibraryRequestException ex) when ((int)ex.StatusCode is 404 or 405)
        {
            // A 404 or 405 status is read as a server that does not support boards yet.
            Status.Text = "服务器还没有搭配板库，请更新云端服务后再试。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status.Text = "搭配板加载失败：" + ex.Message; }
        finally { _boardsLoading = false; }
    }
    private async Task LoadPublicBoardsAsync()
    {
        if (_publicBoardsLoading || _publicBoardsLoaded) return;
        // Unlike LoadBoardsAsync, it returns silently when there is no client yet.
        if (_client is not { } client) return;
        _publicBoardsLoading = true;
        try
        {
            var token = _lifetime.Token;
            _publicBoards = await client.PublicBoardsAsync(token);
            CheckSession();
            _publicBoardsLoaded = true;
            if (_tab == "boards") ShowList();
        }
        catch (StyleLibraryRequestException ex) when ((int)ex.StatusCode is 404 or 405)
        {
            // The message is shown only while the boards tab is open; other failures are only
            // logged.
            if (_tab == "boards") Status.Text = "服务器还没有公共搭配板，请更新云端服务后再试。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("公共搭配板加载失败：" + ex); }
        finally { _publicBoardsLoading = false; }
    }
    private void OnBoardsTab(object sender, RoutedEventArgs e)
    {
        _tab = "boards"; _page = 1; _selected = null; SetFilters(); ShowList();
        _ = LoadBoardsAsync();
        _ = LoadPublicBoardsAsync();
    }
    private void OnTrashTab(object sender, RoutedEventArgs e)
        { _tab = "trash"; _page = 1; _selected = null; SetFilters(); ShowList(); }
    /// <summary>
    /// Unknown codes are returned unchanged; for example "COAT" and "OUTER" both map to the
    /// outerwear label, and "XYZ" stays "XYZ".
    /// </summary>
    internal static string CategoryLabel(string value) => value switch
    {
        "TOP" => "上装", "BOTTOM" or "LOWER" => "下装", "DRESS" => "连衣裙",
        "JACKET" or "OUTER" or "COAT" => "外套", "SHOES" => "鞋履",
        "BAG" => "包袋", "ACCESSORY" => "配饰", _ => value
    };
    /// <summary>
    /// Builds an item from a public style's companion, using an empty string when the source style
    /// id is null.
    /// </summary>
    private static StyleLibraryItem PublicItem(
        PublicStyle style, PublicStyleCompanion companion) => new(
        companion.ItemId, companion.Name, companion.Category, style.SourceStyleId ?? "",
        style.DisplayTitle, "", companion.Sha256, companion.Mime, true, companion.NameEnglish);
    /// <summary>
    /// Ordinal prefix match, so only names that begin with these exact characters count.
    /// </summary>
    private static bool IsExtractionStyle(StyleLibraryStyle style)
        => style.Name.StartsWith("搭配板提取", StringComparison.Ordinal);
    private static TextBlock Text(string value, double size = 14) => new()
        { Text = value, FontSize = size, TextWrapping = TextWrapping.Wrap };
    /// <summary>
    /// The primary style is looked up in the application resources, and the click handler runs the
    /// given action with no arguments.
    /// </summary>
    private static Button Button(string title, Action action, bool primary = false)
    {
        var button = new Button { Content = title };
        if (primary) button.Style = (Style)Application.Current.Resources["PrimaryActionButtonStyle"];
        button.Click += (_, _) => action();
        return button;
    }
}
