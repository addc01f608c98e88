namespace AIVideoStudio.Core.Models;

/// <summary>One input file of a job, copied into its work folder.</summary>
public sealed class InputRecord
{
    public InputKind Kind { get; set; }
    public string LocalPath { get; set; } = "";
    public int SortIndex { get; set; }
}
