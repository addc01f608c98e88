namespace AIVideoStudio.Core.Services.StyleShootV2;

/// <summary>
/// A single piece to be completed into an outfit, or a complete outfit given as a worn photo, a
/// look board or a white-background board.
/// </summary>
public enum StyleShootV2TargetMode
{
    Partial,
    Complete,
    CompleteLookBoard,
    CompleteWhiteBoard,
}
