namespace AIVideoStudio.Core.Services;

/// <summary>How many outfit boards are generated at once.</summary>
public static class BoardConcurrencyPolicy
{
    /// <summary>The jobs setting, held to 1–4: boards are billed image calls, so a larger setting does not multiply them.</summary>
    public static int Limit(AppSettings settings) => Math.Clamp(settings.MaxConcurrentJobs, 1, 4);
}
