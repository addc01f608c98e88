/*
 * Builds the history list by merging cloud records with local and external jobs into entries keyed
 * by job id, then filters, pages and reconciles them into the visible collection while keeping the
 * detail view and the inline panels in step. RenderList is the hub: clicks and EnsureDetailAsync
 * feed back into it, and EnsureDetailAsync refetches cloud detail and forces a full redraw. Inline
 * panels subscribe to their entry's property changes and re-render on a low-priority dispatcher
 * queue.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using System.Text.Json;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    void RenderList()
    {
        // The _rendering flag stops nested runs, since EnsureDetailAsync calls RenderList again.
        // The check also returns early before the list control exists.
        if (HistoryList is null || _rendering || _saving) return;
        _rendering = true;
        try
        {
            LoadExternalHistory();
            var map = new Dictionary<string, HistoryEntry>();
            // Cloud records are added first, so a local job with the same key replaces the
            // cloud-only entry and keeps its cloud record attached.
            foreach (var cloud in _remote.Values)
                map[cloud.JobId] = new() { Cloud = cloud, SavedPaths = SavedFor(cloud.JobId), CoverPath = _covers.GetValueOrDefault(_owner + "|" + cloud.JobId) };
            // A job that appears in both ViewModel.Jobs and _external is kept once, and DistinctBy
            // keeps the first occurrence, which comes from ViewModel.Jobs.
            foreach (var local in ViewModel.Jobs.Concat(_external).Where(j => CloudOwnerKey.MatchesOrLegacy(j.Record.CloudOwnerKey, _owner)).DistinctBy(j => j.Id))
            {
                var verifiedCloud = _remote.TryGetValue(local.Id, out var match) && HistoryLocalSource.MatchesVerifiedCloud(local.Record, match);
                // A local job with no owner key whose cloud record cannot be verified gets a
                // separate legacy: key. It then neither overwrites the cloud entry nor borrows its
                // record or saved paths.
                var key = string.IsNullOrEmpty(local.Record.CloudOwnerKey) && !verifiedCloud ? "legacy:" + local.Id : local.Id;
                map[key] = new()
                {
                    Local = local,
                    Cloud = key == local.Id ? _remote.GetValueOrDefault(local.Id) : null,
                    SavedPaths = key == local.Id ? SavedFor(local.Id) : [],
                    IsExternal = _external.Contains(local),
                    CoverPath = _covers.GetValueOrDefault(_owner + "|" + local.Id)
                };
            }
            string search = SearchBox.Text?.Trim() ?? "";
            var entries = map.Values.Where(j => HistoryFilters.Matches(new(j.KindText, j.Status, j.Created, j.Title, j.Id),
                search, KindFilter.SelectedIndex, StateFilter.SelectedIndex, DateFilter.SelectedIndex)).OrderByDescending(j => j.Created).ToList();
            // Uses the same selection rule as OnRunDrafts, applied to every filtered entry rather
            // than only the current page.
            RunDraftsButton.IsEnabled = entries.Any(j => !j.IsExternal && j.Local is { } local && ViewModel.CanQueueDraft(local));
            if (!CloudHistoryEnabled) SyncText.Text = $"本机任务 · {entries.Count} 条";
            _filteredEntries = entries;
            string localFilter = JsonSerializer.Serialize(new { search, kind = KindFilter.SelectedIndex, state = StateFilter.SelectedIndex, date = DateFilter.SelectedIndex });
            // The serialized filter state is used to detect a change, and any change resets the
            // view to the first page and clears the task checks.
            if (localFilter != _localFilter) { _localFilter = localFilter; _historyPage = 0; ClearTaskChecks(); }
            var result = HistoryPagination.Slice(entries, _historyPage, LocalPageSize);
            // Stores the index that Slice returns, which can differ from the one requested. The
            // text shows it one-based, so index 0 of 3 pages reads as page 1 / 3.
            _historyPage = result.Index;
            HistoryPageText.Text = $"第 {_historyPage + 1} / {result.Pages} 页 · {result.Total} 条";
            PreviousHistoryPage.IsEnabled = _historyPage > 0;
            NextHistoryPage.IsEnabled = _historyPage + 1 < result.Pages;
            entries = result.Items.ToList();
            foreach (var item in entries) item.Capture();
            // The fingerprint covers only the displayed fields of the current page. If it is
            // unchanged, entries are refreshed in place and the selection and detail are left as
            // they are.
            var fingerprint = JsonSerializer.Serialize(entries.Select(j => new { j.Key, j.Title, j.Status, j.Summary, j.ResultHint, j.Progress, Outputs = j.Outputs.ToArray(), j.CoverPath }));
            if (fingerprint == _fingerprint)
            {
                HistoryCollection.Reconcile(_visibleEntries, entries, entry => entry.Key, (existing, incoming) => existing.RefreshFrom(incoming));
                UpdateSelectedActions(); UpdateDetailProgress();
            }
            else
            {
                _fingerprint = fingerprint;
                var selectedKey = _selected?.Key;
                HistoryCollection.Reconcile(_visibleEntries, entries, entry => entry.Key, (existing, incoming) => existing.RefreshFrom(incoming));
                // Keeps the previous selection by key, and otherwise falls back to the first
                // visible entry.
                var selected = _visibleEntries.FirstOrDefault(j => j.Key == selectedKey) ?? _visibleEntries.FirstOrDefault();
                _selected = selected;
                if (selected is null)
                {
                    DetailPanel.Children.Clear(); DetailActions.Children.Clear();
                    _detailRefresh.Reset();
                    DetailPanel.Children.Add(Label("没有符合条件的任务", 18));
                }
                else
                {
                    QueueDetailRender(); _ = EnsureDetailAsync(selected);
                }
                UpdateSelectedActions();
            }
        }
        finally { _rendering = false; }
    }
    void OnTaskClick(object sender, ItemClickEventArgs e)
    {
        if (_rendering) return;
        UpdateSelectedActions();
        _selected = e.ClickedItem as HistoryEntry;
        if (_selected is not { } selected) return;
        QueueDetailRender();
        _ = EnsureDetailAsync(selected);
    }
    async Task EnsureDetailAsync(HistoryEntry item)
    {
        await EnsureWorkflowInputsAsync(item);
        // Cloud detail is fetched only for cloud-backed entries, and only while the page's
        // lifetime token is live.
        if (!CloudHistoryEnabled || item.Cloud is null || _life is null || _life.IsCancellationRequested) return;
        // Reads are throttled per job, so a second click 10 seconds later returns here. The time
        // is recorded before the request, which means a failed read also blocks another try for 30
        // seconds.
        if (_detailRead.TryGetValue(item.Id, out var read) && DateTimeOffset.UtcNow - read < TimeSpan.FromSeconds(30)) return;
        _detailRead[item.Id] = DateTimeOffset.UtcNow;
        // The owner is captured here so that a result arriving after an account switch is dropped.
        string owner = _owner;
        try
        {
            var fresh = await _cloud.GetMyJobDetailAsync(_root, _token, _child, item.Id, _life.Token);
            if (OwnerNow() != owner || _life.IsCancellationRequested) return;
            _remote[item.Id] = fresh;
            _cachedCloud[_owner] = _remote.Values.ToList();
            SaveCloudCache();
            if (_selected?.Id != item.Id) return;
            _selected.Cloud = fresh;
            // Clearing the fingerprint forces RenderList into its full branch, which redraws the
            // detail with the new record.
            _fingerprint = "";
            RenderList();
        }
        catch (OperationCanceledException) { }
        catch (Exception error) { ViewModel.StatusBar = "云端详情暂时无法读取：" + error.Message; }
    }
    static TextBlock Label(string text, double size = 12) => new() { Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap };
    Button Action(string text, Action action, bool enabled = true)
    {
        var button = new Button { Content = text, IsEnabled = enabled };
        // The action runs on a low-priority dispatcher pass rather than inside the click handler.
        // Any exception is logged and shown in the status bar instead of propagating.
        button.Click += (_, _) => DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            try { action(); }
            catch (Exception error)
            {
                Services.Logger.Write("历史任务操作失败：" + error);
                ViewModel.StatusBar = "任务操作失败，可重试：" + error.Message;
            }
        });
        return button;
    }

    void QueueInlineRender(StackPanel panel)
    {
        // The pending set merges repeated change notifications into one queued render per panel.
        // If enqueueing fails, the mark is removed so that later calls can try again.
        if (!_inlineRenderPending.Add(panel)) return;
        if (!DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            _inlineRenderPending.Remove(panel);
            // By the time this runs, the panel may have been unloaded or reused for another entry.
            // It therefore renders only if it is still loaded and bound to the entry it subscribed
            // to.
            if (panel.IsLoaded && _inlinePanels.TryGetValue(panel, out var current) &&
                ReferenceEquals(panel.DataContext, current.Entry))
            {
                RenderInlinePanel(panel, current.Entry);
            }
        })) _inlineRenderPending.Remove(panel);
    }
    void OnInlinePanelLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not StackPanel panel) return;
        // Any earlier subscription is dropped first, so a reused panel never keeps a handler on
        // its old entry.
        UnsubscribeInlinePanel(panel);
        if (panel.DataContext is not HistoryEntry entry) return;
        PropertyChangedEventHandler handler = (_, change) =>
        {
            // A panel tagged actions re-renders when Actions changes, while other panels re-render
            // on changes to outputs, status or result hint.
            var target = panel.Tag as string == "actions";
            if (target ? change.PropertyName == "Actions"
                       : change.PropertyName is nameof(HistoryEntry.Outputs)
                                              or nameof(HistoryEntry.Status)
                                              or nameof(HistoryEntry.ResultHint))
                QueueInlineRender(panel);
        };
        entry.PropertyChanged += handler;
        _inlinePanels[panel] = (entry, handler);
        QueueInlineRender(panel);
    }
    void OnInlinePanelUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is StackPanel panel) UnsubscribeInlinePanel(panel);
    }
    void OnInlinePanelDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs e)
    {
        // A data context change on a loaded panel is handled like a fresh load, which moves the
        // subscription to the new entry.
        if (sender is StackPanel panel && panel.IsLoaded) OnInlinePanelLoaded(panel, new());
    }
    void UnsubscribeInlinePanel(StackPanel panel)
    {
        if (_inlinePanels.Remove(panel, out var current))
            current.Entry.PropertyChanged -= current.Handler;
        // The panel's stored result key is forgotten along with the subscription.
        _inlineResultKeys.Remove(panel);
    }
}
