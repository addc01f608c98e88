namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// Where the shot's background comes from: made up from the style's words, the style's plates, or
/// plates the user picked. StyleReference and UserBackground are the names some callers use.
/// </summary>
public enum StyleShootV2BackgroundSource
{
    Generate,
    Style,
    User,
    StyleReference = Style,
    UserBackground = User,
}
