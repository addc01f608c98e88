namespace AIVideoStudio.Core.Services;

/// <summary>
/// A decoded, size-limited copy of an image file: premultiplied BGRA pixels ready for a bitmap, or
/// why the file could not be shown.
/// </summary>
public sealed class ImagePreview
{
    public bool Succeeded => Bgra8888 is not null;

    /// <summary>Width * Height * 4 bytes, rows packed.</summary>
    public byte[]? Bgra8888 { get; init; }

    public int Width { get; init; }
    public int Height { get; init; }

    /// <summary>The size of the image in the file, before it was scaled down.</summary>
    public int SourceWidth { get; init; }
    public int SourceHeight { get; init; }

    /// <summary>What the user is told when the preview failed.</summary>
    public string? Message { get; init; }

    /// <summary>The technical reason, for the log.</summary>
    public string? Failure { get; init; }

    internal static ImagePreview Failed(string message, string failure) => new() { Message = message, Failure = failure };
}
