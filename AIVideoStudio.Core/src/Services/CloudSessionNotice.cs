namespace AIVideoStudio.Core.Services;

/// <summary>
/// Tells the shell that the cloud refused the session token (HTTP 401), so it can ask the user to
/// sign in again. A notice raised while nobody listens is kept until the shell reads it.
/// </summary>
public static class CloudSessionNotice
{
    private static int _pending;

    public static event Action? Expired;

    /// <summary>Whether a notice arrived while nobody listened; reading it takes the notice.</summary>
    public static bool HasPending => Interlocked.Exchange(ref _pending, 0) == 1;

    public static void Raise()
    {
        var handlers = Expired;
        if (handlers is null) Interlocked.Exchange(ref _pending, 1);
        else handlers();
    }
}
