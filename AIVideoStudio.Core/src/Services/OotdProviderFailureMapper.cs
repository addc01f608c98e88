namespace AIVideoStudio.Core.Services;

/// <summary>Names the stage an OOTD video failed at, from what failed.</summary>
public static class OotdProviderFailureMapper
{
    /// <summary>"cancelled", "renderer" (local conform/mux), "relay" (the SD2 relay), "provider-busy" (timeouts, 429, 5xx) or "provider".</summary>
    public static string Release(bool sd2, Exception? seedance, Exception? renderer, bool cancelled) =>
        cancelled ? "cancelled"
        : renderer is not null ? "renderer"
        : sd2 ? "relay"
        : seedance is TimeoutException or TaskCanceledException
            || seedance is HttpRequestException { StatusCode: System.Net.HttpStatusCode.TooManyRequests or >= System.Net.HttpStatusCode.InternalServerError }
            ? "provider-busy"
            : "provider";
}
