namespace AIVideoStudio.Core.Services;

/// <summary>An image's format as its leading bytes tell it.</summary>
public enum ImageFormatKind
{
    Unknown,
    Png,
    Jpeg,
    WebP,
    Gif,
    Bmp,
}
