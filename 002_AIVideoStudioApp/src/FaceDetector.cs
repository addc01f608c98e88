namespace AIVideoStudio.App;

/// <summary>
/// Warm-up for face detection: the first system face detector created in a process loads the
/// detection model, which takes a moment that a later crop would otherwise wait for.
/// </summary>
internal static class FaceDetector
{
    public static void Ensure() => _ = Windows.Media.FaceAnalysis.FaceDetector.CreateAsync().AsTask().GetAwaiter().GetResult();
}
