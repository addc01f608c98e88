namespace AIVideoStudio.Core.Services;

/// <summary>A billing record of product analysis that is not closed yet, with its status and last error.</summary>
public sealed record DetailProductionJournalSummary(string JournalId, string Status, string Error);
