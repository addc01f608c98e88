using System.Diagnostics;

namespace AIVideoStudio.App;

/// <summary>Opens links and files with the programs the system has for them.</summary>
public static class Launcher
{
    public static async Task<bool> LaunchUriAsync(Uri uri) => await global::Windows.System.Launcher.LaunchUriAsync(uri);

    /// <summary>Opens each non-empty line of <paramref name="paths"/> (a path or a URL).</summary>
    public static void OpenPath(string paths)
    {
        foreach (var path in paths.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }
}
