namespace AIVideoStudio.Core.Services;

/// <summary>A product made ready for a paid run: its input and facts, the analysis plan, its quote and what to warn about.</summary>
public sealed record DetailProductionAutomaticPreparation(
    DetailProductionFolderInput Input,
    DetailProductionFacts? Facts,
    DetailProductionAnalysisPlan Plan,
    DetailProductionAnalysisQuote Quote,
    IReadOnlyList<string> Warnings);
