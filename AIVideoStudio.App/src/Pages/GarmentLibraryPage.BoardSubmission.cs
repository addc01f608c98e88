/*
 * Submits garment generation requests through the cloud client, records each outcome in the page's
 * `_pending` list and polls the ones still unfinished. Batch and single submissions claim a
 * request key in `_generationActivity` before calling the client and release it in a `finally`, so
 * one key is not in flight twice. Responses go through `StoreResult`, which replaces the pending
 * entry with the new operation id, state and error, or drops it when done or cancelled, then
 * saves. `PollAsync` sends board and video entries that have an operation id back through the
 * batch path and looks up the others directly; records are then reloaded through
 * `RefreshGenerationRecordsAsync`.
 */
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using System.Text.Json;
using Windows.Storage.Pickers;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage : Page {
    /// <summary>
    /// Removes duplicate keys and any key already active, then submits the rest in one client call
    /// with the first request's garment. For keys A, A and B with B already running, only A is
    /// sent. `outstanding` holds the keys the per-result callback has not yet released, so if the
    /// call throws part way through, the outer `finally` releases only those.
    /// </summary>
    async Task SubmitBoardBatchAsync(PendingRequest[] requests) {
        requests = requests.DistinctBy(x => x.Key).Where(x => _generationActivity.TryStart(x.Key)).ToArray();
        if (requests.Length == 0) return;
        var garment = requests[0].Garment;
        var outstanding = requests.Select(x => x.Key).ToHashSet();
        try {
            // The callback runs once per result. It finds the request by key, so a result whose
            // key was not sent throws in `First`. Its `finally` releases the key even if storing
            // fails. Records refresh only if the same garment is still shown.
            var results = await _client.BoardsAsync(garment, requests.Select(x => new AIVideoStudio.Core.Services.CloudGarmentClient.BoardRequest(x.Style, x.Key, x.Operation, x.Kind, x.Seconds, x.VariantIndex, x.VariantCount, x.Sources, x.Companions, x.Gender, x.ModelReference)).ToArray(), async result => {
                CheckIdentity();
                var source = requests.First(x => x.Key == result.Request.Key);
                try {
                    switch (result.Response) {
                        case { } response: StoreResult(source, response); break;
                        default: if (result.Error != null) StoreQueryError(source, result.Error.Message); break; }
                } finally { outstanding.Remove(source.Key); _generationActivity.Complete(source.Key); }
                SetEnabled(); if (_garment == garment) await RefreshGenerationRecordsAsync(garment);
            }, _lifetime.Token);
            // `failures` counts results whose outcome is unknown because of an error, not failed
            // tasks. With 5 results, 1 error, 1 FAILED and 2 SUCCEEDED, the summary reports
            // 5-2-1-1 = 1 still generating.
            var failures = results.Count(x => x.Error != null);
            var failed = results.Count(x => x.Response is { } response && Text(response,"state") is "FAILED");
            var completed = results.Count(x => x.Response is { } response && Text(response,"state") is "SUCCEEDED");
            // The summary is shown only outside polling and only when at least one request had no
            // operation id yet, meaning it was a fresh submission.
            if (!_polling && requests.Any(x => string.IsNullOrEmpty(x.Operation))) Message($"本批 {results.Length} 项：完成 {completed} 项，失败 {failed} 项，生成中 {results.Length-completed-failed-failures} 项，结果待确认 {failures} 项。", failed > 0 || failures > 0 ? InfoBarSeverity.Warning : InfoBarSeverity.Informational);
        } finally { foreach (var key in outstanding) _generationActivity.Complete(key); }
    }
    async Task SubmitAsync(PendingRequest request) {
        if (!_generationActivity.TryStart(request.Key)) return;
        try {
            // The order of checks matters. Any kind not matched by the earlier branches falls
            // through to the board calls, which pick the model-reference, companions or plain
            // overload in that order. Missing target and gender default to "AUTO" and "FEMALE".
            var task = request.Kind == "MATERIAL_REUSE"
                ? await _client.GenerateFromMaterialsAsync(request.Garment, request.Style, request.Sources, request.Prompt ?? "", request.Key, _lifetime.Token)
                : request.Kind == "ANALYSIS" && request.Companions is { Length: > 0 } ? await _client.AnalyzeAsync(request.Garment, request.Sources, request.Count, request.Key, request.Target ?? "AUTO", request.Gender ?? "FEMALE", request.Companions, _lifetime.Token)
                : request.Kind == "ANALYSIS" ? await _client.AnalyzeAsync(request.Garment, request.Sources, request.Count, request.Key, request.Target ?? "AUTO", request.Gender ?? "FEMALE", _lifetime.Token)
                : request.Kind == "VIDEO" ? await _client.VideoAsync(request.Garment, request.Style, request.Seconds, request.Key, _lifetime.Token)
                : request.Kind == "DIRECTOR_LOOK" ? await _client.GenerateDirectorLookAsync(request.Garment, request.ParentSession, request.LookIndex, request.Key, _lifetime.Token, request.PlanRevision)
                : request.ModelReference is { } model ? await _client.BoardWithModelAsync(request.Garment, request.Style, request.Key, request.VariantIndex, request.VariantCount, request.Sources, request.Companions, request.Gender, model, _lifetime.Token)
                : request.Companions is { Length: > 0 } ? await _client.BoardAsync(request.Garment, request.Style, request.Key, request.VariantIndex, request.VariantCount, request.Sources, request.Companions, request.Gender, _lifetime.Token)
                : await _client.BoardAsync(request.Garment, request.Style, request.Key, request.VariantIndex, request.VariantCount, request.Sources, request.Gender, _lifetime.Token);
            // `CheckIdentity` runs after the await and before the result touches page state.
            CheckIdentity(); StoreResult(request, task);
        } finally { _generationActivity.Complete(request.Key); }
    }
    void StoreResult(PendingRequest request, JsonElement result) {
        // A request no longer in `_pending`, for example one removed while its call was running,
        // is ignored.
        var task = _pending.FirstOrDefault(x => x.Key == request.Key);
        if (task == default) return;
        if (request.Kind is "BOARD" or "DIRECTOR_LOOK") BoardOrder.BindResult(request.Key, Text(result,"look_id"));
        var state = Text(result,"state");
        // A board that is already archived in `_records` counts as succeeded and needs no refresh.
        var alreadyArchived = request.Kind is "BOARD" or "DIRECTOR_LOOK" && AIVideoStudio.Core.Services.CloudGarmentClient.HasArchivedBoard(request.Garment, result, _records);
        if (alreadyArchived) state = "SUCCEEDED";
        var shouldRefresh = request.Kind is "BOARD" or "DIRECTOR_LOOK" && state == "SUCCEEDED" && !alreadyArchived;
        _pending.RemoveAll(x => x.Key == request.Key);
        // The response's "message" field wins over "error"; both empty gives a null `Error` on the
        // re-added entry.
        var message = Text(result,"message").Trim(); var error = message.Length > 0 ? message : Text(result,"error").Trim();
        var cancelled = state == "FAILED" && result.TryGetProperty("cancelled",out var flag) && flag.ValueKind == JsonValueKind.True;
        var autoPaused = result.TryGetProperty("autoRecoveryPaused",out var autoFlag) && autoFlag.ValueKind == JsonValueKind.True;
        // The entry is re-added unless it succeeded with nothing left to refresh, or was
        // cancelled. A board that succeeded but is not yet archived stays with state SUCCEEDED. A
        // paused flag, once set, stays set.
        if ((state != "SUCCEEDED" || shouldRefresh) && !cancelled) _pending.Add(task with { Operation = Text(result,"operation_id"), State = state, Error = error.Length == 0 ? null : error, PollingPaused = task.PollingPaused || autoPaused });
        SavePending(); SetEnabled();
        if (cancelled) Message("任务已取消，预留费用已释放；已清理本地占位，其他搭配保留。", InfoBarSeverity.Informational);
        else if (state is "FAILED") Message($"任务失败：{error}。已完成的搭配仍然保留。", InfoBarSeverity.Error);
        else if (state is "SUCCEEDED") Message(shouldRefresh ? "图片已生成，正在刷新显示。" : "生成完成，结果已归入当前商品。", InfoBarSeverity.Informational);
        else if (!_polling && string.IsNullOrEmpty(request.Operation)) Message(request.Kind == "VIDEO" ? $"{request.Seconds}秒视频任务已提交，可在「视频」页查看进度，完成后自动显示。" : "任务已提交，完成后自动显示。", InfoBarSeverity.Informational);
    }
    async Task PollAsync(bool manual = false) {
        // Manual polling ignores `Hidden` and the auto-query rule; completed and failed entries
        // are always skipped. The list is copied first because storing results changes `_pending`.
        // Each poll is started without being awaited, so `LoadRecordsAsync` may run before they
        // finish.
        foreach (var pending in _pending.Where(x => x.Garment == _garment && x.State is not ("FAILED" or "SUCCEEDED") && (manual || !x.Hidden && GarmentGenerationProgress.ShouldAutoQuery(x.State, x.Error, x.PollingPaused))).ToArray()) _ = PollRequestAsync(pending);
        await LoadRecordsAsync();
    }
    async Task PollRequestAsync(PendingRequest request) {
        // Board and video entries with an operation id are queried again through the batch path,
        // which claims the key itself. Cancellation is ignored and other errors are only logged.
        if (!string.IsNullOrEmpty(request.Operation) && request.Kind is "BOARD" or "VIDEO") { try { await SubmitBoardBatchAsync([request]); } catch (OperationCanceledException) { } catch (Exception e) { Services.Logger.Write("搭配单项查询：" + e.Message); } return; }
        if (!_generationActivity.TryStart(request.Key)) return;
        try {
        try {
            // Without an operation id the operation is looked up by request key. MATERIAL_REUSE
            // entries POST to the operation's resume endpoint, and other kinds GET the operation.
            var response = string.IsNullOrEmpty(request.Operation)
                ? await _client.FindOperationAsync(request.Garment, request.Key, _lifetime.Token)
                : await _client.SendAsync(request.Kind == "MATERIAL_REUSE" ? System.Net.Http.HttpMethod.Post : System.Net.Http.HttpMethod.Get, $"garments/{request.Garment}/operations/{request.Operation}{(request.Kind == "MATERIAL_REUSE" ? "/resume" : "")}", ct: _lifetime.Token);
            // A null lookup keeps the entry and records a query error instead of resubmitting.
            CheckIdentity(); if (response != null) StoreResult(request, response.Value);
            else StoreQueryError(request, "云端尚未确认原请求，保留原请求编号；未重新生成或扣费。");
        } catch (OperationCanceledException) { } catch (Exception e) {
            // On failure the error is stored on the entry and the gallery is re-rendered. The
            // records refresh after the `finally` still runs.
            Services.Logger.Write("商品单项查询：" + e.Message); CheckIdentity(); StoreQueryError(request, e.Message); await RenderGalleryAsync(); SetEnabled();
        } } finally { _generationActivity.Complete(request.Key); } await RefreshGenerationRecordsAsync(request.Garment);
    }
    async Task RefreshGenerationRecordsAsync(string garment) {
        // The client is captured so that a later replacement of `_client` can be detected. Nothing
        // happens if another garment is shown or the page lifetime is cancelled.
        var client = _client; if (_garment != garment || _lifetime.IsCancellationRequested) return;
        // The delegate checks garment and client again because `_completionRefresh` may run it
        // later, after either has changed.
        try { await _completionRefresh.RequestAsync(async () => { if (_garment != garment || !ReferenceEquals(client, _client)) return; await LoadRecordsAsync(); }, _lifetime.Token); }
        catch (OperationCanceledException) { }
        catch (Exception exception) { Services.Logger.Write("商品生成结果刷新：" + exception); if (_garment == garment && ReferenceEquals(client, _client)) { await RenderGalleryAsync(); SetEnabled(); Message("商品结果暂未刷新，稍后自动重试；原任务和已生成图片保留。", InfoBarSeverity.Warning); } }
    }
    void StoreQueryError(PendingRequest request, string error) {
        // Only an entry still in the list is updated, but the list is saved and the warning shown
        // either way.
        var index = _pending.FindIndex(x => x.Key == request.Key); if (index >= 0) _pending[index] = _pending[index] with { Error = error }; SavePending();
        Message($"查询或提交结果未确认：{error}。保留原任务，不重新生成。", InfoBarSeverity.Warning);
    }
    void RecoverClick(object sender, RoutedEventArgs e) => ShowProgressDialog();
    static string TaskStatus(PendingRequest task)=>GarmentGenerationProgress.Status(task.State,task.Operation,task.Error,task.PollingPaused);
    static bool IsTaskPaused(PendingRequest task)=>GarmentGenerationProgress.IsPaused(task.State,task.Error,task.PollingPaused);
    async Task PauseGenerationAsync(PendingRequest task) {
        var index=_pending.FindIndex(x=>x.Key==task.Key);
        if (index<0) return;
        var original=_pending[index];
        _pending[index]=original with {PollingPaused=true};
        // If saving fails, the in-memory entry is restored before the exception is rethrown, so
        // memory matches what was saved.
        try { SavePending(); } catch { _pending[index]=original; throw; }
        SetEnabled();
        await RenderGalleryAsync();
        Message("已停止本机自动续查，可继续其他操作。原任务和费用记录保留，可手动查询或移除占位。",InfoBarSeverity.Informational);
    }
    /// <summary>
    /// Leaving tab 1 stops model photo previews and hides their pagination. Any tab other than 2
    /// pauses every video player. The gallery re-renders only once the page is loaded, the gallery
    /// exists and the page is not busy.
    /// </summary>
    async void TabChanged(object sender, SelectionChangedEventArgs e) {
        CancelGalleryLayout();
        if (ContentTabs.SelectedIndex != 1) { StopModelPhotoPreviews(); if (ModelPhotoPagination is not null) ModelPhotoPagination.Visibility = Visibility.Collapsed; }
        ApplyMaterialsLayout();
        if (ContentTabs.SelectedIndex != 2) foreach (var player in _videoPlayers.Values) player.Pause();
        if (_loaded && Gallery is not null && !_busy) await RunNavigationAsync(RenderGalleryAsync);
    }
}
