/*
 * Runs paid detail-page work for product rows in three ways: identification (analysis only),
 * supplementing missing materials and then continuing to generation, and full generation. Each
 * entry point first checks `_busy` and the current account. It then stops any background quote
 * preparation, sets `_busy`, and gets quotes for rows that lack them. Nothing is submitted until
 * `ConfirmPaidRunAsync` approves the run. `RunAutomaticWorkAsync` splits items across up to six
 * parallel batch coordinators and puts the results back in input order. Each `finally` block
 * clears `_busy` and may restart quoting for rows that are still unprepared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    async Task IdentifyProductsAsync(IReadOnlyList<ProductState> products)
    {
        if (_busy || !CanUseCurrentAccount()) return;

        // Keeps only rows that are still on the page, use a detail template and have complete
        // input; rows outside `_products` are dropped without any message.
        ProductState[] selected = products.Where(product =>
            _products.Contains(product) && IsDetailTemplateId(product.TemplateId)
            && product.Input?.IsComplete == true).ToArray();
        if (selected.Length == 0)
        {
            PageStatus.Text = "选中行没有读取完整的 YEP 商品资料。";
            return;
        }
        // Background quoting is stopped here so it does not run beside this flow; it is restarted
        // in `finally` once a run has begun.
        if (_quotePreparing) CancelQuotePreparation();

        _busy = true;
        UpdateActions();
        // Set only after the user confirms, so cancelling at the confirmation step does not
        // restart quoting for the other rows.
        bool runStarted = false;
        try
        {
            // 识别与生成使用同一个已准备 Recipe 汇总分析成本；确认前绝不发 analyze。
            ProductState[] unprepared = selected.Where(product =>
                product.Preparation == null && product.QuoteError == null).ToArray();
            if (unprepared.Length > 0)
                await BeginQuotePreparationAsync(unprepared, "正在获取识别报价…");
            // Quoting can take a while, and the account may change or rows may be removed during
            // it, so both are checked again before the cost dialog.
            if (!CanUseCurrentAccount() || selected.Any(product => !_products.Contains(product))) return;
            if (!await ConfirmPaidRunAsync(selected, false, analysisOnly: true))
            {
                PageStatus.Text = "已取消识别，没有提交分析或扣费。";
                return;
            }
            runStarted = true;
            StartRunProgress(selected.Length);
            // Each item carries the row's prepared plan and quote when it has them. The analysis
            // account scope falls back to `AnalysisAccountScopeOrEmpty()` when the row has no
            // preparation.
            DetailProductionAutomaticWorkItem[] items = selected.Select(product =>
                new DetailProductionAutomaticWorkItem(
                    product.TaskName,
                    product.Work,
                    OutputDirectoryFor(product.Folder),
                    product.TemplateId,
                    product.AccountScope,
                    product.Preparation?.Quote.AccountScope ?? AnalysisAccountScopeOrEmpty(),
                    product.Input,
                    product.Preparation?.Plan,
                    product.Preparation?.Quote,
                    TemplateFor(product.TemplateId),
                    null,
                    product.QuoteError,
                    null,
                    true)).ToArray();
            // Keyed case-insensitively by work directory so the callback can find its row.
            // `ToDictionary` throws if two selected rows share a work directory that differs only
            // by case, and the general catch below then reports it.
            Dictionary<string, ProductState> statesByWork = selected.ToDictionary(
                product => product.Work, StringComparer.OrdinalIgnoreCase);
            IReadOnlyList<DetailProductionAutomaticWorkResult> results = await RunAutomaticWorkAsync(
                AnalysisService(),
                items,
                CurrentAccountScope,
                renderAndExportAsync: null,
                _lifetime!.Token,
                progress: ReportProgress,
                analyzeOnly: true,
                factsReadyAsync: async (item, facts, token) =>
                {
                    // The coordinator passes back the item built above, so its `WorkDirectory` is
                    // the row's `Work` key.
                    ProductState state = statesByWork[item.WorkDirectory];
                    DetailProductionFolderInput input = item.Input
                        ?? throw new InvalidOperationException("商品资料已丢失。");
                    // Facts are saved to disk before the row is updated. Storing the input
                    // fingerprint lets `HasUsableManualFacts` accept these facts until the input
                    // changes.
                    await DetailProductionFactsStore.SaveAsync(state.FactsPath, input, facts, token);
                    state.Facts = facts;
                    state.FactsInputFingerprint = input.Fingerprint;
                    try
                    {
                        // A template or data validation failure becomes a single "validation"
                        // requirement instead of failing the item, so the row still shows a to-do
                        // entry.
                        state.MissingRequirements = DetailProductionAutomaticRecipeBuilder.FindMissingRequiredInformation(
                            item.Template ?? TemplateFor(item.TemplateId), input, facts);
                    }
                    catch (Exception ex) when (ex is InvalidOperationException or InvalidDataException)
                    {
                        state.MissingRequirements = [new DetailProductionAutomaticMissingRequirement(
                            "validation", "资料校验失败", ex.Message + "；请点「手动补齐」核对图片角色和字段，或补充资料后重新识别。")];
                    }
                    state.RefreshCard();
                });

            // Results are matched to rows by work directory rather than by position, because the
            // merged results can be shorter than `selected`.
            foreach (DetailProductionAutomaticWorkResult result in results)
            {
                ProductState? state = selected.FirstOrDefault(product =>
                    string.Equals(product.Work, result.WorkDirectory, StringComparison.OrdinalIgnoreCase));
                if (state is null) continue;
                if (result.Succeeded)
                {
                    state.LastRunFailed = false;
                    state.Status.Text = result.MissingRequirements.Count > 0
                        ? $"识别完成，待补充 {result.MissingRequirements.Count} 项；请按下方清单处理"
                        : "资料已识别；请核对卖点和字段后再生成详情。";
                    state.RefreshVisuals();
                    SetRowProgress(state, "识别完成", true);
                }
                else
                {
                    state.LastRunFailed = true;
                    state.Status.Text =
                        "识别失败：" + result.Error
                        + "。可点行内「识别资料 / 重新识别」重新确认分析费后重跑；如顶部出现待处理记录，先点「处理待结算记录」。";
                    state.RefreshVisuals();
                    SetRowProgress(state, "失败", false);
                }
            }

            int ok = results.Count(result => result.Succeeded);
            PageStatus.Text = $"识别完成 {ok}/{selected.Length} 款；没有生成详情。请核对卖点后点「生成详情」。";
            EndRunProgress($"识别结束：完成 {ok}/{selected.Length} · 已用 {_runWatch.Elapsed.TotalSeconds:F0} 秒");
            // With exactly one successful row, `_busy` is cleared before the facts editor is
            // awaited so the page is not held busy during editing; `finally` clears it again
            // without harm.
            if (selected.Length == 1 && ok == 1)
            {
                _busy = false;
                UpdateActions();
                await EditFactsAsync(selected[0], true, false);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported without undoing anything; usage records that have already
            // started are kept.
            PageStatus.Text = "识别流程已停止；已开始的usage记录保留，可续原记录。";
        }
        catch (Exception ex)
        {
            PageStatus.Text = "识别未完成：" + ex.Message;
            Logger.Write("详情识别资料失败：" + ex.GetType().Name + " " + ex.Message);
        }
        finally
        {
            // Progress is closed here only when an early return or an exception left it running.
            if (_runWatch.IsRunning) EndRunProgress("本轮已停止");
            _busy = false;
            UpdateActions();
            RefreshPendingButton();
            if (runStarted)
                RefreshQuotesForUnpreparedProducts("其他YEP行正在获取分析报价…");
        }
    }

    /// <summary>
    /// Works only on a row that still has missing requirements. After files are picked, it imports
    /// them, re-reads the input and compares fingerprints. Only a changed, complete input goes on
    /// to quoting, confirmation and generation of this single row.
    /// </summary>
    async Task SupplementAndContinueAsync(ProductState state)
    {
        if (_busy || !CanUseCurrentAccount() || !_products.Contains(state)
            || !IsDetailTemplateId(state.TemplateId) || state.MissingRequirements.Count == 0) return;
        if (_quotePreparing) CancelQuotePreparation();
        _busy = true;
        UpdateActions();
        // Captured before the import so the code can tell whether the new files actually changed
        // the product input.
        string? previousFingerprint = state.Input?.Fingerprint;
        PageStatus.Text = "选择补充资料后将自动重新分析并生成，按本款最新报价计费；取消不会调用模型。";
        state.Status.Text = "选择补充图片或文档后自动重新分析并生成，解析按本款最新报价计费。";
        try
        {
            PickedFiles picked = await FilePickerHelpers.PickDetailMaterialsCheckedAsync(App.MainWindowHandle);
            // The page lifetime may end while the file dialog is open, so cancellation is checked
            // as soon as it closes.
            _lifetime!.Token.ThrowIfCancellationRequested();
            if (!CanUseCurrentAccount() || !_products.Contains(state)) return;
            if (picked.Problems.Count > 0)
            {
                string issue = string.Join("；", picked.Problems);
                state.Status.Text = "补充资料未导入：" + issue;
                PageStatus.Text = "未续做，也没有调用模型。请重新选择可读取的本机图片或文档。";
                return;
            }
            // No problems and no paths means the picker was dismissed, so the row stays waiting
            // and no model is called.
            if (picked.Paths.Count == 0)
            {
                state.Status.Text = FormatWaitingStatus(state, "待补充（已取消，没有调用模型）");
                return;
            }
            await DetailProductionSupplementalStore.ImportAsync(
                picked.Paths, state.SupplementalDirectory, _lifetime.Token);
            if (!CanUseCurrentAccount() || !_products.Contains(state)) return;
            DetailProductionFolderInput input = await ReadProductInputAsync(
                state, _lifetime.Token);
            state.Input = input;
            state.ScanError = input.IsComplete ? null : string.Join("；", input.Problems);
            if (!string.Equals(previousFingerprint, input.Fingerprint, StringComparison.Ordinal))
            {
                // Stored facts are read again for the new input, first from the current path and
                // then from the legacy path. The fingerprint is cleared when neither file exists.
                // Old requirements and preparation are dropped because they describe the previous
                // input.
                state.Facts = WithFolderNameFallback(
                    await DetailProductionFactsStore.ReadAsync(
                        state.FactsPath, input, _lifetime.Token)
                    ?? await DetailProductionFactsStore.ReadAsync(
                        state.LegacyFactsPath, input, _lifetime.Token), input);
                state.FactsInputFingerprint = state.Facts is null ? null : input.Fingerprint;
                state.MissingRequirements = [];
                state.ClearPreparation("补充资料已加入，正在获取最新分析报价…");
            }
            // Incomplete input stops the flow before any quote or model call.
            if (!input.IsComplete)
            {
                state.RefreshCard();
                state.Status.Text = "补充资料读取不完整，未调用模型："
                    + string.Join("；", input.Problems);
                PageStatus.Text = state.Status.Text;
                return;
            }
            // An unchanged fingerprint means the import added nothing that affects the input, so
            // the earlier preparation and requirements are kept.
            if (string.Equals(previousFingerprint, input.Fingerprint, StringComparison.Ordinal))
            {
                state.RefreshCard();
                state.Status.Text = FormatWaitingStatus(
                    state, "没有检测到新资料，仍待补充；未调用模型");
                PageStatus.Text = state.Status.Text;
                return;
            }

            state.RefreshCard();
            await BeginQuotePreparationAsync(
                new[] { state }, "补充资料已加入，正在获取最新分析报价…");
            if (!CanUseCurrentAccount() || !_products.Contains(state)) return;
            // No preparation after quoting means the quote failed or is not ready yet;
            // `QuoteError` is shown when it exists.
            if (state.Preparation is null)
            {
                state.Status.Text = "尚未续做："
                    + (state.QuoteError ?? "本款最新分析报价尚未就绪。");
                PageStatus.Text = state.Status.Text;
                return;
            }
            if (!await ConfirmPaidRunAsync(new[] { state }, false))
            {
                state.Status.Text = FormatWaitingStatus(
                    state, "补充资料已导入，但未确认生成；没有调用模型");
                PageStatus.Text = "已取消生成，没有提交分析或扣费。";
                return;
            }
            // `RunProductsWhileBusyAsync` is called because `_busy` is already held;
            // `RunProductsAsync` would return at once on `_busy`.
            await RunProductsWhileBusyAsync(
                new[] { state }, false, true);
        }
        catch (OperationCanceledException)
        {
            state.Status.Text = FormatWaitingStatus(
                state, "补充流程已停止；没有自动重试");
            PageStatus.Text = "补充流程已停止。";
        }
        catch (Exception ex)
        {
            state.Status.Text = "补充未完成：" + ex.Message;
            PageStatus.Text = state.Status.Text;
            Logger.Write(
                "详情补充资料导入或续做失败："
                + ex.GetType().Name + " " + ex.Message);
        }
        finally
        {
            // Unlike the other entry points, this one restarts quoting for other rows even when no
            // run started.
            _busy = false;
            UpdateActions();
            RefreshPendingButton();
            RefreshQuotesForUnpreparedProducts("其他YEP行正在获取分析报价…");
        }
    }

    /// <summary>
    /// Asks for confirmation before quoting, then quotes any unprepared detail rows and runs
    /// generation. After `_busy` is released, it opens the facts editor for the first row that
    /// reports a `detail_count` or `look_count` requirement.
    /// </summary>
    async Task RunProductsAsync(IReadOnlyList<ProductState> products,
        bool standaloneBlank = false, bool includeMainImages = true)
    {
        if (_busy || !CanUseCurrentAccount()
            || products.Any(product => !_products.Contains(product))) return;
        if (_quotePreparing) CancelQuotePreparation();
        _busy = true;
        UpdateActions();
        bool runStarted = false;
        ProductState? overLimitAfterRun = null;
        try
        {
            if (!await ConfirmPaidRunAsync(products, standaloneBlank))
            {
                PageStatus.Text = "已取消生成，没有提交分析或扣费。";
                return;
            }
            runStarted = true;
            // A standalone blank run counts as one unit. `Math.Max` keeps the total at least 1
            // even for an empty product list.
            StartRunProgress(Math.Max(1, standaloneBlank ? 1 : products.Count));
            ProductState[] unprepared = products.Where(product =>
                IsDetailTemplateId(product.TemplateId)
                && product.Preparation is null
                && product.QuoteError is null).ToArray();
            if (unprepared.Length > 0)
                await BeginQuotePreparationAsync(unprepared,
                    "正在为本次处理的YEP商品获取分析报价…");
            // Checked again after quoting, because the account or the row list may have changed
            // while it ran.
            if (!CanUseCurrentAccount() || products.Any(product => !_products.Contains(product)))
                return;
            await RunProductsWhileBusyAsync(products, standaloneBlank, includeMainImages);
            overLimitAfterRun = products.FirstOrDefault(product =>
                product.Facts is not null
                && product.MissingRequirements.Any(item => item.Key is "detail_count" or "look_count"));
        }
        catch (OperationCanceledException)
        {
            PageStatus.Text = "生成流程已停止；已开始的usage记录保留，可续原记录。";
        }
        catch (Exception recognition)
        {
            PageStatus.Text = recognition.Message;
            Logger.Write("详情自动生成入口失败：" + recognition.GetType().Name + " " + recognition.Message);
        }
        finally
        {
            if (_runWatch.IsRunning) EndRunProgress("本轮已停止");
            _busy = false;
            UpdateActions();
            RefreshPendingButton();
            if (runStarted)
                RefreshQuotesForUnpreparedProducts("其他YEP行正在获取分析报价…");
        }
        // Outside `try`/`finally` so the editor opens only after `_busy` is cleared, and only if
        // the row is still on the page.
        if (overLimitAfterRun is not null && _products.Contains(overLimitAfterRun))
            await EditFactsAsync(overLimitAfterRun, false, false);
    }

    /// <summary>
    /// Facts are usable only when they were recorded against the exact current input fingerprint
    /// (ordinal). Facts recorded for an earlier input are rejected.
    /// </summary>
    static bool HasUsableManualFacts(ProductState product) =>
        product.Facts is not null && product.Input?.IsComplete == true
        && string.Equals(
            product.FactsInputFingerprint,
            product.Input.Fingerprint,
            StringComparison.Ordinal);

    /// <summary>
    /// Splits on CR and LF, trimming lines and dropping empty ones. For example, " \r\n a " leaves
    /// ["a"] and returns true, while text made only of whitespace and newlines returns false.
    /// </summary>
    static bool HasSellingPoints(DetailProductionFacts? facts) =>
        facts is not null && facts.Field("selling_points")
            .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(line => line.Length > 0);

    async Task<IReadOnlyList<DetailProductionAutomaticWorkResult>> RunAutomaticWorkAsync(
        DetailProductionAnalysisService analysisService,
        IReadOnlyList<DetailProductionAutomaticWorkItem> items,
        Func<string> currentUserAccountScope,
        Func<DetailProductionAutomaticWorkItem, DetailProductionFacts, CancellationToken, Task>? renderAndExportAsync,
        CancellationToken token,
        Action<DetailProductionBatchProgress>? progress = null,
        bool analyzeOnly = false,
        Func<DetailProductionAutomaticWorkItem, DetailProductionFacts, CancellationToken, Task>? factsReadyAsync = null)
    {
        // The configured concurrency is clamped to 1–6. With 1, or with at most one item, a single
        // coordinator runs everything in order.
        int concurrency = Math.Clamp(Settings.DetailProductionConcurrency, 1, 6);
        if (concurrency <= 1 || items.Count <= 1)
            return await new DetailProductionAutomaticBatchCoordinator().RunAsync(
                analysisService, items, currentUserAccountScope, renderAndExportAsync,
                token, progress, analyzeOnly, factsReadyAsync);

        // Items are dealt round-robin. For example, 5 items with concurrency 3 give groups {0,3},
        // {1,4} and {2}, and each item keeps its original index.
        int groupCount = Math.Min(concurrency, items.Count);
        var groups = Enumerable.Range(0, groupCount)
            .Select(_ => new List<(int Index, DetailProductionAutomaticWorkItem Item)>()).ToArray();
        for (int index = 0; index < items.Count; index++)
            groups[index % groupCount].Add((index, items[index]));
        var results = new DetailProductionAutomaticWorkResult?[items.Count];
        await Task.WhenAll(groups.Select(async group =>
        {
            DetailProductionAutomaticWorkItem[] subset = group.Select(entry => entry.Item).ToArray();
            IReadOnlyList<DetailProductionAutomaticWorkResult> subsetResults =
                await new DetailProductionAutomaticBatchCoordinator().RunAsync(analysisService, subset,
                    currentUserAccountScope, renderAndExportAsync, token, progress is null ? null
                    : progressValue =>
                    {
                        // The coordinator reports a 1-based index within its subset, which is
                        // mapped back to the item's global 1-based position. In group {1,4}, local
                        // index 2 becomes 5 of 5. Out-of-range indices are ignored.
                        int localIndex = progressValue.Index - 1;
                        if (localIndex >= 0 && localIndex < group.Count)
                            progress(new DetailProductionBatchProgress(
                                group[localIndex].Index + 1, items.Count,
                                progressValue.TaskName, progressValue.Stage,
                                progressValue.Fraction, progressValue.Indeterminate));
                    }, analyzeOnly, factsReadyAsync);
            // Subset results are assumed to be in subset order and are written back by original
            // index. Extra results beyond the group size are ignored.
            for (int index = 0; index < subsetResults.Count && index < group.Count; index++)
                results[group[index].Index] = subsetResults[index];
        }));
        // Slots left empty by a coordinator that returned fewer results are dropped. The returned
        // list can therefore be shorter than `items` and not aligned by index, which is why
        // callers match by work directory.
        return results.Where(result => result is not null).Select(result => result!).ToArray();
    }
}
