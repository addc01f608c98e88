namespace AIVideoStudio.Core.Services;

/// <summary>A failure with a message for the user and a stable code that callers branch on.</summary>
public sealed class VideoStudioException(string message, string errorCode) : Exception(message)
{
    public string ErrorCode { get; } = errorCode;
}
