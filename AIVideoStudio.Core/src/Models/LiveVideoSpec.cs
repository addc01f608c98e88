namespace AIVideoStudio.Core.Models;

/// <summary>What a live video job is made from, and its clips once submitted.</summary>
public sealed class LiveVideoSpec
{
    public List<string> ReferencePaths { get; set; } = [];
    public List<string> ProductPaths { get; set; } = [];
    public string? IdentityPath { get; set; }
    public List<LiveVideoItem> Items { get; set; } = [];
}
