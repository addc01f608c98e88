namespace AIVideoStudio.Core.Services;

/// <summary>Holds a named mutex for the life of the process; <see cref="Acquired"/> is false when another process holds it.</summary>
public sealed class SingleInstanceGuard
{
    private readonly Mutex _mutex;

    private SingleInstanceGuard(Mutex mutex, bool acquired)
    {
        _mutex = mutex;
        Acquired = acquired;
    }

    public bool Acquired { get; }

    public static SingleInstanceGuard Acquire(string name)
    {
        var mutex = new Mutex(initiallyOwned: true, name, out var createdNew);
        return new SingleInstanceGuard(mutex, createdNew);
    }
}
