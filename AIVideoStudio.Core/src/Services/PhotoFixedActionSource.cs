namespace AIVideoStudio.Core.Services;

/// <summary>
/// A pose a photo job must copy for one shot, taken from the image at <see cref="Path"/>. With
/// <see cref="MaskFace"/> the person in it lends only the pose, never the face.
/// </summary>
public sealed record PhotoFixedActionSource(int Shot, string ActionId, string Name, string Path, string Description, bool IsModelPath)
{
    public bool MaskFace { get; init; }
}
