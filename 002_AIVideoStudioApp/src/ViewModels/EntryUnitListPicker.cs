namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// A unit-list pick made in another step before the batch page is shown: it is held here and
/// applied once the page is open.
/// </summary>
public static class EntryUnitListPicker
{
    private static Action? _pending;

    public static void Queue(Action pick) => Interlocked.Exchange(ref _pending, pick);

    /// <summary>Applies the held pick, once.</summary>
    public static void CommitPendingPick() => Interlocked.Exchange(ref _pending, null)?.Invoke();
}
