/*
 * Merges ordinary and recipe batch lists from the client into _batchProgressSnapshots, renders
 * them, and polls again only while some batch has active work. Results are dropped if the page
 * unloads or _session changes during the awaits.
 */
using System.Net;
using System.Text.Json;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    async Task RefreshBatchProgressAsync()
    {
        // Skips the refresh while one is running or a dialog is open, so timer ticks never overlap
        // a request.
        if (!_loaded || _batchProgressLoading || _dialogOpen || _client is not { } client) return;
        _batchProgressLoading = true;
        var session = _session;
        var ct = _lifetime.Token;
        try
        {
            CheckSession();
            var batches = await client.BatchesAsync(ct);
            CheckSession();
            IReadOnlyList<JsonElement> recipeBatches = Array.Empty<JsonElement>();
            // A NotFound or NotImplemented reply leaves recipeBatches empty, so progress shows
            // ordinary batches; other errors reach the outer catch.
            try
            {
                recipeBatches = await client.RecipeBatchesAsync(ct);
                CheckSession();
            }
            catch (StyleLibraryRequestException error) when (error.StatusCode is
                HttpStatusCode.NotFound or HttpStatusCode.NotImplemented)
            {
            }
            if (!_loaded || session != _session) return;
            // DistinctBy keeps the first entry per batch_id, so a batch in both lists keeps its
            // BatchesAsync version.
            _batchProgressSnapshots = batches.Concat(recipeBatches)
                .DistinctBy(batch => BatchText(batch, "batch_id")).ToArray();
            _batchProgressSession = session;
            RenderBatchProgress();
            if (_batchProgressSnapshots.Any(batch => GroupStyleBatchProgress.From(batch).Active > 0))
                _batchProgressTimer?.Start();
            else
                _batchProgressTimer?.Stop();
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            // On failure the old snapshots stay; only the tooltip changes, and only while the same
            // session and a selection remain.
            if (_loaded && session == _session && _batchProgressButton is not null && _selected is not null)
                ToolTipService.SetToolTip(_batchProgressButton, "进度暂未更新，点击查看批量生成记录；已提交任务仍在后台继续。");
        }
        finally { _batchProgressLoading = false; }
    }
}
