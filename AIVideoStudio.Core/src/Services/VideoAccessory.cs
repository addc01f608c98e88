namespace AIVideoStudio.Core.Services;

/// <summary>An accessory the video generation can take off the reference person.</summary>
public enum VideoAccessory
{
    Hat,
    Glasses,
    Earrings,
    Necklace,
    Scarf,
    Bag,
}
