/*
 * Prices, reserves and finishes one unit of detail analysis through a CloudBillingClient built
 * from the given client, settings and log. AuthorizeAsync reserves the unit under a journal id and
 * returns a usage id, which is then passed to SettleAsync or VoidAsync.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>Analysis billed through the cloud ledger, per analysis, to the signed-in account.</summary>
public sealed class CloudDetailProductionBillingSession(HttpClient http, Func<AppSettings> settings, Action<string> log)
    : IDetailProductionBillingSession
{
    public const string ProviderId = "detail-analysis";
    public const string ModelId = "product-detail-fill";
    private readonly CloudBillingClient _billing = new(http, settings, log);

    /// <summary>
    /// The unit price comes back as a cost for a quantity of 1, one analysis.
    /// </summary>
    public async Task<int> QuoteAsync(CancellationToken token) =>
        (await _billing.GetUnitPriceAsync(ProviderId, ModelId, token, "")).CostFor(1);

    public async Task<long> AuthorizeAsync(string journalId, CancellationToken token) =>
        (await _billing.AuthorizeAsync(new BillingAuthorizeRequest(ProviderId, ModelId, 1, journalId, BillingMode.Usage,
            TaskKind: ProviderId), token)).UsageId;

    public Task SettleAsync(long usageId, CancellationToken token) => _billing.SettleAsync(usageId, 1, token);

    public Task VoidAsync(long usageId, CancellationToken token) => _billing.VoidAsync(usageId, token);
}
