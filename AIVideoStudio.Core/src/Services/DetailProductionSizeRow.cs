namespace AIVideoStudio.Core.Services;

/// <summary>One size of the size table and its measurements, keyed by measurement name ("衣长", "胸围").</summary>
public sealed record DetailProductionSizeRow(DetailProductionValue Size, IReadOnlyDictionary<string, DetailProductionValue> Measurements);
