namespace AIVideoStudio.Core.Services;

/// <summary>Prepares a product for a paid run from the settings alone, keeping the analysis package it will send.</summary>
public static class DetailProductionWorkflow
{
    private static readonly HttpClient Http = new();

    /// <summary>
    /// Joins the product's inputs, plans its analysis and prices it for <paramref name="accountScope"/>.
    /// The plan is written to <paramref name="packagesDirectory"/>. Throws when the signed-in
    /// account is no longer the one of <paramref name="userScope"/>.
    /// </summary>
    public static async Task<DetailProductionAutomaticPreparation> PrepareAsync(string folder, string packagesDirectory,
        IReadOnlyList<DetailProductionFolderInput>? inputs, DetailProductionFacts? facts, AppSettings settings, string templateId,
        string accountScope, string userScope, CancellationToken cancellationToken)
    {
        if (inputs is not { Count: > 0 }) throw new InvalidOperationException($"商品资料尚未读取：{folder}");
        var input = inputs.Skip(1).Aggregate(inputs[0], DetailProductionInputCombiner.Combine);
        if (!input.IsComplete) throw new InvalidOperationException("商品资料扫描不完整：" + string.Join("；", input.Problems));
        if (string.IsNullOrEmpty(accountScope)) throw new InvalidOperationException("请先登录云端账号，再获取分析报价。");
        var plan = DetailProductionAnalysisService.PlanFor(input, templateId);
        var cent = await new CloudDetailProductionBillingSession(Http, () => settings, _ => { }).QuoteAsync(cancellationToken);
        var current = DetailProductionAnalysisService.GetAccountScope(settings);
        if ((current.Length == 0 ? "local" : current) != userScope) throw new InvalidOperationException("报价期间账号发生切换，请清空后重新扫描。");
        await DetailProductionJson.WriteAsync(Path.Combine(packagesDirectory, plan.Key + ".json"), new { folder, plan }, cancellationToken);
        return new DetailProductionAutomaticPreparation(input, facts, plan, new DetailProductionAnalysisQuote(templateId, accountScope, cent, plan.Key),
            DetailProductionAnalysisService.WarningsFor(input, plan));
    }
}
