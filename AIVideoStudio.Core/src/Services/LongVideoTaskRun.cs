namespace AIVideoStudio.Core.Services;

/// <summary>The long-video run in progress, if any; the workspace asks before clearing a project under it.</summary>
public sealed class LongVideoTaskRun
{
    public static LongVideoTaskRun? Current { get; set; }
}
