namespace AIVideoStudio.Core.Services;

/// <summary>An upstream provider task that the cloud has recorded against a usage or job.</summary>
public sealed record CloudRelayTask(string ProviderId, string? TaskId);
