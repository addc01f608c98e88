namespace AIVideoStudio.Core.Services;

public static class ManagedFileLimits
{
    /// <summary>Largest synthesized speech file the app keeps and reuses.</summary>
    public const long MaximumSpeechAudioBytes = 20L * 1024 * 1024;
}
