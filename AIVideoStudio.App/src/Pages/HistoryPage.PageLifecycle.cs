/*
 * Runs the history page's lifetime and its cloud sync. The constructor restores the saved-file map
 * and, when cloud history is enabled, the per-owner cloud cache from JSON files, then wires three
 * dispatcher timers. Loading creates the `_life` token source, subscribes to the job collection
 * and each job's property changes, and starts a cloud refresh; unloading stops the timers, cancels
 * `_life` and removes those subscriptions. RefreshCloudAsync resets state when the signed-in owner
 * or filter query changes, fetches a page of jobs, merges them into `_remote` by job id and writes
 * the cache. Repaints are batched through a 150 ms timer and filter edits through a 400 ms one.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    private readonly CloudManagementClient _cloud = new(Services.HttpClient);
    /// <summary>
    /// Cloud jobs for the current owner and query, keyed by JobId, so a refetched job replaces its
    /// older copy instead of duplicating it.
    /// </summary>
    private readonly Dictionary<string, CloudManagedJob> _remote = [];
    private readonly ObservableCollection<HistoryEntry> _visibleEntries = [];
    /// <summary>
    /// Maps a FileKey (owner|job|asset) to a saved path; a missing or malformed file leaves it
    /// empty because the constructor swallows the read error.
    /// </summary>
    private Dictionary<string, string> _saved = [];
    /// <summary>
    /// Per-owner job lists written by SaveCloudCache and used to seed `_remote` when an owner
    /// becomes current, so a signed-in owner sees cached jobs before the first fetch returns.
    /// </summary>
    private Dictionary<string, List<CloudManagedJob>> _cachedCloud = [];
    private readonly string _cloudFile = Path.Combine(AppPaths.RootDirectory, "history-cloud-cache.json");
    private readonly string _savedFile = Path.Combine(AppPaths.RootDirectory, "history-saved-files.json");
    private readonly string _outputDirectoriesFile = Path.Combine(AppPaths.RootDirectory, "history-output-directories.json");
    /// <summary>
    /// Main poll: every tick checks the owner and selected detail, and every sixth tick (about 30
    /// s) also re-renders and refetches.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(5) };
    private string _owner = "", _root = "", _token = "";
    private int _page = 1;
    /// <summary>
    /// Serialized filter set from the last refresh; empty means no query has been taken yet.
    /// </summary>
    private string _query = "";
    /// <summary>
    /// Debounce for search and filter edits; each edit restarts the 400 ms countdown.
    /// </summary>
    private readonly DispatcherTimer _filterTimer = new() { Interval = TimeSpan.FromMilliseconds(400) };
    /// <summary>
    /// Coalesces job changes into one RenderList call.
    /// </summary>
    private readonly DispatcherTimer _renderTimer = new() { Interval = TimeSpan.FromMilliseconds(150) };
    /// <summary>
    /// Jobs whose PropertyChanged is subscribed, kept so the handlers can be detached later.
    /// </summary>
    private readonly HashSet<JobItemViewModel> _observedJobs = [];
    private string _localFilter = "";
    private List<HistoryEntry> _filteredEntries = [];
    private readonly HistoryDetailRefresh _detailRefresh = new();
    private string _fingerprint = "";
    private readonly Dictionary<string, DateTimeOffset> _detailRead = new();
    private readonly Dictionary<string, Task<string>> _previews = new();
    private readonly Dictionary<string, string> _saveErrors = new();
    private readonly Dictionary<string, string> _covers = new();
    private readonly SemaphoreSlim _coverGate = new(4);
    private readonly SemaphoreSlim _detailPreviewGate = new(2);
    private readonly List<JobItemViewModel> _external = [];
    private readonly Dictionary<string, IReadOnlyList<WorkflowHistoryMaterial>> _workflowInputs = new();
    private readonly Dictionary<string, string> _workflowInputErrors = new();
    private readonly Dictionary<string, DateTimeOffset> _workflowInputReads = new();
    private readonly Dictionary<string, CancellationTokenSource> _workflowInputLoading = new();
    private readonly SemaphoreSlim _workflowPreviewGate = new(3);
    /// <summary>
    /// Read once from the environment; null or blank makes LoadExternalHistory do nothing.
    /// </summary>
    private string? _sourceRoot = Environment.GetEnvironmentVariable("AIVIDEO_HISTORY_SOURCE_ROOT");
    private readonly Dictionary<StackPanel, (HistoryEntry Entry, PropertyChangedEventHandler Handler)> _inlinePanels = new();
    private readonly Dictionary<StackPanel, string> _inlineResultKeys = new();
    private readonly HashSet<StackPanel> _inlineRenderPending = [];

    public HistoryPage()
    {
        // Fails fast if the page is built before the app's view model exists.
        ViewModel = App.ViewModel ?? throw new InvalidOperationException("MainViewModel 尚未初始化。");
        NavigationCacheMode = NavigationCacheMode.Enabled; // 切页保留筛选、详情和节点状态
        InitializeComponent();
        HistoryList.ItemsSource = _visibleEntries;
        try { _saved = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_savedFile)) ?? []; } catch { }
        if (CloudHistoryEnabled)
        {
            try { _cachedCloud = JsonSerializer.Deserialize<Dictionary<string,List<CloudManagedJob>>>(File.ReadAllText(_cloudFile)) ?? new(); }
            catch { }
        }
        // The tick stops itself so it fires once per burst of edits; if a sync is running the
        // request is parked in `_filterPending`, which RefreshCloudAsync's finally block turns
        // back into a timer start.
        _filterTimer.Tick += async (_, _) =>
        {
            _filterTimer.Stop();
            if (_syncing) _filterPending = true; else await RefreshCloudAsync(reset: true);
        };
        _renderTimer.Tick += (_, _) =>
        {
            _renderTimer.Stop();
            RenderList();
        };
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        _timer.Tick += async (_, _) =>
        {
            // An owner switch triggers a full reset refresh and skips the rest of this tick.
            if (OwnerNow() != _owner)
            {
                await RefreshCloudAsync(reset: true);
                return;
            }
            // With a 5 s interval, ticks 6, 12, 18 land at 30, 60 and 90 seconds; the refresh
            // there uses reset false, so it rereads page 1 and merges it without clearing.
            if (++_ticks % 6 == 0)
            {
                RenderList();
                if (CloudHistoryEnabled) await RefreshCloudAsync(reset: false);
            }
            // The selected job's detail is checked on every tick, not just every sixth.
            if (CloudHistoryEnabled && _selected is not null) await EnsureDetailAsync(_selected);
        };
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Entering the page always shows the first page of the list.
        _historyPage = 0;
        if (HistoryList is not null) RenderList();
        Services.Logger.Write($"任务历史：进入页面，渲染 {ViewModel.Jobs.Count} 条本机任务（第 {_historyPage + 1} 页）。");
    }

    // 每次页面可见时刷新一次云端历史，不等 5 秒定时器；切账号后旧请求会被 OwnerNow 丢弃。
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // A fresh token source per load, since unloading cancels the previous one and
        // RefreshCloudAsync returns at once on a cancelled token.
        _life = new CancellationTokenSource();
        _fingerprint = "";
        ViewModel.Jobs.CollectionChanged += OnJobsChanged;
        ObserveJobs();
        _timer.Start();
        await RefreshCloudAsync(reset: true);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _timer.Stop(); _filterTimer.Stop(); _renderTimer.Stop();
        _life?.Cancel(); ViewModel.Jobs.CollectionChanged -= OnJobsChanged;
        // Detaching each handler stops the job view models from keeping references to this page
        // after it is unloaded.
        foreach (var job in _observedJobs) ((ObservableObject)job).PropertyChanged -= OnHistoryJobChanged;
        _observedJobs.Clear();
        _detailRefresh.Reset();
    }

    private void OnJobsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // An added job sends the list back to its first page; removals and resets keep the current
        // page.
        if (e.Action == NotifyCollectionChangedAction.Add) _historyPage = 0;
        ObserveJobs();
        _renderTimer.Start();
    }

    private void ObserveJobs()
    {
        // Diffs the live collection against the subscribed set: removed jobs are detached, new
        // ones attached, and HashSet.Add returning false prevents a second subscription to the
        // same job.
        var current = ViewModel.Jobs.ToHashSet();
        // ToArray snapshots the jobs to drop, because `_observedJobs` is modified inside the loop.
        foreach (var gone in _observedJobs.Where(job => !current.Contains(job)).ToArray())
        {
            ((ObservableObject)gone).PropertyChanged -= OnHistoryJobChanged;
            _observedJobs.Remove(gone);
        }
        foreach (var job in current)
        {
            if (_observedJobs.Add(job)) ((ObservableObject)job).PropertyChanged += OnHistoryJobChanged;
        }
    }

    private void OnHistoryJobChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only status changes repaint; other property changes are ignored here.
        if (e.PropertyName == "Status") _renderTimer.Start();
    }

    private async void OnRefresh(object sender, RoutedEventArgs e) => await RefreshCloudAsync(reset: true);

    private async void OnLoadMore(object sender, RoutedEventArgs e)
    {
        // A load-more click during a running sync is dropped rather than queued.
        if (!_syncing) await RefreshCloudAsync(reset: false, more: true);
    }

    private void ScheduleFilter()
    {
        // Edits before the first load are ignored, as no token source exists yet.
        if (_life is null) return;
        _filterTimer.Stop();
        _filterTimer.Start();
    }

    private void OnFilterChanged(object sender, TextChangedEventArgs e) => ScheduleFilter();

    private void OnFilterSelection(object sender, SelectionChangedEventArgs e) => ScheduleFilter();

    private async Task RefreshCloudAsync(bool reset, bool more = false)
    {
        if (_syncing || _life is null || _life.IsCancellationRequested) return;
        // With cloud history off, only owner and settings are updated and the list is rendered
        // locally; selection and detail panels are cleared only when the owner changed.
        if (!CloudHistoryEnabled)
        {
            var owner = OwnerNow();
            if (owner != _owner)
            {
                _visibleEntries.Clear();
                _fingerprint = "";
                _selected = null;
                DetailPanel.Children.Clear();
                DetailActions.Children.Clear();
                _detailRefresh.Reset();
            }
            _owner = owner;
            _root = Services.Settings.CloudBaseUrl;
            _token = Services.Settings.CloudSubaccountToken ?? "";
            _child = Services.Settings.CloudSubaccountId;
            _remote.Clear();
            _detailRead.Clear();
            MoreButton.Visibility = Visibility.Collapsed;
            RenderList();
            return;
        }
        // `_syncing` blocks overlapping refreshes from timers and buttons until the finally block
        // clears it.
        _syncing = true;
        try
        {
            var current = OwnerNow();
            if (current != _owner)
            {
                _remote.Clear();
                _visibleEntries.Clear();
                _detailRead.Clear();
                _fingerprint = "";
                _selected = null;
                _owner = current;
                reset = true;
                DetailPanel.Children.Clear();
                _detailRefresh.Reset();
                if (_cachedCloud.TryGetValue(current, out var cached))
                {
                    foreach (var job in cached) _remote[job.JobId] = job;
                }
            }
            var search = SearchBox.Text?.Trim() ?? "";
            // Index 0 in each filter means no restriction and maps to an empty string.
            var kind = KindFilter.SelectedIndex switch { 1 => "image", 2 => "video", _ => "" };
            var status = StateFilter.SelectedIndex switch { 1 => "running", 2 => "completed", 3 => "failed", _ => "" };
            // Index 1 sets the lower bound 30 days back, any other non-zero index 7 days back, and
            // 0 sends no bound.
            long? after = DateFilter.SelectedIndex != 0
                ? DateTimeOffset.Now.AddDays(DateFilter.SelectedIndex == 1 ? -30 : -7).ToUnixTimeSeconds()
                : null;
            // The date filter enters the fingerprint by index, not by timestamp, so the moving
            // `after` value alone never counts as a query change.
            var query = JsonSerializer.Serialize(new { search, kind, status, DateFilter.SelectedIndex });
            if (query != _query)
            {
                // The first query keeps the jobs seeded from the cache; later changes drop results
                // fetched under the old filter.
                if (_query.Length > 0) _remote.Clear();
                _query = query;
                _fingerprint = "";
                reset = true;
            }
            if (reset) _page = 1;
            _root = Services.Settings.CloudBaseUrl;
            _token = Services.Settings.CloudSubaccountToken ?? "";
            _child = Services.Settings.CloudSubaccountId;
            RenderList();
            // An empty owner key means no signed-in owner, so only local history is shown and no
            // request is made.
            if (_owner.Length == 0)
            {
                SyncText.Text = "本地历史 · 登录后同步云端任务";
                MoreButton.Visibility = Visibility.Collapsed;
                return;
            }
            SyncText.Text = "正在同步云端任务…";
            // The owner is captured before the await so a response for a previous account is
            // discarded.
            var owner = _owner;
            // Only load-more asks for the next page; resets and timer refreshes fetch page 1.
            var page = more ? _page + 1 : 1;
            var result = await _cloud.GetMyJobsAsync(_root, _token, _child, page, _life.Token, search, kind, status, after, true);
            if (OwnerNow() != owner || _life.IsCancellationRequested) return;
            _total = result.Total;
            foreach (var job in result.Items)
            {
                // Assets already held for a job are carried onto the freshly fetched entry, so a
                // list refresh does not lose assets loaded earlier.
                if (_remote.TryGetValue(job.JobId, out var known)) job.Assets = known.Assets;
                _remote[job.JobId] = job;
            }
            // `_page` advances only after a successful fetch of the next page.
            if (more) _page++;
            // Assumes 50 jobs per page: with `_page` 2 and `_total` 120, 100 < 120 keeps More
            // visible; with `_total` 100 it is hidden.
            MoreButton.Visibility = _page * 50 < _total ? Visibility.Visible : Visibility.Collapsed;
            _cachedCloud[_owner] = _remote.Values.ToList();
            SaveCloudCache();
            RenderList();
            // Counts local and external jobs that belong to this owner, including records matched
            // through the legacy owner rule.
            var local = ViewModel.Jobs.Concat(_external).Count(j => CloudOwnerKey.MatchesOrLegacy(j.Record.CloudOwnerKey, _owner));
            SyncText.Text = $"本机 {local} 条 · 云端 {_remote.Count} 条 · 同一任务合并显示";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            SyncText.Text = "云端暂时无法同步，本地成片仍可查看";
            Services.Logger.Write("历史同步失败：" + ex.Message);
        }
        finally
        {
            // Runs on every exit path, including the early return after an owner change, and
            // replays any filter edit parked during the sync.
            _syncing = false;
            if (_filterPending)
            {
                _filterPending = false;
                _filterTimer.Start();
            }
        }
    }

    private void SaveCloudCache()
    {
        try
        {
            // Prompts are blanked on a copy of every cached job before writing, so the offline
            // cache file never holds prompt text. The jobs held in _remote keep their prompts in
            // memory.
            var copy = JsonSerializer.Deserialize<Dictionary<string, List<CloudManagedJob>>>(JsonSerializer.Serialize(_cachedCloud)) ?? new();
            foreach (var job in copy.Values.SelectMany(jobs => jobs)) job.Prompt = "";
            // Writing to a temporary file and then moving it over the cache means a failed write
            // leaves the previous cache file intact.
            var temp = _cloudFile + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(copy));
            File.Move(temp, _cloudFile, true);
        }
        catch (Exception ex)
        {
            Services.Logger.Write("历史缓存暂时无法保存：" + ex.Message);
        }
    }

    /// <summary>
    /// Saved-file keys are scoped by owner, so two accounts saving the same job asset keep separate
    /// entries.
    /// </summary>
    private string FileKey(string job, string asset) => _owner + "|" + job + "|" + asset;

    private List<string> SavedFor(string job) =>
        _saved.Where(p => p.Key.StartsWith(_owner + "|" + job + "|", StringComparison.Ordinal)).Select(p => p.Value).ToList();

    private void LoadExternalHistory()
    {
        if (string.IsNullOrWhiteSpace(_sourceRoot)) return;
        try
        {
            // Pointing the source at the app's own root is ignored, which would otherwise show the
            // same jobs twice.
            if (Path.GetFullPath(_sourceRoot).Equals(Path.GetFullPath(AppPaths.RootDirectory), StringComparison.OrdinalIgnoreCase)) return;
            var writeTime = File.GetLastWriteTimeUtc(Path.Combine(_sourceRoot, "jobs.json"));
            // Records are re-read only when jobs.json's write time changes; a failed read leaves
            // the old list and timestamp in place, so the next call retries.
            if (_sourceWriteTime == writeTime) return;
            var records = HistoryLocalSource.Read(_sourceRoot);
            _external.Clear();
            _external.AddRange(records.Select(r => new JobItemViewModel(r, CloudAdmin.IsSignedInAsAdmin(Services.Settings))));
            _sourceWriteTime = writeTime;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("读取本机历史失败：" + ex.Message);
        }
    }

    private void OnListThumbnailDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        // A recycled item gets a new DataContext, so its old image is cleared and the thumbnail
        // reloaded; images not yet loaded are skipped.
        if (sender is Image { IsLoaded: true } image)
        {
            image.Source = null;
            OnListThumbnail(image, new RoutedEventArgs());
        }
    }

    private async void OnListThumbnailDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (sender is not Image { DataContext: HistoryEntry entry }) return;
        e.Handled = true;
        var first = entry.Outputs.FirstOrDefault();
        if (first is not null)
        {
            // Local outputs win over cloud assets: a live photo opens first, then several existing
            // images open in the viewer at index 0, otherwise the first output is launched.
            if (TryOpenLivePhoto(first)) return;
            var images = entry.Outputs.Where(item => File.Exists(item) && ImageViewer.IsImagePath(item)).ToList();
            if (images.Count > 1) ImageViewer.ShowAsync(XamlRoot, images, 0, null);
            else Launch(first, null);
            return;
        }
        // A job with no local outputs falls back to its cloud detail, and only the first ready
        // output asset is saved and opened.
        if (entry.Cloud is null || _life is null) return;
        var owner = _owner;
        try
        {
            var detail = await _cloud.GetMyJobDetailAsync(_root, _token, _child, entry.Id, _life.Token);
            if (OwnerNow() != owner) return;
            var asset = detail.Assets.FirstOrDefault(a => a.Status == "ready" && HistoryEntry.IsOutput(a));
            if (asset is not null)
            {
                await SaveAsset(entry, asset, false);
                return;
            }
            ViewModel.StatusBar = "生成结果尚未就绪，可在任务详情查看进度。";
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            ViewModel.StatusBar = "预览暂时无法打开：" + ex.Message;
        }
    }
}
