using System.Collections.ObjectModel;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// The app's state behind the shell and every page: the status bar, navigation requests, the
/// signed-in account, and the job list that the core's runner works through (MainViewModel.Jobs.cs).
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    private readonly IUiDispatcher _ui;
    private string? _identity;

    /// <summary>
    /// <paramref name="backgroundMode"/>: the app runs without its window, so prepared jobs are
    /// started one after another rather than left running in the background.
    /// </summary>
    public MainViewModel(IUiDispatcher ui, IAssetPicker picker, bool backgroundMode)
    {
        _ui = ui;
        BackgroundMode = backgroundMode;
        AddLog = AddLogPublic;
        ShowSignedInIdentity();
        Services.SettingsChanged += OnSettingsChanged;
        LoadJobs();
    }

    public bool BackgroundMode { get; }

    public SettingsViewModel Settings { get; } = new();

    [ObservableProperty] private string _statusBar = "";

    /// <summary>The shell shows each new text once, as an error dialog.</summary>
    [ObservableProperty] private string _jobFailureNotice = "";

    /// <summary>A page is preparing a submission that will become a job.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsRunning))] private bool _isPreparingSubmission;

    /// <summary>Work is under way, so an update waits until it is done.</summary>
    public bool IsRunning => IsPreparingSubmission || Jobs.Any(job => job.IsActive);

    /// <summary>Raised with a shell navigation tag ("shoot-photo", "garment:&lt;id&gt;", …).</summary>
    public event Action<string>? NavigationRequested;

    public void RequestNavigation(string tag) => NavigationRequested?.Invoke(tag);

    /// <summary>Back to the development styles, which the print center holds.</summary>
    public Task GoDevelopmentAsync()
    {
        RequestNavigation("print-center");
        return Task.CompletedTask;
    }

    /// <summary>Writes a line to the app log, for pages that report long work.</summary>
    public Action<string> AddLog { get; }

    public void AddLogPublic(string text) => Services.Logger.Write(text);

    public bool IsSignedIn => CloudIdentity.IsSignedIn(Services.Settings);

    [ObservableProperty] private string _accountEmailText = "";
    [ObservableProperty] private string _accountSubaccountText = "";
    [ObservableProperty] private string _accountBalanceText = "";

    /// <summary>The signed-in account's own cloud jobs with what each was charged (对账明细).</summary>
    public ObservableCollection<CloudManagedJob> ReconciliationJobs { get; } = [];

    [ObservableProperty] private string _reconciliationSummary = "";

    /// <summary>Reads the account and its balance again from the cloud.</summary>
    [RelayCommand]
    private async Task RefreshAccountAsync()
    {
        var settings = Services.Settings;
        if (!CloudIdentity.IsSignedIn(settings))
        {
            ShowSignedInIdentity();
            return;
        }
        try
        {
            var mainAccount = CloudIdentity.IsUsingMainAccount(settings);
            var (account, subaccounts) = await new CloudAccountClient(Services.HttpClient, Services.Logger.Write).MeAsync(
                CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl),
                (mainAccount ? settings.CloudAccountToken : settings.CloudSubaccountToken)!);
            AccountEmailText = CloudIdentity.SignedInEmail(settings) ?? account.Email;
            AccountSubaccountText = mainAccount ? $"{subaccounts.Count} 个子账号" : "子账号 · 主账号 " + account.Email;
            AccountBalanceText = $"¥{account.BalanceCent / 100m:N2}";
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException or InvalidDataException)
        {
            Services.Logger.Write("刷新账户失败：" + error.Message);
            StatusBar = "账户信息没有刷新：" + error.Message;
        }
    }

    /// <summary>Forgets the sessions; the emails stay so the next sign-in starts with them.</summary>
    [RelayCommand]
    private void SignOut()
    {
        var settings = Services.CloneCurrentSettings();
        settings.CloudAccountToken = settings.CloudSubaccountToken = settings.CloudUserAccessToken = null;
        settings.CloudSubaccountId = settings.CloudMainAccountId = null;
        settings.CloudUserExpiresAt = null;
        Services.SaveSettings(settings);
        ShowSignedInIdentity();
    }

    public Task ResetAndLoadReconciliationAsync()
    {
        ReconciliationJobs.Clear();
        ReconciliationSummary = "正在读取…";
        return ReloadReconciliationAsync();
    }

    public async Task ReloadReconciliationAsync()
    {
        var settings = Services.Settings;
        if (!CloudIdentity.IsUsingMainAccount(settings)) return;
        var page = await new CloudManagementClient(Services.HttpClient).GetMyJobsAsync(
            CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl), settings.CloudAccountToken!, null, 1, CancellationToken.None);
        ReconciliationJobs.Clear();
        foreach (var job in page.Items) ReconciliationJobs.Add(job);
        ReconciliationSummary = $"共 {page.Total} 个任务，本页已扣费 ¥{page.Items.Sum(job => job.BilledCent) / 100m:N2}";
    }

    /// <summary>The window closed: jobs stop without being marked and resume at the next start.</summary>
    public void Shutdown()
    {
        Services.SettingsChanged -= OnSettingsChanged;
        Services.Runner.JobUpdated -= OnJobUpdated;
        Services.Runner.Dispose();
    }

    private void OnSettingsChanged() => OnUi(() =>
    {
        if (Identity(Services.Settings) == _identity) return;
        OnPropertyChanged(nameof(IsSignedIn));
        ShowSignedInIdentity();
    });

    private static string Identity(AppSettings settings) => CloudIdentity.SignedInEmail(settings) + "|" + CloudIdentity.IsUsingMainAccount(settings);

    private void ShowSignedInIdentity()
    {
        var settings = Services.Settings;
        AccountEmailText = CloudIdentity.SignedInEmail(settings) ?? "未登录";
        AccountSubaccountText = !CloudIdentity.IsSignedIn(settings) ? ""
            : CloudIdentity.IsUsingMainAccount(settings) ? "主账号" : "子账号 · 主账号 " + CloudIdentity.ParentAccountEmail(settings);
        AccountBalanceText = "";
        _identity = Identity(settings);
    }

    private void OnUi(Action action)
    {
        if (_ui.HasThreadAccess) action();
        else _ui.Post(action);
    }
}
