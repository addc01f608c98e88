using System.Security.Cryptography;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Isolated simulation of the detail analysis: the model's reply is the fixture file's JSON and charges are
/// simulated ledger entries kept in memory, so a run under an isolated data root spends nothing.
/// </summary>
public sealed class AutomaticModelFixture(string fixturePath, string evidencePath)
{
    public IDetailProductionModelCaller ModelCaller { get; } = new FixtureModelCaller(fixturePath);

    public AppSettings CreateIsolatedSettings() => new();

    public IDetailProductionBillingSession CreateBillingSession(AppSettings settings) => _billing;

    private readonly SimulatedBilling _billing = new();

    /// <summary>Records which fixture the run answers from (path and SHA-256) and when it was enabled.</summary>
    public void WriteEvidence() => DetailProductionJson.Write(evidencePath, new
    {
        fixture = fixturePath,
        sha256 = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(fixturePath))),
        enabledAt = DateTimeOffset.UtcNow
    });

    private sealed class FixtureModelCaller(string path) : IDetailProductionModelCaller
    {
        public Task<string> AnalyzeAsync(AppSettings settings, DetailProductionAnalysisRequest request, CancellationToken token) =>
            File.ReadAllTextAsync(path, token);
    }

    /// <summary>Free simulated charges: one usage per journal id, as the ledger gives.</summary>
    private sealed class SimulatedBilling : IDetailProductionBillingSession
    {
        private readonly Dictionary<string, long> _usages = new(StringComparer.Ordinal);

        public Task<int> QuoteAsync(CancellationToken token) => Task.FromResult(0);

        public Task<long> AuthorizeAsync(string journalId, CancellationToken token)
        {
            lock (_usages)
            {
                if (!_usages.TryGetValue(journalId, out var usage)) _usages[journalId] = usage = _usages.Count + 1;
                return Task.FromResult(usage);
            }
        }

        public Task SettleAsync(long usageId, CancellationToken token) => Task.CompletedTask;
        public Task VoidAsync(long usageId, CancellationToken token) => Task.CompletedTask;
    }
}
