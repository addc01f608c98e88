namespace AIVideoStudio.Core.Services;

/// <summary>How often an OOTD video submission refused for its prompt is tried again with a safer rewrite.</summary>
public static class OotdVisionRetryPolicy
{
    public const int MaxSubmitAttempts = 2;
}
