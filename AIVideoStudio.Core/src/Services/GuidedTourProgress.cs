/*
 * Where one tour stands: its step index and whether it finished.
 */
namespace AIVideoStudio.Core.Services;

public sealed class GuidedTourProgress
{
    public int StepIndex { get; set; }
    public bool Completed { get; set; }
}
