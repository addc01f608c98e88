namespace AIVideoStudio.Core.Services;

/// <summary>Where a style's cover poster stands.</summary>
public static class StyleCoverState
{
    public const string Pending = "pending";
    public const string Running = "running";
    public const string HasCover = "has_cover";
}
