namespace AIVideoStudio.Core.Services;

/// <summary>Prepares a scanned product for a paid run through the analysis service.</summary>
public static class DetailProductionAutomaticWorkflow
{
    /// <summary>The analysis plan of <paramref name="input"/> and its price for the signed-in account, kept in the work folder.</summary>
    public static async Task<DetailProductionAutomaticPreparation> PrepareAsync(DetailProductionAnalysisService analysis,
        DetailProductionFolderInput input, string workDirectory, CancellationToken token, string templateId)
    {
        if (!input.IsComplete) throw new InvalidOperationException("商品资料扫描不完整：" + string.Join("；", input.Problems));
        var plan = DetailProductionAnalysisService.PlanFor(input, templateId);
        var quote = await analysis.QuoteAsync(plan, token);
        var preparation = new DetailProductionAutomaticPreparation(input, null, plan, quote, DetailProductionAnalysisService.WarningsFor(input, plan));
        await DetailProductionJson.WriteAsync(Path.Combine(workDirectory, "analysis-preparation.json"), new { plan, quote, preparation.Warnings }, token);
        return preparation;
    }
}
