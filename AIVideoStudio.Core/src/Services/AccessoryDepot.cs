using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// What the user did about a style's accessory extraction on this computer: when a paid request was
/// confirmed, and since when a payment return that was cut off is waited for. One JSON file per
/// style under style-library-cache/accessory-depot.
/// </summary>
public sealed class AccessoryDepot
{
    private sealed record State(long UserActionAt, long CallbackPendingSince);

    private static readonly object Gate = new();
    private readonly string _file;

    private AccessoryDepot(string file) => _file = file;

    public static AccessoryDepot ForStyleAsync(string styleId) =>
        new(Path.Combine(AppPaths.RootDirectory, "style-library-cache", "accessory-depot",
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(styleId)))[..16] + ".json"));

    public Task RecordUserActionAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Update(state => state with { UserActionAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), CallbackPendingSince = 0 });
        return Task.CompletedTask;
    }

    /// <summary>The payment return was interrupted: the request is not sent again, its result is waited for.</summary>
    public void PaymentCallbackPending() =>
        Update(state => state with { CallbackPendingSince = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });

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
