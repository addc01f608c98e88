namespace AIVideoStudio.Core.Services;

/// <summary>
/// The service no longer accepts the price confirmed for a pending analysis request; the user has
/// to confirm the new one.
/// </summary>
public sealed class StyleAnalysisQuoteRefreshException(string message) : Exception(message);
