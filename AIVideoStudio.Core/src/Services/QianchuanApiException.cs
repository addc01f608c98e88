namespace AIVideoStudio.Core.Services;

/// <summary>The Qianchuan service refused a request; RetryAfterSeconds is set when it asked to wait.</summary>
public sealed class QianchuanApiException(string message, int? retryAfterSeconds) : Exception(message)
{
    public int? RetryAfterSeconds { get; } = retryAfterSeconds;
}
