namespace AIVideoStudio.Core.Models;

/// <summary>How much of the person a shot frames, from the whole figure to the face; Auto follows the reference or style.</summary>
public enum PhotoFraming
{
    Auto,
    FullBody,
    KneeUp,
    HalfBody,
    UpperBody,
    CloseUp,
    Automatic = Auto,
}
