namespace AIVideoStudio.Core.Services;

/// <summary>Whether look animation may run on the remote service without the subscription check.</summary>
public static class LookAnimRemote
{
    /// <summary>It may not: every batch of look boards goes through the subscription check first.</summary>
    public const bool IsAllowed = false;
}
