namespace AIVideoStudio.Core.Services;

/// <summary>Prices and charges product analysis: a charge is held before the model is called, then settled or voided.</summary>
public interface IDetailProductionBillingSession
{
    /// <summary>The price in cents of one analysis.</summary>
    Task<int> QuoteAsync(CancellationToken token);

    /// <summary>Holds the price; the same <paramref name="journalId"/> always gives the same usage.</summary>
    Task<long> AuthorizeAsync(string journalId, CancellationToken token);

    Task SettleAsync(long usageId, CancellationToken token);

    Task VoidAsync(long usageId, CancellationToken token);
}
