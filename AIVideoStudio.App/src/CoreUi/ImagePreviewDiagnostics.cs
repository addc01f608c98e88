using static AIVideoStudio.App.Services;

namespace AIVideoStudio.Core.Services;

/// <summary>Writes why a preview could not be shown to the app log; the user only sees an empty image.</summary>
public static class ImagePreviewDiagnostics
{
    public static void ReportFailure(string path, ImagePreview preview) =>
        Logger.Write($"图片预览失败：{path}（{preview.Failure}）{preview.Message}");
}
