using System.Diagnostics;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

public static partial class Services
{
    private static UpdateService? _updates;

    // Created on first use: static initializers of the other partial files may not have run yet.
    public static UpdateService Updates => _updates ??= new(HttpClient, () => Settings.CloudBaseUrl);

    /// <summary>Raised with a check that found a newer release, for the shell to offer it.</summary>
    public static event Action<UpdateCheckResult>? UpdateAvailable;

    /// <summary>Hands a check that found a newer release to the shell (<see cref="UpdateAvailable"/>).</summary>
    public static void AnnounceUpdate(UpdateCheckResult result) => UpdateAvailable?.Invoke(result);

    /// <summary>Installed by the setup program (its uninstaller sits beside the app), so it can be updated in place.</summary>
    public static bool IsInstalledCopy => File.Exists(Path.Combine(AppContext.BaseDirectory, "unins000.exe"));

    public static Task<UpdateCheckResult> CheckForUpdatesAsync(CancellationToken cancellationToken) =>
        Updates.CheckAsync(cancellationToken);

    /// <summary>Runs the downloaded setup silently over this copy; the caller then exits so its files can be replaced.</summary>
    public static void ApplyUpdateAndRestart(string setupPath) =>
        Process.Start(new ProcessStartInfo(setupPath, "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /CLOSEAPPLICATIONS")
        {
            UseShellExecute = true,
        });

    /// <summary>Opens the cloud's download page in the browser.</summary>
    public static void OpenDownloadPage() =>
        Process.Start(new ProcessStartInfo(
            CloudHttp.Url(CloudEndpointConfiguration.RequireConfiguredBaseUrl(Settings.CloudBaseUrl), "download").AbsoluteUri)
        {
            UseShellExecute = true,
        });
}
