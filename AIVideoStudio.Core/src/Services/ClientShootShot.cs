namespace AIVideoStudio.Core.Services;

/// <summary>
/// One prepared shot of a client shoot. TaskId is the upstream generation task and UsageId the
/// billing authorization once the shot was sent, so an interrupted shoot is looked up instead of
/// being paid for again.
/// </summary>
public sealed class ClientShootShot
{
    public string Prompt { get; set; } = "";
    public string PromptPath { get; set; } = "";
    public string[] ReferencePaths { get; set; } = [];
    public string? AspectRatio { get; set; }
    public string CameraAngle { get; set; } = "";
    public string? TaskId { get; set; }
    public string? UsageId { get; set; }
}
