namespace AIVideoStudio.Core.Services;

/// <summary>The kind of input media that limits apply to.</summary>
public enum MediaKind
{
    Image,
    Video,
}
