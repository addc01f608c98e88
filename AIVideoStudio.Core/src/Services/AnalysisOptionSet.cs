namespace AIVideoStudio.Core.Services;

/// <summary>
/// The analysis routes the cloud offers the account, in the cloud's order of preference, with the paid
/// relay that can stand in for a route whose own quota is used up.
/// </summary>
public sealed record AnalysisOptionSet(
    IReadOnlyList<AnalysisOption> Options,
    IReadOnlyDictionary<string, bool> ProviderHasApiKey,
    string? RelayBaseUrl)
{
    private const string RelayProviderId = "relay";
    private const string EconomyPurpose = "economy";
    private const string WholeVideoPurpose = "whole-video";

    /// <summary>
    /// The preferred option when it is usable, else (when cost matters) the first economy route, else the
    /// first route with a key; null when none has one.
    /// </summary>
    public AnalysisOption? ResolveForUsage(bool costSensitive, string? preferredOptionId)
    {
        var usable = Options.Where(option => option.HasApiKey).ToList();
        return usable.FirstOrDefault(option => option.OptionId == preferredOptionId)
               ?? (costSensitive ? usable.FirstOrDefault(option => option.HasPurpose(EconomyPurpose)) : null)
               ?? usable.FirstOrDefault();
    }

    /// <summary>The first usable route meant for <paramref name="purpose"/>.</summary>
    public AnalysisOption? ResolveForPurpose(string purpose) =>
        Options.FirstOrDefault(option => option.HasApiKey && option.HasPurpose(purpose));

    /// <summary>The first usable route that can watch a whole video at once.</summary>
    public AnalysisOption? ResolveWholeVideo() => ResolveForPurpose(WholeVideoPurpose);

    /// <summary>
    /// The same model through the paid relay, for a retry after <paramref name="primary"/> failed; null when
    /// there is no relay or the primary already is it.
    /// </summary>
    public static AnalysisOption? PaidRetryRoute(AnalysisOption primary, IReadOnlyDictionary<string, bool> providerHasApiKey, string? relayBaseUrl)
    {
        if (string.IsNullOrWhiteSpace(relayBaseUrl) || primary.ProviderId == RelayProviderId) return null;
        return primary with
        {
            OptionId = primary.OptionId + "@" + RelayProviderId,
            ProviderId = RelayProviderId,
            BaseUrl = relayBaseUrl,
            HasApiKey = providerHasApiKey.TryGetValue(RelayProviderId, out var hasKey) && hasKey,
        };
    }
}
