namespace AIVideoStudio.Core.Services;

/// <summary>
/// Whether a shot is framed on the lower body only, so an upper body that nothing in the outfit
/// shows is not made up.
/// </summary>
public enum LowerHalfCrop
{
    None,
    LowerHalf,
}
