/*
 * Keeps the history page's task selection in step with its buttons, pages the list, and loads the
 * input materials of tasks that came from a cloud workflow. Checked visible entries feed
 * SelectedLocalJobs, and UpdateSelectedActions turns them into button states, the view model's
 * selected jobs and the diagnostics button tag. Detail rendering is merged into one low-priority
 * dispatcher callback. Workflow materials, errors, in-flight lifetimes and read times sit in
 * dictionaries keyed per account session and entry, and a finished load re-queues the detail
 * render when its entry is still selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage
{
    public MainViewModel ViewModel { get; }
    private bool _historyActionBusy;
    private bool _taskLogOpen;
    /// <summary>
    /// Page lifetime source; queued renders and workflow loads do nothing while it is null or
    /// cancelled.
    /// </summary>
    private CancellationTokenSource? _life;
    private int? _child;
    private int _total, _ticks;
    private bool _syncing, _rendering, _saving, _filterPending;
    private HistoryEntry? _selected;
    private int _historyPage;
    private const int LocalPageSize = 30;
    private bool _detailPending;
    private string? _recoverEntryKey;
    private string? _recoverMessage;
    private bool _recovering;
    private ProgressBar? _detailProgress; private TextBlock? _detailStage;
    private const int InlinePreviewLimit = 3;
    private DateTime _sourceWriteTime;

    private static bool CloudHistoryEnabled => false;

    // ── 任务中心操作辅助 ──
    private JobItemViewModel[] SelectedLocalJobs() => _visibleEntries
        .Where(e => e.IsChecked && !e.IsExternal && e.Local is not null)
        .Select(e => e.Local!).DistinctBy(j => j.Id).ToArray();

    private void UpdateSelectedActions()
    {
        // Nothing is updated while ContinueSelectedButton is still null.
        if (ContinueSelectedButton is null) return;
        var jobs = SelectedLocalJobs();
        // This counts checked external entries too, so it can exceed the number of jobs the
        // buttons act on.
        SelectionText.Text = $"已选 {_visibleEntries.Count(e => e.IsChecked)} 条";
        // A button is enabled when no history action is running and at least one selected local
        // job passes the view model's check.
        ContinueSelectedButton.IsEnabled = !_historyActionBusy && jobs.Any(ViewModel.CanContinueHistory);
        DeleteSelectedButton.IsEnabled = !_historyActionBusy && jobs.Any(ViewModel.CanRemoveHistory);
        // The diagnostics pack is made for the one selected task.
        ViewModel.SelectedJobs.Clear();
        foreach (var job in jobs) ViewModel.SelectedJobs.Add(job);
        // The tag holds the job only when exactly one is selected; with none or several it is
        // null.
        ExportDiagnosticsButton.Tag = jobs.Length == 1 ? jobs[0] : null;
    }

    private void OnSelectPage(object sender, RoutedEventArgs e)
    {
        foreach (var item in _visibleEntries) item.IsChecked = true;
        UpdateSelectedActions();
    }

    private void OnClearSelection(object sender, RoutedEventArgs e) => ClearTaskChecks();

    private void ClearTaskChecks()
    {
        foreach (var item in _visibleEntries) item.IsChecked = false;
        UpdateSelectedActions();
    }

    private void OnTaskCheckClick(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox box && box.DataContext is HistoryEntry entry)
            entry.IsChecked = box.IsChecked == true;
        UpdateSelectedActions();
    }

    private void OnPreviousHistoryPage(object sender, RoutedEventArgs e) => ChangeHistoryPage(-1);
    private void OnNextHistoryPage(object sender, RoutedEventArgs e) => ChangeHistoryPage(1);

    private void ChangeHistoryPage(int delta)
    {
        _historyPage += delta;
        // Checks are cleared before the new page renders, so a selection never spans two pages.
        ClearTaskChecks();
        _fingerprint = "";
        RenderList();
    }

    private void QueueDetailRender()
    {
        // Calls made before the callback runs add no second render.
        if (_detailPending) return;
        _detailPending = true;
        var queued = DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            // The flag is cleared first so a render can queue the next one.
            _detailPending = false;
            if (_life is not { IsCancellationRequested: false }) return;
            // Renders whichever entry is selected when the callback runs, not when it was queued.
            if (_selected is { } entry) RenderDetail(entry);
        });
        // If the queue refuses the work, the flag is reset so a later call can try again.
        if (!queued) _detailPending = false;
    }

    private async void OnDeleteSelected(object sender, RoutedEventArgs e) => await DeleteHistoryAsync(SelectedLocalJobs());

    private static (string BaseUrl, string Token) WorkflowHistorySession()
    {
        var settings = Services.Settings;
        // A non-blank subaccount token wins; otherwise the account token, or an empty string when
        // that is null.
        var token = !string.IsNullOrWhiteSpace(settings.CloudSubaccountToken)
            ? settings.CloudSubaccountToken!
            : settings.CloudAccountToken ?? "";
        return (settings.CloudBaseUrl, token);
    }

    private static string WorkflowHistoryKey(HistoryEntry item)
    {
        var session = WorkflowHistorySession();
        // Upper-case hex SHA-256 of base URL, newline and token, then "|" and the entry id, so
        // cached data stays apart per server and token without holding the token in the key.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(session.BaseUrl + "\n" + session.Token))) + "|" + item.Id;
    }

    private IReadOnlyList<WorkflowHistoryMaterial>? WorkflowInputsFor(HistoryEntry item) =>
        _workflowInputs.GetValueOrDefault(WorkflowHistoryKey(item));

    private string? WorkflowInputError(HistoryEntry item) =>
        _workflowInputErrors.GetValueOrDefault(WorkflowHistoryKey(item));

    private async Task EnsureWorkflowInputsAsync(HistoryEntry item)
    {
        var workflow = item.Local?.Record.OriginalVideoWorkflow;
        if (workflow is null || _life is not { IsCancellationRequested: false }) return;
        var key = WorkflowHistoryKey(item);
        var session = WorkflowHistorySession();
        var claim = CloudTokenClaims.Read(session.Token);
        // Owner is the base URL without trailing slashes, "|", then kind:subject; empty when the
        // token yields no claims.
        var owner = claim is null ? "" : session.BaseUrl.TrimEnd('/') + "|" + claim.Kind + ":" + claim.Subject;
        var recordOwner = item.Local!.Record.CloudOwnerKey;
        // Fails with a login hint when there is no token, or when the record has an owner key that
        // differs from the current one; records without an owner key pass.
        if (session.Token.Length == 0 || (!string.IsNullOrEmpty(recordOwner) && !CloudOwnerKey.Same(recordOwner, owner)))
        {
            _workflowInputErrors[key] = "请登录创建此任务的账号后读取完整素材。";
            if (_selected?.Id == item.Id) QueueDetailRender();
            return;
        }
        if (_workflowInputs.ContainsKey(key)) return;
        // A live load blocks a second one; one whose lifetime was cancelled is dropped with its
        // read time so it can restart.
        if (_workflowInputLoading.TryGetValue(key, out var loading))
        {
            if (!loading.IsCancellationRequested) return;
            _workflowInputLoading.Remove(key);
            _workflowInputReads.Remove(key);
        }
        // A key read less than 30 seconds ago is skipped even if that read failed: read at t, a
        // call at t+20s returns, one at t+31s fetches.
        if (_workflowInputReads.TryGetValue(key, out var readAt) && DateTimeOffset.UtcNow - readAt < TimeSpan.FromSeconds(30)) return;
        var lifetime = _life;
        _workflowInputLoading[key] = lifetime;
        _workflowInputReads[key] = DateTimeOffset.UtcNow;
        // Compares the whole (BaseUrl, Token) pair, so switching server or token during the await
        // discards the result.
        bool SameSession() => WorkflowHistorySession() == session;
        try
        {
            var materials = await new WorkflowHistoryMaterialClient(Services.HttpClient, session.BaseUrl, session.Token,
                Path.Combine(AppPaths.RootDirectory, "workflow-history-inputs")).GetAsync(workflow.WorkflowId, lifetime.Token);
            if (lifetime.IsCancellationRequested || !SameSession()) return;
            _workflowInputs[key] = materials;
            _workflowInputErrors.Remove(key);
        }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { }
        catch (Exception)
        {
            if (!lifetime.IsCancellationRequested && SameSession())
                _workflowInputErrors[key] = "原任务素材暂未载入，本地素材仍可查看。";
        }
        finally
        {
            // Removes the in-flight marker only if it still belongs to this call's lifetime,
            // leaving a newer load alone.
            if (_workflowInputLoading.TryGetValue(key, out var current) && ReferenceEquals(current, lifetime))
            {
                _workflowInputLoading.Remove(key);
                // Clearing the read time lets the next call retry at once instead of waiting out
                // the 30 seconds.
                if (lifetime.IsCancellationRequested || !SameSession()) _workflowInputReads.Remove(key);
            }
            if (!lifetime.IsCancellationRequested && SameSession() && _selected?.Id == item.Id)
                QueueDetailRender();
        }
    }

    private void AddWorkflowInputStatus(HistoryEntry item)
    {
        // Nothing is shown for entries without a workflow or once materials are loaded.
        if (item.Local?.Record.OriginalVideoWorkflow is null || WorkflowInputsFor(item) is not null) return;
        var error = WorkflowInputError(item);
        DetailPanel.Children.Add(Label(error ?? "正在读取原任务的完整素材…", 12));
        if (error is null) return;
        DetailPanel.Children.Add(Action("重新加载原任务素材", () =>
        {
            // Clearing both the read time and the error lets the load proceed, and the queued
            // render shows the loading text in the meantime.
            _workflowInputReads.Remove(WorkflowHistoryKey(item));
            _workflowInputErrors.Remove(WorkflowHistoryKey(item));
            QueueDetailRender();
            _ = EnsureWorkflowInputsAsync(item);
        }, true));
    }

    private string OwnerNow()
    {
        var settings = Services.Settings;
        // Same owner format as in EnsureWorkflowInputsAsync, but read from the login view's token
        // rather than the settings tokens.
        var claim = CloudTokenClaims.Read(Views.CloudLogin.TokenOrNull);
        return claim is null ? "" : settings.CloudBaseUrl.TrimEnd('/') + "|" + claim.Kind + ":" + claim.Subject;
    }
}
