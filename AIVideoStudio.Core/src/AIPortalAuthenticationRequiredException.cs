namespace AIVideoStudio.Core;

/// <summary>The AI service refused the signed-in session; <see cref="ServiceMessage"/> is the service's own reason.</summary>
public sealed class AIPortalAuthenticationRequiredException(string message, string? serviceMessage = null) : Exception(message)
{
    public string? ServiceMessage { get; } = serviceMessage;
}
