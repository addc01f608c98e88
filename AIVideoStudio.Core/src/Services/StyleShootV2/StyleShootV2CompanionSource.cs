namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// Where an outfit piece comes from: the style's own pieces (shown with its background), the
/// user's choice, the public pool, or nowhere (a role that stays open).
/// </summary>
public enum StyleShootV2CompanionSource
{
    Background,
    User,
    Public,
    Unresolved,
}
