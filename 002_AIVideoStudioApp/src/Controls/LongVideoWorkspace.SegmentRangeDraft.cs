namespace AIVideoStudio.App.Controls;

public sealed partial class LongVideoWorkspace
{
    /// <summary>The segment times typed in the edit dialog, before they are applied to the project.</summary>
    private sealed class SegmentRangeDraft(IEnumerable<(string Look, double Start, double End)> segments)
    {
        public (string Look, double Start, double End)[] Segments { get; private set; } = segments.ToArray();

        /// <summary>Joins neighbours of the same look into one span; returns how many were joined away.</summary>
        public int MergeSimilarAdjacent()
        {
            var merged = new List<(string Look, double Start, double End)>();
            foreach (var segment in Segments)
            {
                if (merged.Count > 0 && string.Equals(merged[^1].Look, segment.Look, StringComparison.OrdinalIgnoreCase))
                    merged[^1] = (segment.Look, merged[^1].Start, segment.End);
                else merged.Add(segment);
            }
            var joined = Segments.Length - merged.Count;
            Segments = merged.ToArray();
            return joined;
        }
    }
}
