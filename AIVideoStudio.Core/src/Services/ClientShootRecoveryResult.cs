namespace AIVideoStudio.Core.Services;

/// <summary>
/// What looking up an interrupted client shoot found, per shot: finished and fetched (Complete when
/// all are), still generating upstream, lookup failed, no upstream task to look up, or refused upstream.
/// </summary>
public sealed record ClientShootRecoveryResult(bool Complete, int Pending, int Failed, int Missing, int Rejected);
