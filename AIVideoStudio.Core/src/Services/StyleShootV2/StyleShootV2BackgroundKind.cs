namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>A plain studio backdrop or a real location (campaign).</summary>
public enum StyleShootV2BackgroundKind
{
    Studio,
    Campaign,
}
