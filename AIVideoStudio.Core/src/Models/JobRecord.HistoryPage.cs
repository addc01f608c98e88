namespace AIVideoStudio.Core.Models;

public sealed partial class JobRecord
{
    /// <summary>The cloud video workflow a job was made from; the history reads its full inputs from it.</summary>
    public OriginalVideoWorkflow? OriginalVideoWorkflow { get; set; }

    /// <summary>The inputs a run reads are still on this machine: a LIVE video's reference photos, else any input image.</summary>
    public bool CanRun => LiveVideo is { } live
        ? live.ReferencePaths.Count > 0 && live.ReferencePaths.All(File.Exists)
        : AllImagePaths.Any(File.Exists);
}
