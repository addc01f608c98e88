namespace AIVideoStudio.Core.Services;

/// <summary>
/// How a batch of reference photos becomes jobs: optionally one job replicating each chunk of references,
/// plus <see cref="Variations"/> new images per reference.
/// </summary>
public sealed record PhotoReferenceBatchPlan(bool ReplicateFirst, int Variations, int ReferenceCount)
{
    /// <summary>Images made per reference; with neither replication nor variations each reference still gets one.</summary>
    public int PerReference => Math.Max(1, (ReplicateFirst ? 1 : 0) + Math.Max(0, Variations));

    /// <summary>The references in order, in chunks of at most <paramref name="size"/>.</summary>
    public IReadOnlyList<IReadOnlyList<string>> Chunk(IReadOnlyList<string> references, int size) =>
        references.Chunk(size).Select(chunk => (IReadOnlyList<string>)chunk).ToList();
}
