using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    /// <summary>The background task last started from the style library, kept in the settings.</summary>
    public static string? LastBackgroundTaskId
    {
        get => Settings.LastBackgroundTaskId;
        set => Settings.LastBackgroundTaskId = value;
    }

    /// <summary>Writes the live settings to disk.</summary>
    public static void SaveSettings() => SaveSettings(Settings);

    /// <summary>
    /// A failed request as the user reads it: what <paramref name="description"/> names failed and why; a
    /// server-side failure adds <paramref name="pendingHint"/>, since the task may still have been taken.
    /// </summary>
    public static string ExplainResponse(HttpRequestException error, string description, string pendingHint) =>
        $"{description}失败：{error.Message}" + ((int?)error.StatusCode >= 500 ? " " + pendingHint : "");

    /// <summary>The team's renderer named in the settings (its stand-in here); null when none is set.</summary>
    public static RendererEndpoint? CreateRenderer() =>
        Uri.TryCreate(Settings.RendererBaseUrl, UriKind.Absolute, out var address)
            ? new RendererEndpoint(address, Path.Combine(AppPaths.RootDirectory, "renderer-output"))
            : null;
}
