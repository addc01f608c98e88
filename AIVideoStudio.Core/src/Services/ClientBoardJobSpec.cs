namespace AIVideoStudio.Core.Services;

/// <summary>
/// A look board generated on this machine: the product and style it is made for, the source photos
/// and model used, and, as it goes, the cloud job, the local image, the look and the archived asset.
/// </summary>
public class ClientBoardJobSpec
{
    public string GarmentId { get; set; } = "";
    public string StyleId { get; set; } = "";
    public string StyleName { get; set; } = "";
    public string[] SourceIds { get; set; } = [];
    public string TargetScope { get; set; } = "AUTO";
    public string? ModelId { get; set; }
    public string? ModelName { get; set; }
    public string? ModelSha256 { get; set; }
    public string? ModelGender { get; set; }
    public string? CloudJobId { get; set; }
    public string? LocalPath { get; set; }
    public string? PromptPath { get; set; }
    public string? LookId { get; set; }
    /// <summary>The archived board's record; empty until the board is archived.</summary>
    public string? AssetId { get; set; }
    public string CaptureLook { get; set; } = "";
    public string WearingRole { get; set; } = "";
    public string BaseLayer { get; set; } = "";
}
