namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// Whether a prepared V2 shoot can go; each blocking reason is a code such as "identity_missing",
/// or "outfit_incomplete:footwear" with the missing roles after the colon.
/// </summary>
public sealed record StyleShootV2Readiness(bool CanShoot, IReadOnlyList<string> BlockingReasons);
