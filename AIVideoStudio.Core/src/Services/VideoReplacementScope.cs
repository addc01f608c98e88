namespace AIVideoStudio.Core.Services;

/// <summary>Which parts of the outfit the video generation replaces; nothing forced means it decides from what it recognises.</summary>
[Flags]
public enum VideoReplacementScope
{
    None = 0,
    Automatic = None,
    Top = 1,
    Bottom = 2,
    InnerWear = 4,
    Shoes = 8,
    Bag = 16,
    Accessory = 32,
    Other = 64,
    /// <summary>Every item of the set, replaced piece by piece.</summary>
    FullSet = 128,
    FullBody = Top | Bottom | InnerWear | Shoes,
}
