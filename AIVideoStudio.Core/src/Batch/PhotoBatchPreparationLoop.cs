namespace AIVideoStudio.Core.Batch;

/// <summary>Prepares and queues the units of a batch, a few at a time, reporting each one.</summary>
public static class PhotoBatchPreparationLoop
{
    public sealed record Result(int Submitted, int Failed);

    /// <summary>
    /// Runs <paramref name="prepare"/> for every item, at most <paramref name="concurrency"/> at
    /// once. After each item: <paramref name="progress"/> (items done, total), then
    /// <paramref name="submitted"/> (its index, items queued so far) or <paramref name="failed"/>
    /// (its index, the error); one failure doesn't stop the others. Cancelling stops the items not
    /// yet started and ends with <see cref="OperationCanceledException"/>.
    /// </summary>
    public static async Task<Result> RunAsync<T>(IReadOnlyList<T> items, Func<int, T, Task> prepare,
        Action<int, int>? progress, Action<int, int>? submitted, Action<int, Exception>? failed, Action<int>? started,
        CancellationToken cancellationToken, int concurrency)
    {
        using var slots = new SemaphoreSlim(Math.Max(1, concurrency));
        int done = 0, queued = 0, failures = 0;
        var runs = new List<Task>();
        for (var index = 0; index < items.Count; index++)
        {
            try
            {
                await slots.WaitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            var current = index;
            started?.Invoke(current);
            runs.Add(Task.Run(async () =>
            {
                try
                {
                    await prepare(current, items[current]);
                    var count = Interlocked.Increment(ref queued);
                    submitted?.Invoke(current, count);
                }
                catch (Exception error)
                {
                    Interlocked.Increment(ref failures);
                    failed?.Invoke(current, error);
                }
                finally
                {
                    var count = Interlocked.Increment(ref done);
                    progress?.Invoke(count, items.Count);
                    slots.Release();
                }
            }, CancellationToken.None));
        }
        await Task.WhenAll(runs);
        cancellationToken.ThrowIfCancellationRequested();
        return new Result(queued, failures);
    }
}
