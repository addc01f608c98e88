namespace AIVideoStudio.Core.Services;

/// <summary>Finds faces in an image file; an image without faces gives an empty list.</summary>
public interface IFaceBoxLocator
{
    IReadOnlyList<FaceBox> Locate(string imagePath);
}
