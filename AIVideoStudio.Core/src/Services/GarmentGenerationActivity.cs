namespace AIVideoStudio.Core.Services;

/// <summary>The generation request keys being submitted or queried right now, so that each key runs once at a time.</summary>
public sealed class GarmentGenerationActivity
{
    private readonly HashSet<string> _active = new(StringComparer.Ordinal);

    /// <summary>Claims the key; false when it is already running.</summary>
    public bool TryStart(string key)
    {
        lock (_active) return _active.Add(key);
    }

    public void Complete(string key)
    {
        lock (_active) _active.Remove(key);
    }
}
