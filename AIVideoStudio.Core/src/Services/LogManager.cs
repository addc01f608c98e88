/*
 * Writes tagged log lines to one file and keeps a rolling window of recent cloud request timings
 * and outcomes, which AssessNetworkQuality turns into a label with latency and failure figures.
 */
namespace AIVideoStudio.Core.Services;

/// <summary>
/// The app log (on this machine, under logs/) with levelled entries, and the network quality seen by
/// the cloud requests (<see cref="CloudHttp"/> records each one).
/// </summary>
public static class LogManager
{
    private const int SampleLimit = 200;
    private static readonly Queue<(double Milliseconds, bool Failed)> Samples = new();

    public static FileLogger Log { get; } = new(Path.Combine(AppPaths.LocalDirectory, "logs", "app.log"));

    public static void LogInfo(string message, string? origin = null) => Log.Write(Entry("INFO", message, origin));

    public static void LogWarning(string message, string? origin = null) => Log.Write(Entry("WARN", message, origin));

    public static void LogException(Exception error, string message, string? origin = null) =>
        Log.Write(Entry("ERROR", message + Environment.NewLine + error, origin));

    private static string Entry(string level, string message, string? origin) =>
        string.IsNullOrEmpty(origin) ? $"[{level}] {message}" : $"[{level}] [{origin}] {message}";

    internal static void RecordRequest(TimeSpan elapsed, bool failed)
    {
        lock (Samples)
        {
            Samples.Enqueue((elapsed.TotalMilliseconds, failed));
            // The window holds at most 200 samples, and the oldest is dropped first.
            if (Samples.Count > SampleLimit) Samples.Dequeue();
        }
    }

    /// <summary>Latency and failure rate over the most recent cloud requests.</summary>
    public static NetworkQuality AssessNetworkQuality()
    {
        (double Milliseconds, bool Failed)[] samples;
        // The queue is copied under its lock, so the figures come from one snapshot while new
        // requests keep recording.
        lock (Samples) samples = Samples.ToArray();
        // With no samples, every figure is zero.
        if (samples.Length == 0) return new NetworkQuality("暂无网络样本", 0, 0, 0, 0);
        var latencies = samples.Select(sample => sample.Milliseconds).Order().ToArray();
        // This is a nearest-rank 95th percentile: with 200 samples the index is ceil(190)-1 = 189,
        // and with 10 samples it is 9, the slowest one.
        var p95 = latencies[Math.Min(latencies.Length - 1, (int)Math.Ceiling(latencies.Length * 0.95) - 1)];
        var failureRate = samples.Count(sample => sample.Failed) / (double)samples.Length;
        // The label is poor at 20% failures or a 5 s p95, fair at 5% failures or a 2 s p95, and
        // good otherwise.
        var label = failureRate >= 0.2 || p95 >= 5000 ? "网络较差" : failureRate >= 0.05 || p95 >= 2000 ? "网络一般" : "网络良好";
        return new NetworkQuality(label, samples.Length, p95, latencies.Average(), failureRate);
    }
}

public sealed record NetworkQuality(
    string Label, int SampleCount, double P95LatencyMilliseconds, double AverageLatencyMilliseconds, double SyncFailureRate);
