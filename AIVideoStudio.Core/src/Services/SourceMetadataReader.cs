namespace AIVideoStudio.Core.Services;

/// <summary>Reads a source media file's metadata, holding the file open (others may only read it) until disposed.</summary>
public sealed class SourceMetadataReader
{
    public sealed class Metadata(FileStream file, TimeSpan? duration) : IDisposable
    {
        /// <summary>Null when the length cannot be read.</summary>
        public TimeSpan? Duration { get; } = duration;

        public void Dispose() => file.Dispose();
    }

    public Metadata Read(string path)
    {
        var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        return new Metadata(file, MediaFileProbe.GetDurationSeconds(path) is { } seconds ? TimeSpan.FromSeconds(seconds) : null);
    }
}
