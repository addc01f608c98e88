namespace AIVideoStudio.Core.Services;

/// <summary>The price of one analysis plan, for the account it was priced for.</summary>
public sealed record DetailProductionAnalysisQuote(string TemplateId, string AccountScope, int TotalCent, string PlanKey);
