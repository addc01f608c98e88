namespace AIVideoStudio.Core.Services;

/// <summary>Pairs the references of a replication job with the photos it produced, in order.</summary>
public static class ReferenceBatchAnchorMap
{
    /// <summary>Reference → output for each output that exists; references without one are left out.</summary>
    public static IEnumerable<KeyValuePair<string, string>> Map(IReadOnlyList<string> references, IReadOnlyList<string>? outputs, Action<string>? log)
    {
        outputs ??= [];
        if (outputs.Count != references.Count)
            log?.Invoke($"参考图批量：{references.Count} 张参考图得到 {outputs.Count} 张成片，按顺序对应。");
        return references.Zip(outputs)
            .Where(pair => File.Exists(pair.Second))
            .Select(pair => KeyValuePair.Create(pair.First, pair.Second))
            .ToList();
    }
}
