namespace AIVideoStudio.Core.Services;

/// <summary>How long a long video's reference may be; a longer pick is trimmed to this.</summary>
public static class LongVideoLimits
{
    public const double MaxReferenceSeconds = 180;
    public const string MaxReferenceLabel = "3 分钟";
}
