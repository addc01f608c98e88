namespace AIVideoStudio.Core.Services;

public static class WorkspaceMaterialPreparation
{
    private const int Parallel = 4;

    /// <summary>
    /// Fetches the local file of every item, four at a time, and returns the paths in the items'
    /// order. Progress is told as (done, total) on the caller's context; a file that is not there
    /// after loading fails the whole set.
    /// </summary>
    public static async Task<string[]> LoadOrderedAsync<T>(IReadOnlyList<T> items, Func<T, CancellationToken, Task<string>> load,
        Action<int, int>? progress, CancellationToken cancellationToken)
    {
        var paths = new string[items.Count];
        var done = 0;
        using var gate = new SemaphoreSlim(Parallel);
        progress?.Invoke(0, items.Count);
        await Task.WhenAll(items.Select(async (item, index) =>
        {
            await gate.WaitAsync(cancellationToken);
            try { paths[index] = await load(item, cancellationToken); }
            finally { gate.Release(); }
            if (string.IsNullOrWhiteSpace(paths[index]) || !File.Exists(paths[index]))
                throw new FileNotFoundException("素材下载后不存在。", paths[index]);
            progress?.Invoke(Interlocked.Increment(ref done), items.Count);
        }));
        return paths;
    }
}
