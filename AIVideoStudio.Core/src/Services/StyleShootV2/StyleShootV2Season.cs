namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>The weather a shoot reads as: any, warm or cold.</summary>
public enum StyleShootV2Season
{
    Any,
    Warm,
    Cold,
}
