namespace AIVideoStudio.Core.Services;

/// <summary>A locator that can also report its failures instead of answering "no faces".</summary>
public interface IFaceBoxLocatorStrict : IFaceBoxLocator
{
    IReadOnlyList<FaceBox> LocateRequired(string imagePath);
}
