namespace AIVideoStudio.Core.Services;

/// <summary>A client board of a style-library batch: one product colour on a target board.</summary>
public sealed class ClientBoardRun : ClientBoardJobSpec
{
    /// <summary>The most boards one batch runs.</summary>
    public const int MaxUnits = 12;

    public string Color { get; set; } = "";
    public string TargetBoardId { get; set; } = "";
    public string TargetBoardName { get; set; } = "";
    public string TargetCountLabel { get; set; } = "";
    public string SourceCountText { get; set; } = "";
    public string RenderPath { get; set; } = "";
}
