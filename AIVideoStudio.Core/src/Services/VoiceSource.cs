namespace AIVideoStudio.Core.Services;

/// <summary>How a saved voice was made.</summary>
public static class VoiceSource
{
    /// <summary>Extracted from an uploaded sample of the user's own voice.</summary>
    public const string Clone = "clone";
}
