namespace AIVideoStudio.Core.Services;

/// <summary>A detected face in image pixels; Right and Bottom are exclusive.</summary>
public sealed record FaceBox(int Left, int Top, int Right, int Bottom)
{
    public int Width => Right - Left;

    public int Height => Bottom - Top;
}
