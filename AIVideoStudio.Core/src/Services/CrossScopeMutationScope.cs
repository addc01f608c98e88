namespace AIVideoStudio.Core.Services;

/// <summary>Changes sent to the cloud whose outcome the app must not guess.</summary>
public static class CrossScopeMutationScope
{
    /// <summary>
    /// Whether the change may have been applied although no answer came: the connection broke or
    /// timed out after sending. A refusal with a status, or the user's cancellation, is certain.
    /// </summary>
    public static bool IsReceiptUncertain(Exception exception) => exception switch
    {
        HttpRequestException http => http.StatusCode is null,
        TaskCanceledException canceled => canceled.InnerException is TimeoutException,
        IOException => true,
        _ => false,
    };
}
