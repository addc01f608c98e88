/*
 * Checks reachability with a bare TCP connect; no HTTP request is made.
 */
using System.Net.Sockets;

namespace AIVideoStudio.Core.Services;

public static class RendererProbe
{
    /// <summary>Whether the renderer's host answers on its port within three seconds.</summary>
    public static async Task<bool> ReachableAsync(Uri address, CancellationToken cancellationToken)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // A linked source lets both the caller and the three-second limit stop the connect.
        limit.CancelAfter(TimeSpan.FromSeconds(3));
        using var client = new TcpClient();
        try
        {
            await client.ConnectAsync(address.Host, address.Port, limit.Token);
            return true;
        }
        catch (Exception ex) when (ex is SocketException || ex is OperationCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // A refusal or the time limit gives false, while the caller's own cancellation
            // propagates.
            return false;
        }
    }
}
