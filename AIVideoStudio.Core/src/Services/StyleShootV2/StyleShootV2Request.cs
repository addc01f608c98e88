using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>The settings of one V2 shoot: how many shots, how they are framed and sized, and who models.</summary>
public sealed record StyleShootV2Request(
    int Count,
    IReadOnlyList<PhotoFraming> FramingPlan,
    string? AspectRatio,
    string Resolution,
    string Line,
    StyleShootV2IdentityMode IdentityMode,
    StyleShootV2ActionMode ActionMode,
    CaptureLook? Capture,
    StyleShootV2BackgroundSource BackgroundSource,
    string TargetRole)
{
    public StyleShootV2TargetMode TargetMode { get; init; }
    public string RandomIdentityProfile { get; init; } = "";
    public string RandomIdentitySummary { get; init; } = "";
    public string RandomIdentityGender { get; init; } = "";
    public string RandomIdentitySeed { get; init; } = "";
}
