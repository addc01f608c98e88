namespace AIVideoStudio.Core.Services;

/// <summary>The cloud video service answered that it cannot serve this now (HTTP 503).</summary>
public class CloudVideoUnavailableException(string userMessage) : Exception(userMessage)
{
    public string UserMessage { get; } = userMessage;
}
