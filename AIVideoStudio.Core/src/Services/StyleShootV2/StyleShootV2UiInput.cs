using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>What the photo page's settings say about a V2 shoot, before <see cref="StyleShootV2RequestFactory"/> checks it.</summary>
public sealed record StyleShootV2UiInput(
    int Count,
    IReadOnlyList<PhotoFraming> FramingPlan,
    string? AspectRatio,
    string? Resolution,
    string? Line,
    bool RandomIdentity,
    bool ReplicatePose,
    CaptureLook? Capture,
    StyleShootV2BackgroundSource BackgroundSource,
    string TargetRole);
