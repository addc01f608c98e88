namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>The model's face comes from an identity picture or from a random written profile.</summary>
public enum StyleShootV2IdentityMode
{
    Image,
    RandomProfile,
}
