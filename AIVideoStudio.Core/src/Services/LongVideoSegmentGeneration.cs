/*
 * Plain settable properties with defaults, kept as items of the generation state that is written
 * to and read back from generation.json.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>One segment's layout and generation as last saved.</summary>
public sealed class LongVideoSegmentGeneration
{
    public int Index { get; set; }
    public string Look { get; set; } = "";
    public string JobId { get; set; } = "";
    public string? OutputPath { get; set; }
    public string Status { get; set; } = "";
    public double Start { get; set; }
    public double End { get; set; }
    public double GenerateSeconds { get; set; }
    /// <summary>
    /// Nothing here ties SuppliedImageNumbers to SuppliedImagePaths or keeps the two lists the same
    /// length.
    /// </summary>
    public List<int> SuppliedImageNumbers { get; set; } = [];
    public List<string> SuppliedImagePaths { get; set; } = [];
    public bool IsProductOnly { get; set; }
    public bool IsMerged { get; set; }
    /// <summary>
    /// EditStartSeconds and EditEndSeconds are kept separately from Start and End.
    /// </summary>
    public double EditStartSeconds { get; set; }
    public double EditEndSeconds { get; set; }
    public string PlanPrompt { get; set; } = "";
    public bool PlanEdited { get; set; }
    public string AnalyzedPrompt { get; set; } = "";
    public string AnalyzedSignature { get; set; } = "";
    public string PlanInventoryJson { get; set; } = "";
}
