using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>One input of a batch job card and how far it got.</summary>
public sealed class JobItem
{
    public string OriginalPath { get; set; } = "";
    public JobStatus Status { get; set; }
}
