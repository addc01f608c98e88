using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// The order of a product's board gallery, kept in a JSON file: each card key (a pending request's
/// key, or the look it turned into) is numbered in the order it was first seen, so boards keep
/// their place when a placeholder becomes a result, and a result remembers the slot it filled.
/// </summary>
public sealed class GarmentGalleryOrder
{
    /// <summary>When a key was first seen, as its sequence number in milliseconds, and when its current try began.</summary>
    public sealed record Entry(TimeSpan FirstSeen, DateTimeOffset RetryStartedAt, string Slot);

    private sealed record Stored(long Sequence, DateTimeOffset RetryStartedAt, string Slot);

    private readonly string _path;
    private readonly Dictionary<string, Stored> _entries;

    public GarmentGalleryOrder(string path)
    {
        _path = path;
        try
        {
            _entries = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, Stored>>(File.ReadAllText(path)) ?? []
                : [];
        }
        catch (JsonException)
        {
            _entries = [];
        }
    }

    /// <summary>Numbers the keys not seen before, in the given order.</summary>
    public void AddBatch(IEnumerable<string> keys)
    {
        var changed = false;
        foreach (var key in keys)
            if (!_entries.ContainsKey(key))
            {
                _entries[key] = new Stored(Next(), DateTimeOffset.UtcNow, key);
                changed = true;
            }
        if (changed) Save();
    }

    /// <summary>The result of a request takes the request's place and slot.</summary>
    public void BindResult(string key, string result)
    {
        if (string.IsNullOrEmpty(result) || key == result) return;
        _entries[result] = _entries.TryGetValue(key, out var placeholder)
            ? placeholder with { RetryStartedAt = DateTimeOffset.UtcNow }
            : new Stored(Next(), DateTimeOffset.UtcNow, key);
        Save();
    }

    /// <summary>The slot a card fills: a finished card's original placeholder key, else its own key.</summary>
    public string Slot(string key, bool finished) =>
        finished && _entries.TryGetValue(key, out var entry) ? entry.Slot : key;

    public bool TryGetValue(string key, out Entry order)
    {
        if (_entries.TryGetValue(key, out var stored))
        {
            order = new Entry(TimeSpan.FromMilliseconds(stored.Sequence), stored.RetryStartedAt, stored.Slot);
            return true;
        }
        order = null!;
        return false;
    }

    private long Next() => _entries.Count == 0 ? 1 : _entries.Values.Max(e => e.Sequence) + 1;

    private void Save() => SettingsStore.WriteAtomic(_path, stream => JsonSerializer.Serialize(stream, _entries));
}
