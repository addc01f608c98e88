namespace AIVideoStudio.Core.Services;

/// <summary>A local file that <see cref="FastCloudFileSecurity"/> will not let go to the cloud; the message says why.</summary>
public sealed class FastCloudFileRejectedException(string message) : Exception(message);
