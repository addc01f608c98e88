namespace AIVideoStudio.Core.Services;

/// <summary>The last captured display values of an item, to raise change notifications only for what changed.</summary>
public sealed class PropertySnapshot
{
    private Dictionary<string, object> _values = [];

    /// <summary>Keeps <paramref name="values"/> and returns the names whose value differs from the previous capture.</summary>
    public IReadOnlyList<string> Update(Dictionary<string, object> values)
    {
        var changed = values.Where(pair => !_values.TryGetValue(pair.Key, out var old) || !Equals(old, pair.Value))
            .Select(pair => pair.Key).ToList();
        _values = new(values);
        return changed;
    }
}
