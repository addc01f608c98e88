/*
 * Works through a list of items in order and returns one result for each. Items with the blank
 * template go straight to rendering; other items reuse matching prior facts or pay for analysis,
 * are checked against their template, and only then are rendered. Progress carries a one-based
 * position, an item's error becomes a failed result, and cancellation ends the whole run.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>
/// Runs the items of an automatic batch one after another: analysis where no usable facts come
/// with the item, the template's checks, then the caller's layout and export. One item's failure
/// is recorded in its result and the batch goes on; cancellation stops the batch.
/// </summary>
public sealed class DetailProductionAutomaticBatchCoordinator
{
    public async Task<IReadOnlyList<DetailProductionAutomaticWorkResult>> RunAsync(
        DetailProductionAnalysisService analysis,
        IReadOnlyList<DetailProductionAutomaticWorkItem> items,
        Func<string> currentUserAccountScope,
        Func<DetailProductionAutomaticWorkItem, DetailProductionFacts, CancellationToken, Task>? renderAndExportAsync,
        CancellationToken token,
        Action<DetailProductionBatchProgress>? progress = null,
        bool analyzeOnly = false,
        Func<DetailProductionAutomaticWorkItem, DetailProductionFacts, CancellationToken, Task>? factsReadyAsync = null)
    {
        var results = new List<DetailProductionAutomaticWorkResult>();
        for (var index = 0; index < items.Count; index++)
        {
            // Cancellation is checked between items, so a finished item's result is never
            // half-recorded.
            token.ThrowIfCancellationRequested();
            var item = items[index];
            // Position is one-based, so the second of five items reports 2/5; a null fraction
            // marks the stage as indeterminate.
            void Report(string stage, double? fraction) =>
                progress?.Invoke(new DetailProductionBatchProgress(index + 1, items.Count, item.TaskName, stage, fraction, fraction is null));
            try
            {
                Report("准备", 0);
                results.Add(await RunItemAsync(analysis, item, currentUserAccountScope, renderAndExportAsync, token, analyzeOnly, factsReadyAsync, Report));
                Report("完成", 1);
            }
            catch (Exception error) when (error is not OperationCanceledException)
            {
                results.Add(new DetailProductionAutomaticWorkResult(item.WorkDirectory, false, error.Message, false, null, []));
                Report("失败", 1);
            }
        }
        return results;
    }

    private static async Task<DetailProductionAutomaticWorkResult> RunItemAsync(
        DetailProductionAnalysisService analysis, DetailProductionAutomaticWorkItem item, Func<string> currentUserAccountScope,
        Func<DetailProductionAutomaticWorkItem, DetailProductionFacts, CancellationToken, Task>? renderAndExportAsync,
        CancellationToken token, bool analyzeOnly,
        Func<DetailProductionAutomaticWorkItem, DetailProductionFacts, CancellationToken, Task>? factsReadyAsync, Action<string, double?> report)
    {
        // Render receives null facts for the blank template, and no account, input or analysis
        // check is made.
        if (item.TemplateId == DetailProductionBlankTemplateCatalog.Id)
        {
            // The blank page has no material and no facts.
            if (!analyzeOnly && renderAndExportAsync is not null) await renderAndExportAsync(item, null!, token);
            return new DetailProductionAutomaticWorkResult(item.WorkDirectory, true, "", false, null, []);
        }
        // Items prepared under another account are refused before any paid analysis can bill the
        // new one.
        if (currentUserAccountScope() != item.UserAccountScope) throw new InvalidOperationException("账号已切换，本款没有处理。");
        if (item.PreparationError is { } preparationError) throw new InvalidOperationException(preparationError);
        var input = item.Input ?? throw new InvalidOperationException("商品资料已丢失。");
        // Prior facts are kept only when re-analysis was not asked for and they were made from the
        // same fingerprint.
        var facts = !item.Reanalyze && item.PriorFacts is not null && item.PriorFactsFingerprint == input.Fingerprint ? item.PriorFacts : null;
        if (facts is null)
        {
            report("分析资料", null);
            // Without re-analysis a paid answer for the same plan is reused; the folder name then
            // fills an empty product name.
            facts = DetailProductionAnalysisMerger.WithFolderNameFallback(await analysis.AnalyzeAsync(item, !item.Reanalyze, token), input);
            // The callback sees only freshly analysed facts, not reused prior ones.
            if (factsReadyAsync is not null) await factsReadyAsync(item, facts, token);
        }
        var template = item.Template ?? analysis.TemplateFor(item.TemplateId);
        var missing = DetailProductionAutomaticRecipeBuilder.FindMissingRequiredInformation(template, input, facts);
        if (analyzeOnly) return new DetailProductionAutomaticWorkResult(item.WorkDirectory, true, "", false, facts, missing);
        // Missing information stops rendering and returns an unsuccessful result whose fourth
        // argument is true, carrying the list.
        if (missing.Count > 0) return new DetailProductionAutomaticWorkResult(item.WorkDirectory, false, "", true, facts, missing);
        report("本机排版", 0.5);
        if (renderAndExportAsync is not null) await renderAndExportAsync(item, facts, token);
        return new DetailProductionAutomaticWorkResult(item.WorkDirectory, true, "", false, facts, []);
    }
}
