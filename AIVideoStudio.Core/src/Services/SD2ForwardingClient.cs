using System.Net;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Sends requests to the SD2 video relay. A request that fails on the way (no answer, or 502, 503,
/// 504 from the relay) is built again and resent, at most three times.
/// </summary>
public sealed class SD2ForwardingClient(HttpClient http)
{
    private const int Attempts = 3;

    /// <summary>The client for interactive calls, on its own connection pool.</summary>
    public static SD2ForwardingClient Interaction { get; } = new(new HttpClient { Timeout = TimeSpan.FromMinutes(3) });

    /// <summary><paramref name="build"/> makes a fresh request for each attempt; <paramref name="label"/> names the call in errors.</summary>
    public async Task<HttpResponseMessage> Send(Func<HttpRequestMessage> build, string label, CancellationToken cancellationToken)
    {
        for (var attempt = 1; ; attempt++)
        {
            HttpResponseMessage response;
            try
            {
                using var request = build();
                response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException) when (attempt < Attempts)
            {
                await Task.Delay(TimeSpan.FromSeconds(attempt), cancellationToken).ConfigureAwait(false);
                continue;
            }
            catch (HttpRequestException error)
            {
                throw new HttpRequestException($"{label}：{error.Message}", error, error.StatusCode);
            }
            if (attempt < Attempts && response.StatusCode is HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout)
            {
                response.Dispose();
                await Task.Delay(TimeSpan.FromSeconds(attempt), cancellationToken).ConfigureAwait(false);
                continue;
            }
            return response;
        }
    }
}
