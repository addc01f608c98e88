/*
 * Runs the generate dialog's server requests. It loads the quote, the brand list and recent jobs,
 * analyzes the first reference image, and submits either a batch with one item per selected brand
 * or a single legacy job. It then polls job status until every job has finished. The busy and
 * batchRunning flags are shared by these methods: Analyze and Generate return early while either
 * is set, and Sync runs after the flags change. Generate needs the analysisId left by a successful
 * Analyze, and polling runs unawaited, clearing batchRunning when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class PrintCenterPage : global::Microsoft.UI.Xaml.Controls.Page
{
    private sealed partial class GenerateDialogState
    {
        /// <summary>
        /// Subscribes and renders synchronously first, then awaits the quote, brands and recent
        /// jobs in that order; the legacy warning is checked only after all three loads have
        /// finished.
        /// </summary>
        async void Load()
        {
            page.XamlRoot.Changed += OnXamlRootChanged;
            WireBridgeApi();
            RenderReferences();
            RenderBrands();
            Sync();
            await LoadQuote();
            await LoadBrands();
            await RefreshRecentAsync();
            if (legacy) SetStatus("当前后台未启用品牌库/参考图分析，已切换为旧版单图模式（不含品牌融合）。", InfoBarSeverity.Warning);
        }

        async Task Analyze()
        {
            // Keeps a second analysis from overlapping an analysis or submission that is still
            // running.
            if (busy || batchRunning) return;
            if (references.Count == 0) { SetStatus("请先上传 1 张参考图。", InfoBarSeverity.Warning); return; }
            busy = true; Sync(); SetStatus("正在分析参考图（¥0.20）…", InfoBarSeverity.Informational);
            try
            {
                // Only the first reference is analyzed, even when more are uploaded.
                var result = await page.Api("analyze", new { paths = new[] { references[0] } });
                // If any step here throws, the catch empties analysisId, so Generate refuses to
                // submit until a new analysis succeeds.
                analysisId = S(result, "analysisId");
                // analysisCent keeps its earlier value, such as the one from the quote, when the
                // response has no parseable cost.
                if (int.TryParse(S(result, "analysisCent"), out var cost)) analysisCent = cost;
                // Only a JSON true literal counts as cached; a missing field, false or the string
                // "true" do not.
                bool cached = result.TryGetProperty("cached", out var flag) && flag.ValueKind == JsonValueKind.True;
                RenderAnalysis(result.TryField("analysis"), cached);
                SetStatus(cached ? "已复用这张图的参考分析。" : "参考图分析完成。", InfoBarSeverity.Success);
            }
            catch (Exception e) { analysisId = ""; SetStatus(e.Message, InfoBarSeverity.Error); }
            finally { busy = false; RenderBrands(); Sync(); }
        }

        async Task Generate()
        {
            if (busy || batchRunning) return;
            // Legacy mode skips the analysis and brand checks entirely.
            if (legacy) { await GenerateLegacy(); return; }
            if (analysisId.Length == 0) { SetStatus("请先分析参考图。", InfoBarSeverity.Warning); return; }
            if (selectedBrands.Count == 0) { SetStatus("请至少选择 1 个品牌。", InfoBarSeverity.Warning); return; }
            if (references.Count == 0) { SetStatus("请上传参考图。", InfoBarSeverity.Warning); return; }
            // A JsonElement that was never assigned is Undefined rather than Object, so this
            // blocks submission until LoadQuote has succeeded.
            if (quote.ValueKind != JsonValueKind.Object) { SetStatus("报价尚未加载。", InfoBarSeverity.Warning); return; }
            if (string.IsNullOrWhiteSpace(name.Text) || string.IsNullOrWhiteSpace(prompt.Text)) { SetStatus("请填写印花名称和描述。", InfoBarSeverity.Warning); return; }
            if (!int.TryParse(S(quote, "price_cent"), out var unitPrice)) { SetStatus("报价缺少生成单价。", InfoBarSeverity.Error); return; }
            // batchRunning stays set after this method returns; PollBatch clears it, or the
            // branches below do when no poll starts.
            busy = true; batchRunning = true; SetStatus($"正在提交 {selectedBrands.Count} 个品牌版本…", InfoBarSeverity.Informational); Sync();
            try
            {
                string[] styles = ["follow", "warp", "handmade", "deconstruct"];
                string[] strengths = ["light", "medium", "deep"];
                // Math.Max maps SelectedIndex -1 (nothing selected) to the first entry, so an
                // empty selection sends "follow" and "light".
                string style = styles[Math.Max(0, deformStyle.SelectedIndex)];
                string strength = strengths[Math.Max(0, deformStrength.SelectedIndex)];
                string batchId = Guid.NewGuid().ToString();
                // Mode index 0 sends "replicate" and any other index sends "innovate"; every brand
                // item shares the same style and strength.
                var data = new
                {
                    batchId,
                    mode = mode.SelectedIndex == 0 ? "replicate" : "innovate",
                    analysisId,
                    references = references.ToArray(),
                    prompt = prompt.Text.Trim(), name = name.Text.Trim(),
                    model = S(quote, "model"), price_cent = unitPrice, size = "2048x2048",
                    items = selectedBrands.Select(id => new { brandId = id, deformStyle = style, deformStrength = strength }).ToArray(),
                    product = new { theme = theme.Text.Trim(), direction = direction.Text.Trim(), craft = craft.Text.Trim() }
                };
                var job = await page.Api("jobs/batch", data);
                var items = A(job, "items"); UpsertJobs(items);
                if (items.Length > 0) _ = ScrollIntoView(recentCard);
                SetStatus($"已提交 {items.Length} 个品牌版本，生成中…", InfoBarSeverity.Success);
                // Items without an id are dropped; if none remain, no poll starts, so batchRunning
                // is cleared right here.
                var ids = items.Select(item => S(item, "id")).Where(id => id.Length > 0).ToArray();
                // The poll is not awaited, so the finally block releases busy while batchRunning
                // stays set until the poll ends.
                if (ids.Length > 0) _ = PollBatch(ids); else batchRunning = false;
            }
            catch (Exception e) { SetStatus(e.Message, InfoBarSeverity.Error); batchRunning = false; }
            finally { busy = false; Sync(); }
        }

        async Task LoadBrands()
        {
            // Without brand access, the current list is rendered without calling the server.
            if (!page._canPrintBrands) { RenderBrands(); return; }
            try
            {
                var result = await page.Api("brands");
                // Replaces the whole brand list rather than merging into it.
                brands = A(result, "items").ToList();
                RenderBrands();
            }
            catch (Exception e) { brandHint.Text = e.Message; SetStatus(e.Message, InfoBarSeverity.Error); Sync(); }
        }

        async Task LoadQuote()
        {
            try
            {
                quote = await page.Api("quote");
                // Seeds analysisCent from the quote; a later Analyze may overwrite it with its own
                // cost.
                if (int.TryParse(S(quote, "analysis_cent"), out var cost)) analysisCent = cost;
                RenderBrands(); Sync();
            }
            catch (Exception e) { SetStatus("报价加载失败：" + e.Message, InfoBarSeverity.Error); }
        }

        async Task PollBatch(string[] ids)
        {
            try
            {
                // At most 80 rounds of 3 seconds each, about four minutes, and the loop stops
                // early once the dialog is closed. A timeout posts no status message, but the
                // finally block still clears batchRunning.
                for (var attempt = 0; attempt < 80 && !closed; attempt++)
                {
                    await Task.Delay(3000);
                    var found = new List<JsonElement>();
                    foreach (var id in ids)
                    {
                        // A failed fetch is swallowed, so that job is missing from found for this
                        // round, and the completion check below cannot pass.
                        try { found.Add(await page.Api("jobs/" + Uri.EscapeDataString(id))); } catch { }
                    }
                    if (found.Count > 0) UpsertJobs(found.ToArray());
                    // Finishes only when every id was fetched and each status is final. For
                    // example, with three jobs where two succeeded and one failed, ok is 2 and the
                    // success message is shown.
                    if (found.Count == ids.Length && found.All(job => S(job, "status") is "succeeded" or "failed"))
                    {
                        int ok = found.Count(job => S(job, "status") == "succeeded");
                        SetStatus(ok > 0 ? $"生成完成：{ok} 个成功。点结果的「使用」放到衣服上。" : "生成失败，请查看结果或重试。", ok > 0 ? InfoBarSeverity.Success : InfoBarSeverity.Error);
                        _ = ScrollIntoView(recentCard); break;
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { SetStatus("生成查询失败：" + e.Message, InfoBarSeverity.Error); }
            finally { batchRunning = false; if (!closed) Sync(); }
        }

        /// <summary>
        /// Sends one job to "jobs" without analysis, brands, mode or deform settings, then reuses
        /// PollBatch with a single id.
        /// </summary>
        async Task GenerateLegacy()
        {
            if (references.Count == 0) { SetStatus("请上传参考图。", InfoBarSeverity.Warning); return; }
            if (quote.ValueKind != JsonValueKind.Object) { SetStatus("报价尚未加载。", InfoBarSeverity.Warning); return; }
            if (string.IsNullOrWhiteSpace(name.Text) || string.IsNullOrWhiteSpace(prompt.Text)) { SetStatus("请填写印花名称和描述。", InfoBarSeverity.Warning); return; }
            if (!int.TryParse(S(quote, "price_cent"), out var unitPrice)) { SetStatus("报价缺少生成单价。", InfoBarSeverity.Error); return; }
            busy = true; batchRunning = true; SetStatus("正在提交旧版单图生成…", InfoBarSeverity.Informational); Sync();
            try
            {
                var data = new
                {
                    batchId = Guid.NewGuid().ToString(),
                    references = references.ToArray(),
                    prompt = prompt.Text.Trim(), name = name.Text.Trim(),
                    model = S(quote, "model"), price_cent = unitPrice, size = "2048x2048",
                    product = new { theme = theme.Text.Trim(), direction = direction.Text.Trim(), craft = craft.Text.Trim() }
                };
                var job = await page.Api("jobs", data); UpsertJobs(new[] { job });
                _ = ScrollIntoView(recentCard);
                SetStatus("已按旧版单图模式提交（后台未启用品牌库/分析，本次不含品牌融合）。", InfoBarSeverity.Success);
                // Mirrors the batch path: without an id no poll starts, so batchRunning is cleared
                // here.
                var id = S(job, "id"); if (id.Length > 0) _ = PollBatch(new[] { id }); else batchRunning = false;
            }
            catch (Exception e) { SetStatus(e.Message, InfoBarSeverity.Error); batchRunning = false; }
            finally { busy = false; Sync(); }
        }
    }
}
