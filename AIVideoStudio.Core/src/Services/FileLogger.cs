namespace AIVideoStudio.Core.Services;

/// <summary>Appends time-stamped lines to one log file. A failed write is dropped: logging never stops the caller.</summary>
public sealed class FileLogger(string filePath)
{
    private readonly object _gate = new();

    public string FilePath { get; } = filePath;

    public void Write(string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}";
        lock (_gate)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.AppendAllText(FilePath, line);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
            }
        }
    }
}
