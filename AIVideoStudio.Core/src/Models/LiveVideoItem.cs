namespace AIVideoStudio.Core.Models;

/// <summary>One clip of a live video job: its cloud job and what came back.</summary>
public sealed class LiveVideoItem
{
    public string? CloudJobId { get; set; }
    public string? OutputPath { get; set; }
    public string? StillPath { get; set; }
}
