namespace AIVideoStudio.Core.Services;

/// <summary>A model's price in cents: per call, or per second of output.</summary>
public sealed record UnitPrice(string ProviderId, string ModelId, bool IsPerCall, int PricePerCallCent, int PricePerSecondCent)
{
    /// <summary>The price of <paramref name="units"/> calls, or of that many seconds when priced per second.</summary>
    public int CostFor(int units) => units * (IsPerCall ? PricePerCallCent : PricePerSecondCent);
}
