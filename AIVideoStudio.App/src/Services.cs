using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App;

/// <summary>The app's shared services, used as <c>Services.Logger</c>, <c>Services.Settings</c>, <c>Services.Configure(…)</c>.</summary>
public static partial class Services
{
    private static readonly object SettingsGate = new();
    private static AppSettings? _settings;

    /// <summary>The app log, on this machine (not in the movable data folder).</summary>
    public static FileLogger Logger => LogManager.Log;

    public static HttpClient HttpClient { get; } = new();

    /// <summary>The shared <see cref="Services.HttpClient"/>, under the name the upload and download code uses.</summary>
    public static class HttpClientProvider
    {
        public static HttpClient Shared => HttpClient;
    }

    /// <summary>The live settings, read from the data folder on first use (after any data-folder move has run).</summary>
    public static AppSettings Settings
    {
        get
        {
            lock (SettingsGate) return _settings ??= SettingsStore.Load();
        }
    }

    /// <summary>Raised after <see cref="SaveSettings"/> has replaced the live settings.</summary>
    public static event Action? SettingsChanged;

    public static AppSettings CloneCurrentSettings() => Settings.Clone();

    /// <summary>Writes <paramref name="settings"/> to disk, then makes it the live settings; a failed write changes nothing.</summary>
    public static void SaveSettings(AppSettings settings)
    {
        lock (SettingsGate)
        {
            SettingsStore.Save(settings);
            _settings = settings;
        }
        SettingsChanged?.Invoke();
    }

    /// <summary>The folder that finished photos and videos are saved to, created if missing.</summary>
    public static string ResolveOutputDirectory()
    {
        var settings = Settings;
        var folder = string.IsNullOrWhiteSpace(settings.OutputDirectory) ? AppPaths.DefaultOutputDirectory : settings.OutputDirectory;
        return Directory.CreateDirectory(folder).FullName;
    }
}
