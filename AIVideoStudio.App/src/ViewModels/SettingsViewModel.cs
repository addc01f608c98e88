/*
 * Loads the saved settings into bindable properties and writes edits back as they happen. The
 * constructor maps the stored strings and flags to 0/1 choice indexes. Each choice index is turned
 * back into its string or flag when it is saved. Every write goes through Store: it clones the
 * current settings, applies one change and saves the clone. A failed write, or a failed attempt to
 * open a folder or file, is shown through the three status properties instead of being thrown.
 */
using System.Diagnostics;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// The settings page: cloud service address, output folder, job concurrency, generation defaults
/// and updates, each saved through <c>Services.SaveSettings</c>. The numbers are saved with the
/// Save button; the address, switches and default choices as soon as they change.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    private const double JobConcurrencyMaximum = 8;
    /// <summary>
    /// Stays false while the constructor assigns properties. The generated change hooks fire during
    /// those assignments, and SaveNow checks this flag so that loading does not write the same
    /// values straight back.
    /// </summary>
    private readonly bool _loaded;

    public SettingsViewModel()
    {
        var settings = Services.Settings;
        OutputDirectory = settings.OutputDirectory ?? AppPaths.DefaultOutputDirectory;
        CloudBaseUrl = settings.CloudBaseUrl ?? "";
        MaxConcurrentJobs = settings.MaxConcurrentJobs;
        DetailProductionConcurrency = settings.DetailProductionConcurrency;
        BoardConcurrency = settings.BoardConcurrency;
        DefaultImageGenerationCount = settings.DefaultImageGenerationCount;
        AutoUpdate = settings.AutoUpdate;
        AutoCheckUpdates = settings.AutoCheckUpdates;
        // Any stored value other than "1080p" selects index 0. The hook then saves that index as
        // "720p", and the image resolution works the same way with "4K" and "2K".
        VideoResolutionIndex = settings.DefaultVideoResolution == "1080p" ? 1 : 0;
        ImageResolutionIndex = settings.DefaultImageResolution == "4K" ? 1 : 0;
        DefaultModeIndex = settings.DefaultImageMode ? 1 : 0;
        PhotoStyleIndex = settings.RefinedPhotoStyle ? 1 : 0;
        _loaded = true;
    }

    public string DataDirectory => AppPaths.RootDirectory;

    public string AppVersion => "当前版本 " + UpdateService.CurrentVersion;

    /// <summary>No cloud service address is set, so nothing can be submitted.</summary>
    public bool HasNoProvider
    {
        get
        {
            try
            {
                // Reads the saved address rather than the CloudBaseUrl text box, so it only
                // changes once OnCloudBaseUrlChanged has stored the address. It returns true
                // exactly when the address check throws InvalidOperationException.
                CloudEndpointConfiguration.RequireConfiguredBaseUrl(Services.Settings.CloudBaseUrl);
                return false;
            }
            catch (InvalidOperationException)
            {
                return true;
            }
        }
    }

    public double DetailProductionConcurrencyMaximum => 6;
    public double BoardConcurrencyMaximum => 4;

    [ObservableProperty] private string _outputDirectory = "";
    [ObservableProperty] private string _cloudBaseUrl = "";
    [ObservableProperty] private double _maxConcurrentJobs;
    [ObservableProperty] private double _detailProductionConcurrency;
    [ObservableProperty] private double _boardConcurrency;
    [ObservableProperty] private double _defaultImageGenerationCount;
    [ObservableProperty] private bool _autoUpdate;
    [ObservableProperty] private bool _autoCheckUpdates;
    [ObservableProperty] private int _videoResolutionIndex;
    [ObservableProperty] private int _imageResolutionIndex;
    [ObservableProperty] private int _defaultModeIndex;
    [ObservableProperty] private int _photoStyleIndex;
    [ObservableProperty] private string _updateStatus = "";

    /// <summary>"Success", "Warning" or "Error", as the info bar names its severities.</summary>
    [ObservableProperty] private string _statusSeverity = "Success";
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasStatusMessage))] private string _statusHeadline = "";
    [ObservableProperty] private string _statusDetails = "";

    public bool HasStatusMessage => StatusHeadline.Length > 0;

    /// <summary>An empty folder means the default one under the data folder.</summary>
    public void SaveOutputDirectory()
    {
        var folder = OutputDirectory.Trim();
        // A blank or whitespace-only entry stores null. Any other entry is made absolute against
        // the process's current directory. An invalid path makes GetFullPath throw inside Store,
        // which reports the error. The resolved folder is reported only after a successful save.
        if (Store(settings => settings.OutputDirectory = folder.Length == 0 ? null : Path.GetFullPath(folder)))
            Report("Success", "输出目录已保存", Services.ResolveOutputDirectory());
    }

    [RelayCommand]
    private void Save()
    {
        if (!Store(settings =>
            {
                // Each number is rounded, then limited to 1 through its maximum. For example, 12
                // jobs saves as 8, and 0 saves as 1.
                settings.MaxConcurrentJobs = Clamp(MaxConcurrentJobs, JobConcurrencyMaximum);
                settings.DetailProductionConcurrency = Clamp(DetailProductionConcurrency, DetailProductionConcurrencyMaximum);
                settings.BoardConcurrency = Clamp(BoardConcurrency, BoardConcurrencyMaximum);
                settings.DefaultImageGenerationCount = Clamp(DefaultImageGenerationCount, 30);
            })) return;
        // Reads the saved values back so the page shows what was actually stored after clamping
        // and rounding. For example, 3.4 becomes 3.
        var saved = Services.Settings;
        MaxConcurrentJobs = saved.MaxConcurrentJobs;
        DetailProductionConcurrency = saved.DetailProductionConcurrency;
        BoardConcurrency = saved.BoardConcurrency;
        DefaultImageGenerationCount = saved.DefaultImageGenerationCount;
        Report("Success", "设置已保存", "同时运行的任务数在下次启动后生效。");
    }

    /// <summary>Checks for a newer release; one that is found is handed to the shell to offer.</summary>
    [RelayCommand]
    private async Task CheckUpdatesAsync()
    {
        UpdateStatus = "正在检查更新…";
        var result = await Services.CheckForUpdatesAsync(CancellationToken.None);
        // Handles three cases: a found release shows its version and size, a successful check
        // shows that the version is current, and a failure shows the result's message. Release is
        // taken as non-null whenever HasUpdate is true.
        UpdateStatus = result.HasUpdate ? $"发现新版本 {result.Release!.Version}（{result.Release.SizeDisplay}）"
            : result.Succeeded ? "已是最新版本。" : "检查更新失败：" + result.Message;
        if (result.HasUpdate) Services.AnnounceUpdate(result);
    }

    [RelayCommand]
    private void OpenDownloadPage() => Try(Services.OpenDownloadPage);

    [RelayCommand]
    private void OpenDataDirectory() => Try(() => OpenFolder(AppPaths.RootDirectory));

    [RelayCommand]
    private void OpenOutputDirectory() => Try(() => OpenFolder(Services.ResolveOutputDirectory()));

    [RelayCommand]
    private void OpenLogFile() => Try(() => Process.Start(new ProcessStartInfo(Services.Logger.FilePath) { UseShellExecute = true }));

    partial void OnCloudBaseUrlChanged(string value)
    {
        // Only the stored copy is trimmed; the text box keeps what was typed. The HasNoProvider
        // notification is raised after the save so that its getter sees the new address.
        SaveNow(settings => settings.CloudBaseUrl = value.Trim());
        OnPropertyChanged(nameof(HasNoProvider));
    }

    partial void OnAutoUpdateChanged(bool value) => SaveNow(settings => settings.AutoUpdate = value);

    partial void OnAutoCheckUpdatesChanged(bool value) => SaveNow(settings => settings.AutoCheckUpdates = value);

    partial void OnVideoResolutionIndexChanged(int value) => SaveNow(settings => settings.DefaultVideoResolution = value == 1 ? "1080p" : "720p");

    partial void OnImageResolutionIndexChanged(int value) => SaveNow(settings => settings.DefaultImageResolution = value == 1 ? "4K" : "2K");

    partial void OnDefaultModeIndexChanged(int value) => SaveNow(settings => settings.DefaultImageMode = value == 1);

    partial void OnPhotoStyleIndexChanged(int value) => SaveNow(settings => settings.RefinedPhotoStyle = value == 1);

    private void SaveNow(Action<AppSettings> change)
    {
        if (_loaded) Store(change);
    }

    /// <summary>
    /// Only IO, access, argument and not-supported errors are reported here, and the method then
    /// returns false. Any other exception escapes to the caller.
    /// </summary>
    private bool Store(Action<AppSettings> change)
    {
        try
        {
            var settings = Services.CloneCurrentSettings();
            change(settings);
            Services.SaveSettings(settings);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            Report("Error", "设置没有保存", error.Message);
            return false;
        }
    }

    /// <summary>
    /// Catches only the errors that starting a process or opening a path can raise here, and turns
    /// them into an "打不开" report.
    /// </summary>
    private void Try(Action open)
    {
        try
        {
            open();
        }
        catch (Exception error) when (error is InvalidOperationException or System.ComponentModel.Win32Exception or IOException)
        {
            Report("Error", "打不开", error.Message);
        }
    }

    private void Report(string severity, string headline, string details)
    {
        StatusSeverity = severity;
        StatusHeadline = headline;
        StatusDetails = details;
    }

    private static void OpenFolder(string folder) =>
        Process.Start(new ProcessStartInfo(Directory.CreateDirectory(folder).FullName) { UseShellExecute = true });

    /// <summary>
    /// NaN counts as 1. Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4,
    /// before the value is clamped and cast to int.
    /// </summary>
    private static int Clamp(double value, double maximum) => (int)Math.Clamp(Math.Round(double.IsNaN(value) ? 1 : value), 1, maximum);
}
