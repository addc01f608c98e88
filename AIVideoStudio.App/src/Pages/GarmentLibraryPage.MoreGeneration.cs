using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core;
using AIVideoStudio.Core.Services;
using System.Collections.Concurrent;

namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    /// <summary>
    /// Guarded by _analysisPreparingGarment, so a double click starts one submission. The flag is
    /// cleared in finally, even when submission fails, before polling begins.
    /// </summary>
    async void AnalyzeClick(object sender, RoutedEventArgs e)
    {
        PendingRequest? submission = null;
        if (_analysisPreparingGarment is not null) return;
        _analysisPreparingGarment = _garment;
        SetEnabled();
        try
        {
            await RunAsync(async () =>
            {
                if (_client is null || string.IsNullOrEmpty(_garment)) return;
                // Runs off the UI thread. The garment id is read when the lambda runs, not when
                // the click happened.
                var count = (int)StyleCount.Value;
                submission = await Task.Run(() => ExecuteSubmission(AsyncGoodJobCatalog.StylingAnalysis,
                    () => _client!.StartStylingAnalysisAsync(_garment, false, count: count), _garment, null, "ANALYSIS"));
            });
        }
        finally
        {
            _analysisPreparingGarment = null;
            SetEnabled();
        }
        // Polling runs outside RunAsync, so the page is not held busy for the whole analysis.
        if (submission is not null) await RunSubmissionAsync(async () =>
        { await PollStylingAnalysisAsync(submission.Operation!); SetEnabled(); });
    }
    /// <summary>
    /// With explicit ids it keeps at most 4 distinct ones that still exist and are not deleted.
    /// Otherwise it picks the cover or primary image first, then fills up to 4 from the other
    /// materials.
    /// </summary>
    async Task<(string[] Ids, string[] Files)> ClientBoardSourcesAsync(IReadOnlyList<string>? requested = null)
    {
        if (requested is not null && requested.Count > 0)
        {
            var requestedIds = new List<string>();
            var requestedFiles = new List<string>();
            foreach (string id in requested.Distinct(StringComparer.Ordinal).Take(4))
            {
                var source = _records.FirstOrDefault(x => Id(x) == id);
                if (source.ValueKind == JsonValueKind.Object && !IsSourceDeleted(source))
                {
                    requestedIds.Add(id);
                    requestedFiles.Add(await OriginalImageFileAsync(id));
                }
            }
            if (requestedIds.Count > 0) return (requestedIds.ToArray(), requestedFiles.ToArray());
            // Reached only when every requested id was missing or deleted. An empty request list
            // takes the automatic path instead.
            throw new InvalidOperationException("这张搭配图引用的商品原图已不可用，请重新选择商品图后再生成。");
        }
        JsonElement[] materials = _records.Where(x => Text(x, "kind") == "ASSET" && IsGenerationMaterial(x) && !IsSourceDeleted(x) && !IsPreparedReference(x)).ToArray();
        if (materials.Length == 0) throw new InvalidOperationException("没有可用的商品原图。");
        if (ProductColorChoice.SelectedItem is ComboBoxItem item && item.Tag is string[] colors && colors.Length > 0)
        {
            // Color filtering applies only when the selected color item carries a non-empty tag
            // array.
            materials = GarmentMaterialPresentation.BoundToColor(materials, colors);
            if (materials.Length == 0)
                throw new InvalidOperationException("所选颜色的原图已不可用，请刷新或重新绑定颜色图片。");
        }
        JsonElement designated = GarmentMaterialPresentation.SelectCover(materials);
        JsonElement front = designated.ValueKind == JsonValueKind.Object ? designated : materials.FirstOrDefault(IsPrimaryMaterial);
        var selected = new List<JsonElement>();
        if (front.ValueKind == JsonValueKind.Object) selected.Add(front);
        foreach (var original in materials)
            if (selected.Count < 4 && !selected.Any(x => Id(x) == Id(original))) selected.Add(original);
        // This passes even when no cover was found, as long as some selected material is primary.
        // Without one the board is refused.
        if (!selected.Any(IsPrimaryMaterial)) throw new InvalidOperationException("请先选择当前商品的正面主图。");
        var ids = new List<string>(); var files = new List<string>();
        foreach (var original in selected) { string id = Id(original); ids.Add(id); files.Add(await OriginalImageFileAsync(id)); }
        return (ids.ToArray(), files.ToArray());
    }

#if false // lesser copy of GenerateClientBoardsAsync (.ClientBoards.cs, the client-side run the page's cards and task list show), for another shape of PendingRequest
    readonly object _paidSubmissionGate = new();
    /// <summary>
    /// Submits styles × count boards, up to 3 at a time, for up to 8 rounds within 3 hours. Tasks
    /// that finish are removed, and the rest are tried again in the next round.
    /// </summary>
    async Task GenerateClientBoardsAsync(string garment, string[] styles, (string[] Ids, string[] Files) sources, int count, StyleGalleryCard? card, string targetScope)
    {
        var deadline = DateTimeOffset.UtcNow.AddHours(3);
        var tasks = Enumerable.Range(0, styles.Length * count).Select(index =>
        {
            // Index maps to style by index / count and to variant by index % count. With count 3,
            // index 4 is style 1, variant 1.
            string style = styles[index / count];
            // A non-failed pending entry with the same operation is resumed, reusing its job id
            // and idempotency key, so it is not paid for again.
            var existing = _pending.FirstOrDefault(x => x.Garment == garment
                && x.Kind == "BOARD" && x.Operation == ClientBoardOperation(style, sources.Ids, index % count, targetScope) && x.State != "FAILED");
            return new {
                Style = style,
                Operation = ClientBoardOperation(style, sources.Ids, index % count, targetScope),
                GenerationConfirmed = BoardGenerationLedger.Confirms(existing),
                JobId = existing?.JobId,
                MaterialImageIds = sources.Ids,
                ReferenceFiles = sources.Files,
                Idempotency = existing?.IdempotencyKey ?? AsyncGoodIdempotency.ForLocal(AIVideoStudio.Core.Services.CloudGarmentClient.BoardOperationKey,
                    garment, ClientBoardOperation(style, sources.Ids, index % count, targetScope), false)
            };
        }).ToArray();
        for (int round = 1; round <= 8 && tasks.Length > 0 && DateTimeOffset.UtcNow < deadline; round++)
        {
            var results = new ConcurrentBag<(string OldJobId, string NewJobId, string IdempotencyKey, byte[] Bytes, string Style, string Operation, string OriginalFile, string[] MaterialImageIds, bool GenerationConfirmed)>();
            await Parallel.ForEachAsync(tasks, new ParallelOptions { MaxDegreeOfParallelism = 3, CancellationToken = _lifetime.Token }, async (task, cancellationToken) =>
            {
                // New paid submissions are spaced by StyleSubmissionInterval. Resumed jobs do not
                // wait.
                DateTimeOffset prepaidAt = DateTimeOffset.MinValue;
                if (task.JobId is null)
                    lock (_paidSubmissionGate)
                    {
                        prepaidAt = _nextPaidSubmissionAt > DateTimeOffset.UtcNow ? _nextPaidSubmissionAt : DateTimeOffset.UtcNow;
                        _nextPaidSubmissionAt = prepaidAt.Add(StyleSubmissionInterval);
                    }
                TimeSpan paidWait = prepaidAt - DateTimeOffset.UtcNow;
                // The wait handle signals only on page cancellation, so true means the page is
                // closing rather than the wait finishing.
                bool held = task.JobId is null && await _lifetime.Token.WaitHandle.WaitOneAsync(paidWait > TimeSpan.Zero ? paidWait : TimeSpan.Zero);
                if (held) throw new OperationCanceledException(_lifetime.Token);
                CloudGarmentClient.Presentation generated = task.JobId is null
                    ? await _client!.CreatePresentationAsync(garment, CloudGarmentClient.BoardOperationKey, task.Operation,
                        task.MaterialImageIds, task.ReferenceFiles, task.Style, false, cancellationToken)
                    : new("PENDING", task.JobId, null);
                if (generated.Id is null) throw new InvalidOperationException("搭配图提交失败，未返回任务编号。");
                var pollDeadline = DateTimeOffset.UtcNow.AddMinutes(20);
                int pending = 0;
                while (DateTimeOffset.UtcNow < pollDeadline)
                {
                    var status = await _client!.PresentationAsync(generated.Id!);
                    if (status.State is "PENDING" or "RUNNING")
                    {
                        // Backoff grows 3 s, 5 s, 7 s and so on, capped at 15 s.
                        int delay = Math.Min(15_000, 3_000 + pending++ * 2_000);
                        bool pollingHeld = await _lifetime.Token.WaitHandle.WaitOneAsync(TimeSpan.FromMilliseconds(delay));
                        if (pollingHeld) throw new OperationCanceledException(_lifetime.Token);
                        continue;
                    }
                    if (status.State != "SUCCEEDED" || string.IsNullOrWhiteSpace(status.ResultImageUrl))
                    {
                        Services.Logger.Write("搭配图生成失败：" + (status.ErrorMessage ?? "搭配图生成失败，已退还积分。"));
                        return;
                    }
                    // A failed job is logged and left for the next round, so results collected in
                    // this round are still applied.
                    results.Add((task.JobId ?? generated.Id!, generated.Id!, task.Idempotency, await _client.DownloadResultAsync(status.ResultImageUrl), task.Style, task.Operation, sources.Files.First(), task.MaterialImageIds, task.GenerationConfirmed));
                    return;
                }
                throw new TimeoutException("搭配图最长等待3小时，已按失败处理。");
            });
            foreach (var result in results)
            {
                // Failed leftovers for the same job or operation are dropped before the success is
                // recorded, so the list does not show both.
                _pending.RemoveAll(x => (x.JobId == result.OldJobId || x.Operation == result.Operation) && x.State == "FAILED");
                // The operation is rebuilt with variant 0 for every result, so all variants of a
                // style are stored under the same operation key.
                await ApplyTerminalGenerationAsync(garment, result.NewJobId, ClientBoardOperation(result.Style, result.MaterialImageIds, 0, targetScope),
                    result.IdempotencyKey, true, result.Bytes, result.Style, boardSelectionScope: targetScope, originalFileName: result.OriginalFile,
                    materialImageIds: result.MaterialImageIds, boardGenerationConfirmed: result.GenerationConfirmed);
                if (tasks.FirstOrDefault(t => t.JobId == result.OldJobId || t.Operation == result.Operation) is { } original)
                    tasks = tasks.Where(x => !ReferenceEquals(x, original)).ToArray();
            }
            if (tasks.Length == 0) break;
            bool pollHeld = await _lifetime.Token.WaitHandle.WaitOneAsync(5_000);
            if (pollHeld) throw new OperationCanceledException(_lifetime.Token);
        }
        if (tasks.Length > 0) throw new TimeoutException("搭配图最长等待3小时。");
    }
#endif
    /// <summary>
    /// Polls unfinished BOARD entries that have an operation key once each and removes those that
    /// reach SUCCEEDED. Errors are logged so one bad entry does not stop the others.
    /// </summary>
    async Task ReconcileLegacyBoardPlaceholdersAsync(string garment)
    {
        var legacy = _pending.Where(x => x.Garment == garment && x.Kind == "BOARD"
            && !string.IsNullOrEmpty(x.Operation)
            && x.State is not ("SUCCEEDED" or "FAILED" or "VIDEO_RECEIVED" or "IMAGE_RECEIVED")).ToArray();
        foreach (var task in legacy)
        {
            if (_lifetime.IsCancellationRequested) return;
            try { await PollRequestAsync(task); }
            catch (OperationCanceledException) { break; }
            catch (Exception error) { Services.Logger.Write("旧搭配占位对账失败：" + error.Message); }
            var current = _pending.FirstOrDefault(x => x.Key == task.Key);
            if (current?.State == "SUCCEEDED")
            {
                _pending.RemoveAll(x => x.Key == task.Key);
                SavePending();
            }
        }
    }

    /// <summary>
    /// Only entries not already hidden are rewritten, so the journal is saved only when something
    /// changed.
    /// </summary>
    void HideLegacyBoardPlaceholders(string garment, IEnumerable<string> styles)
    {
        var selected = styles.ToHashSet(StringComparer.Ordinal);
        bool changed = false;
        for (int index = 0; index < _pending.Count; index++)
        {
            var task = _pending[index];
            if (task.Garment != garment || task.Kind != "BOARD" || task.Style is not { Length: > 0 } style
                || !selected.Contains(style) || task.Hidden) continue;
            _pending[index] = task with { Hidden = true };
            changed = true;
        }
        if (changed) SavePending();
    }

    /// <summary>
    /// Exceptions are caught here because the caller discards the task. Without this, a failure
    /// would go unobserved.
    /// </summary>
    async Task RunClientBoardsInBackgroundAsync(string garment, string[] styles, (string[] Ids, string[] Files) sources, int count, StyleGalleryCard? card, string targetScope)
    {
        try
        {
            await GenerateClientBoardsAsync(garment, sources, count, card, targetScope, styles);
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            Services.Logger.Write("客户端搭配图后台任务失败：" + error);
            if (!_lifetime.IsCancellationRequested)
                Message("搭配图生成失败：" + error.Message, InfoBarSeverity.Error);
        }
    }

    /// <summary>
    /// Each early return shows a message instead of throwing, because the caller ignores the
    /// result.
    /// </summary>
    async Task QueueDirectBoardAsync(string styleId, string[] sources,
        AIVideoStudio.Core.Services.CloudGarmentClient.BoardModelReference? model, int count, StyleGalleryCard? card = null)
    {
        if (_busy) { Message("当前操作正在处理，请稍候。", InfoBarSeverity.Informational); return; }
        if (_demo) { Message("演示模式不能生成搭配图。", InfoBarSeverity.Warning); return; }
        if (_archived) { Message("商品在回收站，不能生成搭配图。", InfoBarSeverity.Warning); return; }
        if (_garment is null) { Message("请先选择商品。", InfoBarSeverity.Warning); return; }
        if (_client is null) { Message("登录已失效，请重新登录后再生成。", InfoBarSeverity.Warning); return; }
        if (string.IsNullOrWhiteSpace(styleId)) { Message("没有可用的风格信息，无法生成搭配图。", InfoBarSeverity.Warning); return; }
        string garment = _garment;
        string targetScope = AIVideoStudio.Core.Services.BoardStyleScope.Normalize(_targetScope);
        (string[] Ids, string[] Files)? clientSources = null;
        bool confirmed = false;
        await RunAsync(async () =>
        {
            // This entry is used only for the confirmation dialog and is not added to _pending
            // here.
#if false // the confirmation written for another shape of PendingRequest; ConfirmBoardAsync (.BatchConfirm) loads the sources and confirms
            var task = new PendingRequest(garment, "BOARD", AsyncGoodJobCatalog.Board.Code, "-",
                ClientBoardJobId(styleId, sources, 0, targetScope), null, DateTimeOffset.UtcNow.ToString("O"),
                "RUNNING", "提交中", null, null, false, styleId, null, 1, ClientBoardOperation(styleId, sources, 0, targetScope), false);
            var loaded = await ClientBoardSourcesAsync(sources);
            clientSources = loaded;
            confirmed = await ConfirmSubmissionAsync(1, _records.Count(x => Text(x, "kind") == "ASSET" && Text(Payload(x), "asset_type") == "PRODUCT_SOURCE"), $"搭配-{GarmentStyleOptions.NameFor(styleId)}", task, model);
#endif
            (confirmed, clientSources) = await ConfirmBoardAsync(garment, sources, count, model);
            if (confirmed)
            {
                // After confirmation it waits for the submission gate, so back-to-back
                // confirmations do not submit at once.
                bool held = await _lifetime.Token.WaitHandle.WaitOneAsync(SubmissionGateDelay());
                if (held) throw new OperationCanceledException(_lifetime.Token);
            }
        });
        if (!confirmed || clientSources is null || _lifetime.IsCancellationRequested) return;
        Message("正在生成搭配图…可以切页或继续浏览其他商品，完成后会自动出现在右侧搭配列表。", InfoBarSeverity.Informational);
        // Started without awaiting, so RunAsync's busy state is released and the user can keep
        // browsing. The background task reports its own errors.
        _ = RunClientBoardsInBackgroundAsync(garment, [styleId], clientSources.Value, count, card, targetScope);
    }
    async void GenerateClick(object sender, RoutedEventArgs e)
    {
        var selected = SelectedBoardStyles();
        if (selected.Length == 0) { Message("请先选择至少一个风格，再生成搭配图。", InfoBarSeverity.Warning); return; }
        if (_busy) { Message("当前操作正在处理，请稍候。", InfoBarSeverity.Informational); return; }
        if (_demo) { Message("演示模式不能生成搭配图。", InfoBarSeverity.Warning); return; }
        if (_archived) { Message("商品在回收站，不能生成搭配图。", InfoBarSeverity.Warning); return; }
        if (_garment is null) { Message("请先选择商品。", InfoBarSeverity.Warning); return; }
        if (_client is null) { Message("登录已失效，请重新登录后再生成。", InfoBarSeverity.Warning); return; }
        string garment = _garment;
        int count = OutfitCount;
        int total = selected.Length * count;
        var model = SelectedStylingModel;
        string targetScope = AIVideoStudio.Core.Services.BoardStyleScope.Normalize(_targetScope);
        StyleGalleryCard? card = null;
        (string[] Ids, string[] Files)? clientSources = null;
        bool confirmed = false;
        await RunAsync(async () =>
        {
            // The random job id makes this entry a one-off placeholder for the total confirmation,
            // not a resumable job.
#if false // the confirmation written for another shape of PendingRequest; ConfirmStylesAsync (.BatchConfirm) loads the sources and confirms
            var task = new PendingRequest(garment, "BOARD", AsyncGoodJobCatalog.Board.Code, "-",
                "main_" + Guid.NewGuid().ToString("N"), null, DateTimeOffset.UtcNow.ToString("O"),
                "INQUIRING", "提交中", null, null, false, "STYLE", null, 0);
            var loaded = await ClientBoardSourcesAsync();
            clientSources = loaded;
            // Points charged are selected.Length × StyleBoardPoints, which is separate from the
            // per-image total passed alongside.
            confirmed = await ConfirmTotalSubmissionAsync(total, selected.Length * CloudPolicy.StyleBoardPoints, task, model);
#endif
            (confirmed, clientSources) = await ConfirmStylesAsync(garment, selected, count, total, model);
            if (confirmed)
            {
                bool held = await _lifetime.Token.WaitHandle.WaitOneAsync(SubmissionGateDelay());
                if (held) throw new OperationCanceledException(_lifetime.Token);
            }
        });
        if (!confirmed || clientSources is null || _lifetime.IsCancellationRequested) return;
        if (CatalogPaired)
        {
            // A pair is made in the cloud, which wears the chosen companion's photos with the product's.
            await RunSubmissionAsync(async () =>
            {
                var (target, companions) = await SelectCatalogCompanionsAsync();
                var requests = selected.SelectMany(style => Enumerable.Range(1, count).Select(index => new PendingRequest(garment, "BOARD", Guid.NewGuid().ToString(),
                    target, 1, style, VariantIndex: index, VariantCount: count, Companions: companions, ModelReference: model))).ToArray();
                _pending.AddRange(requests);
                SavePending();
                await SubmitBoardBatchAsync(requests);
            });
            return;
        }
        Message("正在生成搭配图…可以切页或继续浏览其他商品，完成后会自动出现在右侧搭配列表。", InfoBarSeverity.Informational);
        _ = RunClientBoardsInBackgroundAsync(garment, selected, clientSources.Value, count, card, targetScope);
    }
}
