using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// What the user did about a style's analysis on this computer: when a paid request was confirmed,
/// and since when its result is being waited for after an interrupted payment return. One JSON file
/// per style under style-library-cache/analysis-depot.
/// </summary>
public sealed class AnalysisDepot
{
    private sealed record State(long UserActionAt, long PollingSince);

    private static readonly object Gate = new();
    private readonly string _file;

    private AnalysisDepot(string file) => _file = file;

    public static AnalysisDepot ForStyleAsync(string styleId) =>
        new(Path.Combine(AppPaths.RootDirectory, "style-library-cache", "analysis-depot",
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(styleId)))[..16] + ".json"));

    public Task RecordUserActionAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Update(state => state with { UserActionAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
        return Task.CompletedTask;
    }

    public void StartPolling() => Update(state => state with { PollingSince = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });

    private void Update(Func<State, State> change)
    {
        lock (Gate)
        {
            var state = File.Exists(_file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(_file)) ?? new State(0, 0) : new State(0, 0);
            Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
            File.WriteAllText(_file, JsonSerializer.Serialize(change(state)));
        }
    }
}
