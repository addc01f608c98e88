namespace AIVideoStudio.Core.Services;

/// <summary>A main-image format: its key ("1:1", "3:4") and pixel size.</summary>
public sealed record MainImageSize(string Key, int Width, int Height);
