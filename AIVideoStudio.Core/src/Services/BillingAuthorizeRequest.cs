namespace AIVideoStudio.Core.Services;

/// <summary>
/// A request to hold the price of <paramref name="Count"/> calls (or <paramref name="Seconds"/> of
/// video) of a model before the provider is called; the key makes a repeated request return the
/// same authorization.
/// </summary>
public sealed record BillingAuthorizeRequest(
    string ProviderId,
    string ModelId,
    int Count,
    string IdempotencyKey,
    string Mode,
    string Resolution = "",
    string? RelayTaskId = null,
    int Seconds = 0,
    string? TaskKind = null,
    bool Retry = false,
    long? RetryOfUsageId = null,
    string? Purpose = null);
