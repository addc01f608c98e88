namespace AIVideoStudio.Core.Services;

/// <summary>
/// The price of a styling batch in cents: the representative samples first, the rest once the
/// samples are approved (their images, and their planning in the full workflow).
/// </summary>
public sealed record StylingBatchQuote(int Total, int Samples, long SampleCostCent, long RemainingCostCent, long PlanningCostCent)
{
    /// <summary>What approving the rest costs in images.</summary>
    public long ContinuationCostCent => RemainingCostCent;

    /// <summary>How many complete looks the batch makes.</summary>
    public int Boards => Total;
}
