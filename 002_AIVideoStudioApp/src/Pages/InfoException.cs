namespace AIVideoStudio.App.Pages;

/// <summary>A failure whose message is written for the user and shown as it is.</summary>
public sealed class InfoException(string message) : Exception(message);
