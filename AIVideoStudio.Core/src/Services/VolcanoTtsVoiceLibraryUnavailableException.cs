namespace AIVideoStudio.Core.Services;

/// <summary>The voice library's speech service is not set up or not reachable on the cloud side.</summary>
public sealed class VolcanoTtsVoiceLibraryUnavailableException(string userMessage) : CloudVideoUnavailableException(userMessage);
