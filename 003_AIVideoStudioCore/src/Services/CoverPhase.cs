namespace AIVideoStudio.Core.Services;

/// <summary>How a style cover generation ended.</summary>
public static class CoverPhase
{
    public const string Done = "done";
    public const string Failed = "failed";
}
