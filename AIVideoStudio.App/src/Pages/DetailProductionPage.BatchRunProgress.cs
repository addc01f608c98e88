/*
 * Runs a batch of detail-page products and reports its progress on the page, and also drives the
 * billing-record recovery button and the select-all checkbox. RunProductsWhileBusyAsync first
 * freezes each product's template, account scope, input and any reusable facts into work items. It
 * then passes those items and a per-item render callback to RunAutomaticWorkAsync. Afterwards it
 * maps each result back to its product row. Progress from the run reaches ReportProgress, which
 * posts to the UI thread and shares _runWatch and _runStage with StartRunProgress, EndRunProgress
 * and UpdateRunElapsed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class DetailProductionPage : Page
{
    private async Task RunProductsWhileBusyAsync(
        IReadOnlyList<ProductState> products,
        bool standaloneBlank = false,
        bool includeMainImages = false)
    {
        // The account scope is read once here, so a standalone blank item keeps the scope that was
        // active when the run started.
        var automaticAccountScope = _accountScope;
        var items = new List<DetailProductionAutomaticWorkItem>();
        // A standalone blank run ignores the products list and queues one item that writes into a
        // fixed folder under the product output root. Every template, input and facts slot is null
        // for it.
        if (standaloneBlank)
        {
            var blankDir = Path.Combine(DetailProductionPage.ProductOutputRoot(), "详情制作", "空白详情");
            items.Add(new DetailProductionAutomaticWorkItem(
                "空白详情",
                blankDir,
                blankDir,
                "blank-detail-v1",
                automaticAccountScope,
                AnalysisAccountScopeOrEmpty(),
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                false));
        }
        else
        {
            foreach (var product in products)
            {
                // Blank products skip template lookup and fact reuse; their preparation error is
                // forced to null further down.
                var isBlank = product.TemplateId == "blank-detail-v1";
                var selectedTemplate = isBlank ? null : TemplateFor(product.TemplateId);
                var preparation = product.Preparation;
                // Stored facts count as current only for a complete input whose fingerprint
                // matches, by ordinal comparison, the fingerprint the facts were made from.
                // Editing the input therefore makes old facts stale.
                var hasCurrentFacts = !isBlank && product.Facts != null && product.Input != null &&
                                      product.Input.IsComplete && string.Equals(product.FactsInputFingerprint, product.Input.Fingerprint, StringComparison.Ordinal);
                var needsAnalysis = hasCurrentFacts && preparation == null;
                // Example: if a preparation exists, the template requires selling points and the
                // facts have none, the facts are unusable. PriorFacts is then null, the error
                // falls back to QuoteError, and the last flag is true because the facts are
                // current but unusable. If no preparation exists, current facts are always reused.
                var factsAreUsable = hasCurrentFacts && (needsAnalysis ||
                    selectedTemplate == null || !selectedTemplate.RequiresSellingPoints || HasSellingPoints(product.Facts!));
                items.Add(new DetailProductionAutomaticWorkItem(
                    product.TaskName,
                    product.Work,
                    DetailProductionPage.OutputDirectoryFor(product.Folder),
                    product.TemplateId,
                    product.AccountScope,
                    preparation?.Quote.AccountScope ?? AnalysisAccountScopeOrEmpty(),
                    product.Input,
                    preparation?.Plan,
                    preparation?.Quote,
                    selectedTemplate,
                    factsAreUsable ? product.Facts : null,
                    isBlank ? null : factsAreUsable ? null : product.QuoteError ?? (preparation == null ? "分析报价尚未就绪。" : null),
                    factsAreUsable ? product.FactsInputFingerprint : null,
                    hasCurrentFacts && !factsAreUsable));
            }
        }

        // The row's template, account and input were captured into the work items above, so edits
        // made while the run is going do not reach this batch.
        PageStatus.Text = "正在逐款生成；模板、账号和输入已冻结。";
        UpdateActions();
        // The analysis service is needed only if some item uses an analysis template or a private
        // template, has no preparation error and has no reusable facts. An existing _analysis also
        // causes it to be fetched.
        var needsAnalysisService = items.Any(item => (DetailProductionTemplateCatalog.IsAnalysisTemplate(item.TemplateId) || (item.Template?.IsPrivate ?? false)) && item.PreparationError == null && item.PriorFacts == null);
        var analysisForRun = needsAnalysisService || _analysis != null ? AnalysisService() : null;
        if (needsAnalysisService && analysisForRun == null)
        {
            throw new InvalidOperationException("模型分析服务不可用。");
        }
        // ToDictionary throws if two products share a Work path that differs only in letter case.
        // This lookup is used to route each callback back to its row.
        var statesByWork = products.ToDictionary(product => product.Work, StringComparer.OrdinalIgnoreCase);
        // Each non-blank product gets a fresh layout job id for this run only; the id is later
        // authorized, settled or voided.
        var layoutJobs = products.Where(product => product.TemplateId != "blank-detail-v1").ToDictionary(
            product => product.Work,
            _ => "detail-local-" + Guid.NewGuid().ToString("N") + "-layout",
            StringComparer.OrdinalIgnoreCase);
        var results = await RunAutomaticWorkAsync(
            analysisForRun!,
            items,
            CurrentAccountScope,
            async (item, facts, token) =>
            {
                var destination = item.OutputDirectory;
                // A blank item loads the bundled blank template once and caches it in
                // _blankTemplate. The export runs on a worker thread, and the callback returns
                // without any analysis or layout billing.
                if (item.TemplateId == "blank-detail-v1")
                {
                    var blankTemplate = _blankTemplate ??= DetailProductionBlankTemplateCatalog.LoadBundled(Path.Combine(AppContext.BaseDirectory, "Assets", "DetailProductionTemplates", "blank-detail-v1"));
                    var blank = await Task.Run(() => DetailProductionBlankExporter.Export(blankTemplate, destination, token), token);
                    // A standalone blank item's folder is not any product's Work path, so its
                    // result goes to the page status instead of a row.
                    if (statesByWork.TryGetValue(item.WorkDirectory, out var blankState))
                    {
                        blankState.OutputDirectory = blank.OutputDirectory;
                        blankState.ArchivePath = blank.Archive;
                        blankState.Status.Text = "空白详情已导出。";
                        blankState.Output.Text = "空白详情成品已导出。";
                        blankState.OpenFolderButton.IsEnabled = true;
                    }
                    else
                    {
                        PageStatus.Text = "空白详情已导出：" + blank.OutputDirectory;
                    }
                    return;
                }

                var state = statesByWork[item.WorkDirectory];
                // Non-blank items must arrive with input and accepted facts; if either is missing,
                // the exception fails this item in RunAutomaticWorkAsync.
                var input = item.Input ?? throw new InvalidOperationException("商品资料已丢失。");
                var acceptedFacts = facts ?? throw new InvalidOperationException("自动分析结果缺失。");
                // The accepted facts and their input fingerprint are stored and saved before
                // layout starts, so a later render or export failure does not lose them.
                state.Facts = acceptedFacts;
                state.FactsInputFingerprint = input.Fingerprint;
                await DetailProductionFactsStore.SaveAsync(state.FactsPath, input, acceptedFacts, token);
                var layoutJob = layoutJobs.GetValueOrDefault(item.WorkDirectory);
                long? layoutUsage = null;
                var supportsMain = item.Template?.SupportsMainImages ?? false;
                LocalDetailOutputResult output;
                try
                {
                    // Layout is authorized before rendering. The usage value is cleared only after
                    // SettleLayoutAsync returns, so any throw before that point, including from
                    // settling itself, voids the held usage in the catch block.
                    if (layoutJob != null)
                    {
                        layoutUsage = await AuthorizeLayoutAsync(layoutJob, token);
                    }
                    var recipe = DetailProductionAutomaticRecipeBuilder.Build(
                        item.Template ?? TemplateFor(item.TemplateId),
                        input,
                        acceptedFacts);
                    // Images are keyed by ImageId with ordinal comparison, so two images with the
                    // same id make ToDictionary throw.
                    var images = input.Images.ToDictionary(image => image.ImageId, image => image.ForLayout(), StringComparer.Ordinal);
                    state.Status.Text = "资料已通过来源与覆盖校验，正在本机套板并导出…";
                    // A custom logo is used only when the configured file exists on disk;
                    // otherwise the renderer receives null.
                    var safeLogoCustom = File.Exists(_mediaSettings.LogoPath) ? _mediaSettings.LogoPath : null;
                    // A footer slice is rendered only for templates that support main images and
                    // only when footer text is set.
                    var footerSlice = supportsMain && !string.IsNullOrWhiteSpace(_mediaSettings.FooterText)
                        ? DetailProductionFooterRenderer.Render(_mediaSettings.FooterText, state.Work, safeLogoCustom)
                        : null;
                    // Private templates render from their own directory, with the root taken from
                    // the item's user account scope. Other templates pass null for both values.
                    var privateDir = item.Template?.IsPrivate == true ? item.Template.TemplateDirectory : null;
                    var privateRoot = privateDir == null ? null : PrivateDetailTemplateStore.RootFor(item.UserAccountScope);
                    var renderedHtml = await _renderer.RenderAsync(recipe, images, safeLogoCustom, state.Work, token, footerSlice, privateDir, privateRoot);
                    var rendered = await DetailProductionRenderedOutput.CreateAsync(renderedHtml, state.Work, token);
                    output = await DetailProductionFactsExporter.ExportAsync(rendered, input, acceptedFacts, destination, token, item.TaskName);
                    if (layoutUsage.HasValue)
                    {
                        await SettleLayoutAsync(layoutUsage.Value, token);
                        layoutUsage = null;
                    }
                }
                catch
                {
                    // VoidLayoutAsync receives null when authorization never happened or had
                    // already been settled. The original exception is rethrown so the item counts
                    // as failed.
                    await VoidLayoutAsync(layoutUsage, token);
                    throw;
                }
                // Clearing the missing requirements marks this row as no longer waiting for
                // supplements after a successful export.
                state.MissingRequirements = Array.Empty<DetailProductionAutomaticMissingRequirement>();
                state.LastOutput = output;
                state.OutputDirectory = destination;
                state.ArchivePath = output.Archive;
                state.FactsExportPath = output.FactsPath;
                // Example: a template without main images shows only the slice count. One with 3
                // existing main images shows both counts. One with none points to the separate
                // main-image action.
                state.Output.Text = !supportsMain
                    ? $"详情切片：{output.DetailImages.Count}"
                    : state.MainImages.Count > 0
                        ? $"详情切片：{output.DetailImages.Count}；主图：{state.MainImages.Count}"
                        : $"详情切片：{output.DetailImages.Count}；主图可在「仅生成主图」单独生成";
                state.OpenFolderButton.IsEnabled = true;
                state.Status.Text = supportsMain
                    ? "详情页已完成；可点「预览」查看，或用「仅生成主图」加自定义 Logo。"
                    : "详情页已完成；可点「预览」查看或打开成品文件夹。";
                // Main-image failures are caught and logged here, so the finished detail page
                // still counts as a success and only the row status reports the failure.
                if (includeMainImages && supportsMain)
                {
                    try
                    {
                        await ComposeMainImagesCoreAsync(state);
                    }
                    catch (Exception ex)
                    {
                        Services.Logger.Write("详情页主图制作失败：" + ex);
                        state.Status.Text = "详情页已完成；主图生成失败：" + ex.Message;
                    }
                }
                UpdateActions();
            },
            _lifetime.Token,
            ReportProgress);

        // Results are matched back to rows by Work path, ignoring case. Results with no matching
        // product, such as a standalone blank run, change no row.
        using (var enumerator = results.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                var result = enumerator.Current;
                var state = products.FirstOrDefault(product => string.Equals(product.Work, result.WorkDirectory, StringComparison.OrdinalIgnoreCase));
                // A supplement result takes the returned facts, stamped with the current input
                // fingerprint. It saves them when both exist and keeps any earlier finished
                // output.
                if (result.NeedsSupplement && state != null)
                {
                    state.Facts = result.Facts;
                    state.FactsInputFingerprint = state.Input?.Fingerprint;
                    state.MissingRequirements = result.MissingRequirements;
                    if (state.Input != null && state.Facts != null)
                    {
                        await DetailProductionFactsStore.SaveAsync(state.FactsPath, state.Input, state.Facts, _lifetime.Token);
                    }
                    state.Status.Text = FormatWaitingStatus(state, "待补充") + "。点「处理超限」选择自动保留或手动修改；只改图片角色不会重新分析，也不会重复收分析费。";
                    if (state.LastOutput != null)
                    {
                        state.Output.Text = "本次仍待补充；上次成品已保留。";
                    }
                    state.LastRunFailed = false;
                    state.RefreshVisuals();
                    SetRowProgress(state, "待补充", complete: true);
                    UpdateActions();
                }
                else if (!result.Succeeded && state != null)
                {
                    state.LastRunFailed = true;
                    // The error text is matched against fixed substrings to choose between two
                    // hints. One says local layout can be retried for free or overflow handled;
                    // the other says to re-run recognition or clear pending billing records.
                    var layoutFailure = result.Error.Contains("本机排版", StringComparison.Ordinal) ||
                                         result.Error.Contains("YEP", StringComparison.Ordinal) || result.Error.Contains("卖点", StringComparison.Ordinal) || result.Error.Contains("细节", StringComparison.Ordinal) || result.Error.Contains("搭配", StringComparison.Ordinal);
                    state.Status.Text = layoutFailure
                        ? "本款未完成：" + result.Error + "。本机排版可以免费重试；若提示细节/搭配超限，点「处理超限」选择自动保留或手动修改，不需要补新图。"
                        : "本款未完成：" + result.Error + "。可点行内「识别资料 / 重新识别」重新确认分析费后重跑；如顶部出现待处理记录，先点「处理待结算记录」。";
                    state.RefreshVisuals();
                    SetRowProgress(state, "失败", complete: false);
                }
                else if (result.Succeeded && state != null)
                {
                    state.LastRunFailed = false;
                    state.RefreshVisuals();
                    SetRowProgress(state, "完成", complete: true);
                }
            }
        }
        // Example: with 5 results, 2 succeeded and 1 needing supplements, the failure count is 5 -
        // 2 - 1 = 2. Any result that is neither counts as failed.
        int ok = results.Count(result => result.Succeeded);
        int needsSupplement = results.Count(result => result.NeedsSupplement);
        int bad = results.Count - ok - needsSupplement;
        PageStatus.Text = $"本轮完成 {ok} 款，待补充 {needsSupplement} 款，失败 {bad} 款。";
        EndRunProgress($"本轮结束：完成 {ok}，待补充 {needsSupplement}，失败 {bad} · 已用 {_runWatch.Elapsed.TotalSeconds:F0} 秒");
    }

    // ---- Run progress (batch + per-row) ----

    private void StartRunProgress(int total)
    {
        // Restarting the stopwatch and timer makes _runWatch.IsRunning true, which ReportProgress
        // and UpdateRunElapsed require before they change anything.
        _runStage = "获取分析报价";
        _runWatch.Restart();
        _runTimer.Start();
        ProgressArea.Visibility = Visibility.Visible;
        BatchProgress.Visibility = Visibility.Visible;
        BatchProgress.IsIndeterminate = true;
        BatchProgress.Value = 0;
        BatchProgressText.Text = "获取分析报价…";
        // All failure flags and row bars are reset at the start, so rows left over from an earlier
        // run do not show stale progress.
        foreach (var product in _products)
        {
            product.LastRunFailed = false;
            if (product.RowProgress != null && product.RowStage != null)
            {
                product.RowProgress.Visibility = Visibility.Collapsed;
                product.RowStage.Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// An empty or whitespace text leaves the last progress message in place. Stopping the watch
    /// blocks any late ReportProgress or UpdateRunElapsed call from overwriting it.
    /// </summary>
    private void EndRunProgress(string text)
    {
        _runTimer.Stop();
        _runWatch.Stop();
        BatchProgress.IsIndeterminate = false;
        BatchProgress.Value = 1;
        BatchProgress.Visibility = Visibility.Collapsed;
        if (!string.IsNullOrWhiteSpace(text))
        {
            BatchProgressText.Text = text;
        }
    }

    private void UpdateRunElapsed()
    {
        if (!_runWatch.IsRunning)
        {
            return;
        }
        BatchProgressText.Text = $"{_runStage} · 已用 {_runWatch.Elapsed.TotalSeconds:F0} 秒";
    }

    /// <summary>
    /// Progress may be reported from any thread, so the update is queued to the page's dispatcher.
    /// Reports that arrive after EndRunProgress are dropped there.
    /// </summary>
    private void ReportProgress(DetailProductionBatchProgress progress)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_runWatch.IsRunning)
            {
                return;
            }
            _runStage = progress.TaskName + " · " + progress.Stage;
            ProgressArea.Visibility = Visibility.Visible;
            BatchProgress.IsIndeterminate = progress.Indeterminate || progress.Fraction == null;
            // The overall value is completed items plus the current fraction, divided by the
            // total. Example: index 3 of 5 at fraction 0.5 gives (2 + 0.5) / 5 = 0.5; with no
            // fraction it gives 2 / 5 = 0.4. A total of 0 is treated as 1.
            BatchProgress.Value = progress.Fraction == null
                ? Math.Clamp((double)(progress.Index - 1) / Math.Max(1, progress.Total), 0, 1)
                : Math.Clamp(((progress.Index - 1) + progress.Fraction.Value) / Math.Max(1, progress.Total), 0, 1);
            // Rows are found by TaskName, and the first row with that name takes the update.
            var state = _products.FirstOrDefault(product => product.TaskName == progress.TaskName);
            if (state?.RowProgress != null && state.RowStage != null)
            {
                state.RowProgress.Visibility = Visibility.Visible;
                state.RowStage.Visibility = Visibility.Visible;
                state.RowProgress.IsIndeterminate = progress.Indeterminate || progress.Fraction == null;
                if (progress.Fraction != null)
                {
                    state.RowProgress.Value = Math.Clamp(progress.Fraction.Value, 0, 1);
                }
                state.RowStage.Text = progress.Stage;
                state.SetPhase("制作中", Color.FromArgb(255, 183, 166, 249));
            }
            UpdateRunElapsed();
        });
    }

    /// <summary>
    /// When complete is true, the row bar is hidden and the phase is chosen from the stage text.
    /// Otherwise a stage containing "失败" hides the bar as failed, and any other stage shows a
    /// running bar reset to 0.
    /// </summary>
    private static void SetRowProgress(ProductState state, string stage, bool complete)
    {
        if (state.RowProgress == null || state.RowStage == null)
        {
            return;
        }
        state.RowProgress.IsIndeterminate = false;
        if (complete)
        {
            state.RowProgress.Visibility = Visibility.Collapsed;
            state.RowStage.Visibility = Visibility.Collapsed;
            if (stage.Contains("待补充", StringComparison.Ordinal))
            {
                state.SetPhase("待补充", Color.FromArgb(255, 217, 166, 65));
            }
            else if (stage.Contains("失败", StringComparison.Ordinal))
            {
                state.SetPhase("失败", Color.FromArgb(255, 241, 112, 111));
            }
            else
            {
                state.SetPhase("已完成", Color.FromArgb(255, 98, 218, 126));
            }
            state.RefreshVisuals();
            return;
        }
        if (stage.Contains("失败", StringComparison.Ordinal))
        {
            state.RowProgress.Visibility = Visibility.Collapsed;
            state.RowStage.Visibility = Visibility.Collapsed;
            state.SetPhase("失败", Color.FromArgb(255, 241, 112, 111));
            state.RefreshVisuals();
            return;
        }
        state.RowProgress.Visibility = Visibility.Visible;
        state.RowStage.Visibility = Visibility.Visible;
        state.RowProgress.Value = 0;
        state.RowStage.Text = stage;
        state.SetPhase("制作中", Color.FromArgb(255, 183, 166, 249));
        state.RefreshVisuals();
    }

    /// <summary>
    /// This is an async void click handler, so every exception is caught here and shown in the page
    /// status. The _busy flag blocks a second run or a batch from starting while records are being
    /// processed.
    /// </summary>
    private async void OnResumePending(object sender, RoutedEventArgs args)
    {
        if (_busy || !CanUseCurrentAccount())
        {
            return;
        }
        try
        {
            _busy = true;
            UpdateActions();
            var service = AnalysisService();
            var scope = AnalysisAccountScope();
            var pending = service.ListPendingSettlement(scope);
            var messages = new List<string>();
            // Each pending journal is handled by its status: settlement and void are resumed, and
            // an authorizing or unknown authorization is reconciled. Any other status is only
            // listed with its error.
            foreach (var item in pending)
            {
                if (item.Status == "SETTLEMENT_PENDING")
                {
                    await service.ResumeSettlementAsync(scope, item.JournalId, _lifetime.Token);
                    messages.Add(item.JournalId + " · 已续结算");
                }
                else if (item.Status == "VOID_PENDING")
                {
                    await service.ResumeVoidAsync(scope, item.JournalId, _lifetime.Token);
                    messages.Add(item.JournalId + " · 已续作废");
                }
                else if (item.Status is "AUTHORIZING" or "AUTHORIZATION_UNKNOWN")
                {
                    var result = await service.ReconcileUnknownAsync(scope, item.JournalId, _lifetime.Token);
                    messages.Add(item.JournalId + " · " + result.Message);
                }
                else
                {
                    messages.Add(item.JournalId + " · " + item.Status + " · " + item.Error);
                }
            }
            PageStatus.Text = messages.Count == 0 ? "没有待处理的计费记录。" : string.Join("\n", messages);
        }
        catch (Exception ex)
        {
            // A failure stops the loop, and the messages gathered for earlier records are replaced
            // by the error text.
            PageStatus.Text = "续处理未完成：" + ex.Message;
        }
        finally
        {
            // The finally block clears _busy and refreshes the button, so a finished or failed
            // pass updates both visibility and label.
            _busy = false;
            RefreshPendingButton();
            UpdateActions();
        }
    }

    private void RefreshPendingButton()
    {
        if (ResumeButton == null)
        {
            return;
        }
        if (!CanUseCurrentAccount())
        {
            ResumeButton.Visibility = Visibility.Collapsed;
            ResumeButton.IsEnabled = false;
            return;
        }
        try
        {
            // An empty analysis scope produces an empty list without calling the service, which
            // hides the button.
            var scope = AnalysisAccountScopeOrEmpty();
            var pending = string.IsNullOrWhiteSpace(scope)
                ? Array.Empty<DetailProductionJournalSummary>()
                : AnalysisService().ListPendingSettlement(scope);
            ResumeButton.Visibility = pending.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            ResumeButton.IsEnabled = !_busy;
            // The label follows a precedence: unknown or authorizing records first, then
            // authorized, saved-response or settled-without-result records, then plain pending
            // settlement.
            ResumeButton.Content = pending.Any(item => item.Status is "AUTHORIZATION_UNKNOWN" or "AUTHORIZING")
                ? "核对计费记录"
                : pending.Any(item => item.Status is "AUTHORIZED" or "RESPONSE_SAVED" or "SETTLED_NO_RESULT")
                ? "查看待处理记录"
                : "处理待结算记录";
        }
        catch
        {
            ResumeButton.Visibility = Visibility.Collapsed;
        }
    }

    private void OnSelectAllClick(object sender, RoutedEventArgs args)
    {
        // This flag makes the handler ignore calls made while SyncSelectAll is setting the
        // checkbox, so rows are not overwritten from a derived state.
        if (_syncingSelectAll)
        {
            return;
        }
        var value = SelectAllCheckBox.IsChecked == true;
        foreach (var product in _products)
        {
            if (product.Selected != null)
            {
                product.Selected.IsChecked = value;
            }
        }
        UpdateActions();
    }

    private void SyncSelectAll()
    {
        if (SelectAllCheckBox == null)
        {
            return;
        }
        _syncingSelectAll = true;
        try
        {
            var total = _products.Count;
            var selected = _products.Count(product => product.Selected?.IsChecked == true);
            // The checkbox is three-state. Example: 5 of 5 selected gives true, 0 of 5 gives
            // false, and 3 of 5 gives null (indeterminate); an empty list gives false.
            SelectAllCheckBox.IsChecked = total == 0 ? false : selected == total ? true : selected == 0 ? false : null;
        }
        finally
        {
            _syncingSelectAll = false;
        }
    }
}
