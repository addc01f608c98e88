using System.Collections.Concurrent;

namespace AIVideoStudio.Core.Services;

/// <summary>One job at a time per key (for example per seed model), across the app.</summary>
public static class SerialJobScheduler
{
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Slots = new(StringComparer.Ordinal);

    /// <summary>
    /// Takes the key's slot. With <paramref name="exclusive"/> it gives false at once when another
    /// job holds it; otherwise it waits for it.
    /// </summary>
    public static async Task<bool> TryClaimJobAsync(string key, bool exclusive = false)
    {
        var slot = Slots.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        if (exclusive) return slot.Wait(0);
        await slot.WaitAsync();
        return true;
    }

    public static void ReleaseJob(string key)
    {
        if (Slots.TryGetValue(key, out var slot)) slot.Release();
    }
}
