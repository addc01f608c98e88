using System.Net;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

// Style analysis and accessory extraction, the recovery of finished jobs, and their payment.
public partial class CloudStyleLibraryClient
{
    /// <summary>Legacy extraction, one charge per photo; the request is made once under <paramref name="key"/>.</summary>
    public Task<StyleLibraryStyle> ExtractAsync(string styleId, IReadOnlyList<string> photoIds, string key, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Post, $"styles/{Id(styleId)}/extractions", new { kind = "legacy", photoIds, key },
            cancellationToken);

    /// <summary>
    /// Starts the extraction of the style's description from up to <paramref name="images"/> photos
    /// at <paramref name="depth"/>, with the user's <paramref name="note"/>; <paramref name="reset"/> rebuilds it from nothing.
    /// </summary>
    public Task<CloudStyleJob> ExtractAsync(string styleId, string note, int images, int depth, bool reset,
        CancellationToken cancellationToken) =>
        SendAsync<CloudStyleJob>(HttpMethod.Post, $"styles/{Id(styleId)}/summary-jobs", new { note, images, depth, reset }, cancellationToken);

    /// <summary>Extracts the accessories of the photos as one charged request, made once under <paramref name="key"/>.</summary>
    public Task<StyleLibraryStyle> ExtractAccessoriesAsync(string styleId, IReadOnlyList<string> photoIds, string key,
        CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Post, $"styles/{Id(styleId)}/extractions", new { kind = "accessories", photoIds, key },
            cancellationToken);

    public sealed record AnalysisSubmission(StyleLibraryStyle Style, bool QuoteChanged);

    /// <summary>
    /// Submits the whole-group analysis <paramref name="pending"/>. A new request is kept in
    /// <paramref name="journal"/> before it is sent and dropped once the service has taken it, so
    /// that a lost answer is confirmed again under the same key. When the service's price is no
    /// longer the confirmed one, a new request is dropped and comes back with QuoteChanged, while a
    /// request already ordered (<paramref name="hasOrder"/>) throws <see cref="StyleAnalysisQuoteRefreshException"/>.
    /// </summary>
    public async Task<AnalysisSubmission> SubmitAnalysisAsync(StyleExtractionSubmission pending, StyleExtractionJournal journal,
        bool hasOrder, CancellationToken cancellationToken, bool forceRefresh = false)
    {
        if (!hasOrder) await journal.WriteAsync(pending, cancellationToken);
        StyleLibraryStyle style;
        try
        {
            style = await SendAsync<StyleLibraryStyle>(HttpMethod.Post, $"styles/{Id(pending.StyleId)}/analyses",
                new
                {
                    key = pending.Key, pending.PhotoIds, pending.DepthVersion, pending.ExpectedPriceCent, pending.RetryFromJobId,
                    forceRefresh,
                }, cancellationToken);
        }
        catch (StyleLibraryRequestException error) when (error.StatusCode == HttpStatusCode.Conflict)
        {
            if (hasOrder) throw new StyleAnalysisQuoteRefreshException(error.Message);
            await journal.ClearAsync(pending.StyleId, pending.Key, cancellationToken);
            return new AnalysisSubmission(await GetAsync(pending.StyleId, cancellationToken), true);
        }
        await journal.ClearAsync(pending.StyleId, pending.Key, cancellationToken);
        return new AnalysisSubmission(style, false);
    }

    /// <summary>Asks the service for the result of a job whose answer was lost; no new charge.</summary>
    public Task<StyleLibraryStyle> RecoverAsync(string styleId, string jobId, CancellationToken cancellationToken) =>
        SendAsync<StyleLibraryStyle>(HttpMethod.Post, $"styles/{Id(styleId)}/jobs/{Id(jobId)}/recover", null, cancellationToken);

    /// <summary>Takes over the results of finished jobs whose saving failed, without a new charge.</summary>
    public Task<Recovered> RecoverCompletedAsync(IReadOnlyList<string> jobIds, CancellationToken cancellationToken) =>
        SendAsync<Recovered>(HttpMethod.Post, "jobs/recover", new { jobIds }, cancellationToken);

    /// <summary><see cref="RecoverCompletedAsync"/>, started while the user picks where the results go.</summary>
    public Task<Recovered> RecoverCompletedCallbackAsync(IReadOnlyList<string> jobIds, CancellationToken cancellationToken) =>
        RecoverCompletedAsync(jobIds, cancellationToken);

    /// <summary>Saves the results of finished jobs to their style, for when the user could not be asked.</summary>
    public Task ApplyCompletedAsync(IReadOnlyList<string> jobIds, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, "jobs/apply", new { jobIds }, cancellationToken);

    /// <summary>Whether a failed two-step analysis of these photos can be retried from its saved first step.</summary>
    public Task<StyleAnalysisRetryPreview> PreviewAnalysisRetryAsync(string styleId, IReadOnlyList<string> photoIds,
        CancellationToken cancellationToken) =>
        SendAsync<StyleAnalysisRetryPreview>(HttpMethod.Post, $"styles/{Id(styleId)}/analyses/retry-preview", new { photoIds },
            cancellationToken);

    /// <summary>How the service runs the V5 lightweight analysis at <paramref name="priceCent"/>; refused when it does not.</summary>
    public Task<StyleAnalysisV4Capabilities> GetLightweightAnalysisSupportAsync(int priceCent, CancellationToken cancellationToken) =>
        SendAsync<StyleAnalysisV4Capabilities>(HttpMethod.Get, $"analysis-support?depth=5&priceCent={priceCent}", null, cancellationToken);

    public Task<StyleAnalysisV4Capabilities> GetStyleAnalysisV4SupportAsync(int priceCent, bool pending, CancellationToken cancellationToken) =>
        SendAsync<StyleAnalysisV4Capabilities>(HttpMethod.Get,
            $"analysis-support?depth=4&priceCent={priceCent}&pending={(pending ? "true" : "false")}", null, cancellationToken);

    /// <summary>Refused (404/501) by a service that cannot extract accessories from a whole group.</summary>
    public Task EnsureAccessoryExtractionSupportAsync(CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Get, "extraction-support", null, cancellationToken);

    // Payment: the service opens an order and gives the page to pay it on; the request runs once it is paid.

    private async Task<string> PaymentAsync(object order, CancellationToken cancellationToken) =>
        (await SendAsync<JsonElement>(HttpMethod.Post, "payments", order, cancellationToken)).GetProperty("paymentUrl").GetString()!;

    public Task<string> PrepareImageStyleAnalysisPaymentAsync(string styleId, string? batchId, IReadOnlyList<string> photoIds,
        int depthVersion, int priceCent, string? retryFromJobId, CancellationToken cancellationToken) =>
        PaymentAsync(new { kind = "analysis", styleId, batchId, photoIds, depthVersion, priceCent, retryFromJobId }, cancellationToken);

    /// <summary>Pays the legacy per-photo extraction request that the style still has pending.</summary>
    public Task<string> PrepareImageStylePaymentAsync(string styleId, CancellationToken cancellationToken) =>
        PaymentAsync(new { kind = "legacy", styleId }, cancellationToken);

    public Task<string> PrepareAccessoryAssistPaymentAsync(string styleId, string? batchId, IReadOnlyList<string> photoIds,
        CancellationToken cancellationToken) =>
        PaymentAsync(new { kind = "accessories", styleId, batchId, photoIds }, cancellationToken);

    /// <summary>The orders paid and not yet used.</summary>
    public sealed record Entitlement(IReadOnlyList<string> PaidBatchIds);

    public Task<Entitlement> RefreshEntitlementAsync(CancellationToken cancellationToken) =>
        SendAsync<Entitlement>(HttpMethod.Get, "entitlement", null, cancellationToken);

    /// <summary>Credits the gifts that came with payments whose return was missed; returns how many.</summary>
    public async Task<int> ClaimPendingGiftsCallbackAsync(CancellationToken cancellationToken) =>
        (await SendAsync<JsonElement>(HttpMethod.Post, "gifts/claim", null, cancellationToken)).GetProperty("claimed").GetInt32();
}
