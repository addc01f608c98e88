namespace AIVideoStudio.Core.Services;

/// <summary>
/// One segment request as the cloud took it. Requests made under the same client request id form
/// a chain (a segment generated again): RootRequestId is the chain's first, LastRequestId this one.
/// </summary>
public sealed record LongVideoGenerationSubmission(
    string RootRequestId,
    string LastRequestId,
    string RequestChainId,
    string? Mode,
    string? Model,
    string? Status,
    string? Message,
    double LocalSegmentSeconds,
    string? OutputPath);
