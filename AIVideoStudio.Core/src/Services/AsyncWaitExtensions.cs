namespace AIVideoStudio.Core.Services;

/// <summary>Awaitable forms of waits the garment library uses on its page lifetime and downloads.</summary>
public static class AsyncWaitExtensions
{
    /// <summary>True when the handle is signalled within the timeout, false when the timeout passes first.
    /// A timeout already passed checks the handle once.</summary>
    public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout)
    {
        if (timeout < TimeSpan.Zero) timeout = TimeSpan.Zero;
        var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        RegisteredWaitHandle? registration = null;
        registration = ThreadPool.RegisterWaitForSingleObject(handle, (_, timedOut) =>
        {
            done.TrySetResult(!timedOut);
            registration?.Unregister(null);
        }, null, timeout, true);
        return done.Task;
    }

    /// <summary>Streams the answer at <paramref name="uri"/> into <paramref name="path"/>, creating its folder.</summary>
    public static async Task DownloadFileAsync(this HttpClient http, Uri uri, string path, CancellationToken cancellationToken = default)
    {
        using var response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await using var file = File.Create(path);
        await response.Content.CopyToAsync(file, cancellationToken);
    }
}
