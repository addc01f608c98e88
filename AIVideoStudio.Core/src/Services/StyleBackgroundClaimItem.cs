namespace AIVideoStudio.Core.Services;

/// <summary>A background about to be extracted from a photo, reserved under the id it will get.</summary>
public sealed record StyleBackgroundClaimItem(string PhotoId, string BackgroundId);
