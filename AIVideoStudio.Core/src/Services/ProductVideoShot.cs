namespace AIVideoStudio.Core.Services;

/// <summary>One shot of a product video script, numbered from 1.</summary>
public sealed class ProductVideoShot
{
    public int Index { get; init; }
    public int Seconds { get; init; }
    public string VisualCn { get; init; } = "";
    public string ActionCn { get; init; } = "";
    public string CameraCn { get; init; } = "";
    public string ProductFocusCn { get; init; } = "";
    public string? DialogueCn { get; init; }
    public string? SpeakerCn { get; init; }
}
