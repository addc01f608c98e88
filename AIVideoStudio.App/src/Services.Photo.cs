using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>The analysis routes the signed-in account may use.</summary>
    public static Task<AnalysisOptionSet> AnalysisOptionsAsync(CancellationToken cancellationToken) =>
        (Billing ?? new CloudBillingClient(HttpClient, () => Settings, message => Logger.Write(message))).GetAnalysisOptionsAsync(cancellationToken);

    /// <summary>The route for ordinary analysis: the one chosen in settings when usable, else the cloud's first.</summary>
    public static async Task<AnalysisOption?> ResolveAnalysisOptionAsync(CancellationToken cancellationToken) =>
        (await AnalysisOptionsAsync(cancellationToken)).ResolveForUsage(false, Settings.AnalysisOptionId);
}
