namespace AIVideoStudio.Core.Services;

/// <summary>Tells the history's detail pane whether what it shows has changed since it was last built.</summary>
public sealed class HistoryDetailRefresh
{
    private string? _key;
    private string? _fingerprint;

    /// <summary>True, and remembered, when the entry or its fingerprint differs from the last build.</summary>
    public bool NeedsRebuild(string key, string fingerprint)
    {
        if (key == _key && fingerprint == _fingerprint) return false;
        (_key, _fingerprint) = (key, fingerprint);
        return true;
    }

    /// <summary>Forgets the last build, so the next call rebuilds.</summary>
    public void Reset() => (_key, _fingerprint) = (null, null);
}
