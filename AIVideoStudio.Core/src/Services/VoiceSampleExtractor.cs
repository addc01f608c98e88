namespace AIVideoStudio.Core.Services;

/// <summary>A voice sample for the voice library, as the file the library uploads.</summary>
public static class VoiceSampleExtractor
{
    public static async Task<FileInfo> PrepareSampleAsync(FileInfo source, TimeSpan start, int seconds, string directory,
        CancellationToken cancellationToken) =>
        new((await LocalVoiceSample.PrepareAsync(source.FullName, directory, start.TotalSeconds, seconds, cancellationToken)).Path);
}
