/*
 * Writes a white 1024-pixel square PNG under a fresh name per run into the job's subfolder and
 * returns it as the only output. Dispose cancels any write still in progress.
 */
using SkiaSharp;

namespace AIVideoStudio.Core.Services;

/// <summary>One job of the renderer stand-in (<see cref="RendererEndpoint"/>): a blank square picture per round.</summary>
public sealed class RendererJob(string subfolder, int round) : IDisposable
{
    private const int Side = 1024;
    private readonly CancellationTokenSource _lifetime = new();

    /// <summary>Why the job made nothing; null while it has not failed.</summary>
    public string? ErrorSummary { get; private set; }

    public async Task<RendererOutput?> RunAsync(CancellationToken cancellationToken)
    {
        // Either the caller's token or disposal of the job stops the write.
        using var run = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetime.Token);
        try
        {
            Directory.CreateDirectory(subfolder);
            var name = $"round{round}-{Guid.NewGuid():N}.png";
            using (var bitmap = new SKBitmap(Side, Side))
            {
                bitmap.Erase(SKColors.White);
                using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                await File.WriteAllBytesAsync(Path.Combine(subfolder, name), data.ToArray(), run.Token);
            }
            // One file entry: index 0, the subfolder's last name, type "output", plus its full
            // path.
            return new([new(0, Path.GetFileName(subfolder), "output", name)], Path.Combine(subfolder, name));
        }
        catch (IOException ex)
        {
            // Only I/O failures are recorded and turned into null; cancellation and other errors
            // propagate.
            ErrorSummary = ex.Message;
            return null;
        }
    }

    public void Dispose()
    {
        _lifetime.Cancel();
        _lifetime.Dispose();
    }
}
