using System.Runtime.CompilerServices;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// One planning of supplier imports with a promotion client: the first with a client launches the
/// capture of its products; once that planning ends, later ones with the same client reuse it.
/// </summary>
public sealed class ReservedCaptureHandoff(QianchuanPromotionClient client) : IDisposable
{
    private static readonly ConditionalWeakTable<QianchuanPromotionClient, object> Launched = new();

    public bool FirstLaunch { get; } = !Launched.TryGetValue(client, out _);

    public void Dispose() => Launched.AddOrUpdate(client, new object());
}
