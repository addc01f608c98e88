namespace AIVideoStudio.Core.Services;

/// <summary>
/// One product of an automatic run, frozen when the run starts: where it works and exports, its
/// template, the account the run belongs to and the account its analysis was priced for, its
/// input with the prepared plan and quote, facts it may reuse (with the input fingerprint they
/// belong to), why it could not be prepared, and whether it must be analysed afresh.
/// </summary>
public sealed record DetailProductionAutomaticWorkItem(
    string TaskName,
    string WorkDirectory,
    string OutputDirectory,
    string TemplateId,
    string UserAccountScope,
    string AnalysisAccountScope,
    DetailProductionFolderInput? Input,
    DetailProductionAnalysisPlan? Plan,
    DetailProductionAnalysisQuote? Quote,
    DetailProductionTemplate? Template,
    DetailProductionFacts? PriorFacts,
    string? PreparationError,
    string? PriorFactsFingerprint,
    bool Reanalyze);
