namespace AIVideoStudio.Core.Services;

/// <summary>How the client paces the style-library service's generation jobs.</summary>
public static class CloudStyleJobPolicy
{
    /// <summary>The pause between starting one job of a run and the next.</summary>
    public const int StartIntervalMilliseconds = 1500;
}
