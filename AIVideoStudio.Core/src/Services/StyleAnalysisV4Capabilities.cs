namespace AIVideoStudio.Core.Services;

/// <summary>How the service runs a V4 style analysis at the confirmed price.</summary>
public sealed record StyleAnalysisV4Capabilities(bool IsSequentialFlash, bool IsParallel);
