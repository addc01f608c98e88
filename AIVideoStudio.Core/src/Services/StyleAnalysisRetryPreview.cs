namespace AIVideoStudio.Core.Services;

/// <summary>
/// Whether a failed two-step analysis of the same photos can be retried from its saved first step:
/// <see cref="RetryFromJobId"/> is that job when <see cref="FactsSaved"/>.
/// </summary>
public sealed record StyleAnalysisRetryPreview(bool FactsSaved, int RemainingCalls, string? RetryFromJobId);
