namespace AIVideoStudio.Core.Services;

/// <summary>
/// The shots the units of one photo batch were planned with, kept while the batch is prepared so
/// each unit can be told what the others already took. Units may be prepared at the same time.
/// </summary>
public sealed class StyleOutfitBatchShotLedger
{
    public sealed record Entry(int UnitIndex, string Framing, string Pose, string Camera);

    private readonly List<Entry> _entries = [];

    /// <summary>Replaces what the unit was planned with (a unit prepared again keeps only its newest shots).</summary>
    public void Record(int unitIndex, IEnumerable<StyleOutfitShot> shots)
    {
        lock (_entries)
        {
            _entries.RemoveAll(entry => entry.UnitIndex == unitIndex);
            _entries.AddRange(shots.Select(shot => new Entry(unitIndex, shot.Framing.ToString(), shot.Pose, shot.Camera)));
        }
    }

    /// <summary>The shots of every other unit, in the order they were recorded.</summary>
    public IReadOnlyList<Entry> Taken(int unitIndex)
    {
        lock (_entries) return _entries.Where(entry => entry.UnitIndex != unitIndex).ToArray();
    }
}
