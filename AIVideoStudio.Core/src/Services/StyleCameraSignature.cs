namespace AIVideoStudio.Core.Services;

/// <summary>How a style's photos were shot, read from them by the photography brief.</summary>
public sealed record StyleCameraSignature(string? Medium, string? CameraHeight, string? ShootingDistance,
    string? DepthOfField, string? HighlightHandling, string? Handheld, string? Flash, string? Evidence)
{
    public bool HasContent => new[] { Medium, CameraHeight, ShootingDistance, DepthOfField, HighlightHandling, Handheld, Flash, Evidence }
        .Any(value => !string.IsNullOrWhiteSpace(value));
}
