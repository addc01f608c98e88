using System.Diagnostics;

namespace AIVideoStudio.App;

/// <summary>Opens links and files with the programs the system has for them.</summary>
public static class Launcher
{
    public static async Task<bool> LaunchUriAsync(Uri uri) => await global::Windows.System.Launcher.LaunchUriAsync(uri);
}
