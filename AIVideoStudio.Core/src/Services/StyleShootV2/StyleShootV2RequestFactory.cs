using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services.StyleShootV2;

public static class StyleShootV2RequestFactory
{
    /// <summary>
    /// The request for the page's settings: no framing plan means automatic framing, no resolution
    /// means 2K, and the line is kept in upper case. Whether the values can be shot is left to
    /// the preparer's readiness check.
    /// </summary>
    public static StyleShootV2Request From(StyleShootV2UiInput input) => new(
        input.Count,
        input.FramingPlan.Count > 0 ? input.FramingPlan : [PhotoFraming.Auto],
        string.IsNullOrWhiteSpace(input.AspectRatio) ? null : input.AspectRatio.Trim(),
        string.IsNullOrWhiteSpace(input.Resolution) ? "2K" : input.Resolution.Trim(),
        (input.Line ?? "").Trim().ToUpperInvariant(),
        input.RandomIdentity ? StyleShootV2IdentityMode.RandomProfile : StyleShootV2IdentityMode.Image,
        input.ReplicatePose ? StyleShootV2ActionMode.StyleReference : StyleShootV2ActionMode.Natural,
        input.Capture,
        input.BackgroundSource,
        StyleShootV2TargetRole.Normalize(input.TargetRole, null));
}
