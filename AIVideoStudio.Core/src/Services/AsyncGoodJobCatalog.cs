namespace AIVideoStudio.Core.Services;

/// <summary>The paid asynchronous jobs of the garment library.</summary>
public static class AsyncGoodJobCatalog
{
    /// <summary>A kind of paid job: its code and what it is called.</summary>
    public sealed record Entry(string Code, string Name);

    public static readonly Entry Board = new(CloudGarmentClient.BoardOperationKey, "搭配图");
    public static readonly Entry StylingAnalysis = new("garment.styling-analysis", "风格分析");
}
