namespace AIVideoStudio.Core.Services;

public sealed partial record ModelPortraitJob
{
    /// <summary>The local photo the job was begun from, when this machine knows it; the cloud does not report it.</summary>
    public string? SourcePath { get; init; }
}
