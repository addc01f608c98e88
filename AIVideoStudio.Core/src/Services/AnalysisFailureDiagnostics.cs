/*
 * Maps an analysis failure to a user-facing line, choosing by the vision error code, a network
 * failure or a cancellation, and otherwise showing the exception's own message.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>Turns an analysis failure into one line the user can act on.</summary>
public static class AnalysisFailureDiagnostics
{
    /// <summary>
    /// Arms are tried in order, so a VideoStudioException with any other error code goes on to the
    /// later arms and, failing those, shows its own message.
    /// </summary>
    public static string DescribeMessage(Exception failure) => failure switch
    {
        VideoStudioException { ErrorCode: "VisionTimeout" } => "分析模型长时间没有回答，请稍后重试。",
        VideoStudioException { ErrorCode: "VisionNetwork" } => "连不上分析服务，请检查网络后重试。",
        VideoStudioException { ErrorCode: "VisionBusy" } => "分析服务繁忙，请稍后重试。",
        VideoStudioException { ErrorCode: "VisionRefused" } => "分析模型拒绝了这些素材，请换一组素材。",
        HttpRequestException => "连不上云端：" + failure.Message,
        OperationCanceledException => "分析已取消。",
        _ => failure.Message,
    };
}
