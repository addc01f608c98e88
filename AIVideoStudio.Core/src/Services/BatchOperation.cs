namespace AIVideoStudio.Core.Services;

/// <summary>The billed batch operations that are journaled before they are sent.</summary>
public static class BatchOperation
{
    public const string GroupStyleRetry = "group-style-retry";
}
