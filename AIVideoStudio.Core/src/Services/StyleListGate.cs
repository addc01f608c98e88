namespace AIVideoStudio.Core.Services;

/// <summary>Lets one load of the style lists run at a time, so callers waiting on it reuse what it fetched.</summary>
public static class StyleListGate
{
    private static readonly SemaphoreSlim Gate = new(1, 1);

    public static Task WaitAsync(CancellationToken cancellationToken) => Gate.WaitAsync(cancellationToken);

    public static void Release() => Gate.Release();
}
