using System.Net;

namespace AIVideoStudio.App.Pages;

/// <summary>A studio platform request the server refused, with the text to show for it.</summary>
public sealed class StudioHttpException(HttpStatusCode statusCode, string displayMessage)
    : HttpRequestException(displayMessage, null, statusCode)
{
    public string DisplayMessage { get; } = displayMessage;
}
