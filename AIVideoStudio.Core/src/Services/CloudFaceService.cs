namespace AIVideoStudio.Core.Services;

/// <summary>Face detection for the photo checks, through the face locator the app configured.</summary>
public static class CloudFaceService
{
    public static IReadOnlyList<FaceBox> DetectFaces(string imagePath) =>
        (HeadCrop.Faces ?? throw new InvalidOperationException("没有可用的人脸检测。")).Locate(imagePath);
}
