namespace AIVideoStudio.Core.Services;

/// <summary>The cloud speech service's refusals.</summary>
public static class IntelliTts
{
    /// <summary>A request the speech service refused with a message meant for the user (HTTP 400, 409 or 422).</summary>
    public sealed class FriendlyUserException(string message, Exception? inner = null) : Exception(message, inner);
}
