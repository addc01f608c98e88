namespace AIVideoStudio.Core.Services;

public static class UserFacingFailures
{
    /// <summary>The reason to show the user for a failure the cloud or a check explains; null for a fault to log and raise.</summary>
    public static string? UserFacingFailureReason(this Exception error) => error switch
    {
        IntelliTts.FriendlyUserException or CloudVideoUnavailableException or ImmutableWorkflowAssetException => error.Message,
        TaskCanceledException { InnerException: TimeoutException } => "在线服务响应超时，这次在线处理结果仍在核验。",
        HttpRequestException => "在线服务请求失败：" + error.Message,
        _ => error.InnerException?.UserFacingFailureReason(),
    };
}
