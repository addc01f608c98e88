using System.Globalization;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// The subaccount management page: the main account's subaccounts (in use or deleted, searched and
/// paged here), their profile, quota, state and password, and the cloud jobs of the selected one
/// with a job's detail and files. Each action ends with <see cref="Message"/> "已更新" or its error.
/// </summary>
public sealed partial class SubaccountManagementViewModel : ObservableObject
{
    private const int AccountPageSize = 20;
    private const int JobPageSize = 50;
    private readonly CloudAccountClient _accounts = new(Services.HttpClient, Services.Logger.Write);
    private readonly CloudManagementClient _management = new(Services.HttpClient);
    // What was changed on each subaccount from here in this session, newest first.
    private readonly Dictionary<int, List<string>> _audit = [];
    private CancellationTokenSource _reads = new();

    /// <summary>The owner's view of every account's jobs (全站任务) rather than subaccount management.</summary>
    public bool GlobalTasks { get; set; }
    /// <summary>Lists the deleted subaccounts instead of those in use.</summary>
    public bool Deleted { get; set; }
    public string Search { get; set; } = "";
    /// <summary>"enabled", "disabled" or "" for both.</summary>
    public string State { get; set; } = "";
    public string JobSearch { get; set; } = "";
    /// <summary>"image", "video" or "" for both.</summary>
    public string JobKind { get; set; } = "";
    public string JobStatus { get; set; } = "";
    /// <summary>Only jobs of the last this many days; 0 for all.</summary>
    public int JobDays { get; set; }

    [ObservableProperty] private bool _busy;
    [ObservableProperty] private string _message = "";

    public bool Authorized { get; private set; }
    public IReadOnlyList<SubaccountRow> Accounts { get; private set; } = [];
    public SubaccountRow? Selected { get; private set; }
    public int Page { get; private set; } = 1;
    public int Total { get; private set; }
    public bool HasNext => Page * AccountPageSize < Total;
    public string AccountPaging => $"第 {Page}/{Math.Max(1, (Total + AccountPageSize - 1) / AccountPageSize)} 页";

    public IReadOnlyList<JobRow> Jobs { get; private set; } = [];
    public int JobPage { get; private set; } = 1;
    public int JobTotal { get; private set; }
    public bool HasJobNext => JobPage * JobPageSize < JobTotal;
    public CloudManagedJob? Detail { get; private set; }
    /// <summary>Moves on with each job list read, so work for an older list can tell it is stale.</summary>
    public int WorkGeneration { get; private set; }

    public IReadOnlyList<string> Audit => Selected is { } row && _audit.TryGetValue(row.Data.Id, out var lines) ? lines : [];

    public Task LoadAsync(int page = 1) => Run(async (root, token, cancel) =>
    {
        await LoadAccounts(root, token, page, cancel);
        // The owner's view shows jobs from the start: the selected account's, else the main account's own.
        if (GlobalTasks) await LoadJobs(root, token, JobPage, cancel);
    });

    public Task LoadJobsAsync(int page) => Run((root, token, cancel) => LoadJobs(root, token, page, cancel));

    public Task SelectAsync(SubaccountRow row) => Run(async (root, token, cancel) =>
    {
        Selected = row;
        Detail = null;
        await LoadJobs(root, token, 1, cancel);
    });

    public Task SelectJobAsync(JobRow item) => LoadDetailAsync(item.Data, true);

    /// <summary>Reads the job's detail into <see cref="Detail"/>; without <paramref name="force"/> a job already shown is kept.</summary>
    public Task LoadDetailAsync(CloudManagedJob job, bool force) =>
        !force && Detail?.JobId == job.JobId && Detail.AccountId == job.AccountId ? Task.CompletedTask
            : Run(async (_, _, _) => Detail = await ReadDetailAsync(job));

    /// <summary>The job with its files, read under the identity that ran it.</summary>
    public Task<CloudManagedJob> ReadDetailAsync(CloudManagedJob job)
    {
        var (root, token) = Session();
        return _management.GetMyJobDetailAsync(root, token, Scope(job), job.JobId, _reads.Token);
    }

    /// <summary>Asks the cloud to fetch the job's results again.</summary>
    public Task ArchiveAsync(CloudManagedJob job) => Run(async (root, token, cancel) =>
    {
        await _management.RequestArchiveAsync(root, token, Scope(job), job.JobId, cancel);
        Detail = await _management.GetMyJobDetailAsync(root, token, Scope(job), job.JobId, cancel);
    });

    /// <summary>A preview of the file, downloaded to a temporary file.</summary>
    public Task<string> ReadAssetAsync(CloudJobAsset asset, CancellationToken cancellationToken)
    {
        var (root, token) = Session();
        return _management.FetchAssetAsync(root, token, asset.Url, 720, cancellationToken);
    }

    /// <summary>The file's address, for tools that read it themselves (ffmpeg).</summary>
    public string RequestAssetUrl(CloudJobAsset asset) =>
        CloudHttp.Url(Session().Root, asset.DownloadUrl ?? asset.Url ?? throw new InvalidOperationException("这个文件还没有下载地址。")).AbsoluteUri;

    public Task DownloadAssetAsync(CloudJobAsset asset, string path)
    {
        var (root, token) = Session();
        return CloudHttp.DownloadToFileAsync(Services.HttpClient, root, RequestAssetUrl(asset), token, path, _reads.Token);
    }

    /// <summary>The owner's view, read again without showing it as busy.</summary>
    public async Task RefreshGlobalTasksAsync()
    {
        try
        {
            var (root, token) = Session();
            await LoadJobs(root, token, JobPage, _reads.Token);
            if (Detail is { } shown) Detail = await ReadDetailAsync(shown);
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException or InvalidDataException or OperationCanceledException)
        {
            Services.Logger.Write("全站任务刷新失败：" + error.Message);
        }
    }

    /// <summary>The page was left: reads under way stop.</summary>
    public void CancelReads() => _reads.Cancel();

    public void ResumeReads()
    {
        if (!_reads.IsCancellationRequested) return;
        _reads.Dispose();
        _reads = new();
    }

    public Task CreateAsync(string name, string email, string password, bool unlimited, string amount) => Run(async (root, token, cancel) =>
    {
        var quota = ParseQuota(unlimited, amount);
        var created = await _accounts.CreateSubaccountAsync(root, token, name.Trim(), email.Trim(), password, quota, cancel);
        Note(created.Id, "创建账号，额度 " + QuotaText(quota));
        // The new account must not be hidden by an earlier search.
        Search = State = "";
        Deleted = false;
        await LoadAccounts(root, token, 1, cancel);
    });

    public Task ProfileAsync(string name, string email, string password) => Change(async (root, token, row, cancel) =>
    {
        var info = row.Data;
        if (name.Trim() != info.Name) info = await _accounts.RenameSubaccountAsync(root, token, info.Id, name.Trim(), cancel);
        if (!string.Equals(email.Trim(), info.Email, StringComparison.OrdinalIgnoreCase) || password.Length > 0)
            info = await _accounts.UpdateSubaccountCredentialsAsync(root, token, info.Id, email.Trim(), password, cancel);
        return (info, "修改资料");
    });

    public Task GarmentPermissionAsync(bool manageAll) => Change(async (root, token, row, cancel) =>
        (await _accounts.SetSubaccountGarmentManageAllAsync(root, token, row.Data.Id, manageAll, cancel),
            manageAll ? "允许管理全部商品" : "只能管理自己的商品"));

    public Task QuotaAsync(bool unlimited, string text) => Change(async (root, token, row, cancel) =>
    {
        var quota = ParseQuota(unlimited, text);
        return (await _accounts.SetSubaccountQuotaAsync(root, token, row.Data.Id, quota, cancel), "额度改为 " + QuotaText(quota));
    });

    public Task ToggleAsync() => Change(async (root, token, row, cancel) =>
        (await _accounts.SetSubaccountEnabledAsync(root, token, row.Data.Id, !row.Data.Enabled, cancel), row.Data.Enabled ? "停用账号" : "启用账号"));

    public Task PasswordAsync(string password) => Change(async (root, token, row, cancel) =>
    {
        if (password.Length == 0) throw new FormatException("请输入新密码。");
        return (await _accounts.UpdateSubaccountCredentialsAsync(root, token, row.Data.Id, row.Data.Email ?? "", password, cancel), "重置密码");
    });

    /// <summary>Deletes the selected subaccount, or restores it in the deleted list.</summary>
    public Task DeleteOrRestoreAsync() => Run(async (root, token, cancel) =>
    {
        if (Selected is not { } row) return;
        if (Deleted) await _accounts.RestoreSubaccountAsync(root, token, row.Data.Id, cancel);
        else await _accounts.DeleteSubaccountAsync(root, token, row.Data.Id, cancel);
        Note(row.Data.Id, Deleted ? "恢复账号" : "删除账号");
        Selected = null;
        Jobs = [];
        Detail = null;
        await LoadAccounts(root, token, Page, cancel);
    });

    public static string Time(long unixSeconds) =>
        unixSeconds <= 0 ? "—" : DateTimeOffset.FromUnixTimeSeconds(unixSeconds).ToLocalTime().ToString("yyyy-MM-dd HH:mm");

    public static string AssetStatus(string status) => status switch
    {
        "pending" or "queued" => "等待生成",
        "running" or "processing" => "生成中",
        "archiving" or "uploading" => "正在归档",
        "failed" => "失败",
        "missing" or "expired" => "文件已不在",
        _ => status
    };

    /// <summary>The quota in cents: 0 when unlimited, else the amount in yuan, which must be above 0.</summary>
    public static int ParseQuota(bool unlimited, string text)
    {
        if (unlimited) return 0;
        if (!decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var yuan) || yuan <= 0 || yuan > 10_000_000)
            throw new FormatException("限额要填大于 0 的金额（元）。");
        return (int)Math.Round(yuan * 100, MidpointRounding.AwayFromZero);
    }

    private async Task LoadAccounts(string root, string token, int page, CancellationToken cancel)
    {
        var all = Deleted ? await _accounts.ListDeletedSubaccountsAsync(root, token, cancel) : (await _accounts.MeAsync(root, token, cancel)).Subaccounts;
        var shown = all.Where(account => Search.Trim() is not { Length: > 0 } text
                                         || account.Name.Contains(text, StringComparison.OrdinalIgnoreCase)
                                         || account.Email?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
            .Where(account => State switch { "enabled" => account.Enabled, "disabled" => !account.Enabled, _ => true })
            .OrderByDescending(account => account.CreatedAt).ToList();
        Total = shown.Count;
        Page = Math.Clamp(page, 1, Math.Max(1, (Total + AccountPageSize - 1) / AccountPageSize));
        Accounts = shown.Skip((Page - 1) * AccountPageSize).Take(AccountPageSize).Select(account => new SubaccountRow(account)).ToList();
        // The selection follows the account's new state, and is dropped when it left the list.
        Selected = Selected is { } row ? all.Where(account => account.Id == row.Data.Id).Select(account => new SubaccountRow(account)).FirstOrDefault() : null;
    }

    private async Task LoadJobs(string root, string token, int page, CancellationToken cancel)
    {
        long? after = JobDays > 0 ? DateTimeOffset.UtcNow.AddDays(-JobDays).ToUnixTimeSeconds() : null;
        var result = await _management.GetMyJobsAsync(root, token, Selected?.Data.Id, Math.Max(1, page), cancel, JobSearch.Trim(), JobKind, JobStatus, after);
        JobPage = Math.Max(1, page);
        JobTotal = result.Total;
        Jobs = result.Items.Select(job => new JobRow(job)).ToList();
        WorkGeneration++;
        if (Detail is { } shown && !Jobs.Any(job => job.Data.JobId == shown.JobId && job.Data.AccountId == shown.AccountId)) Detail = null;
    }

    /// <summary>Changes the selected subaccount and records what changed.</summary>
    private Task Change(Func<string, string, SubaccountRow, CancellationToken, Task<(CloudSubaccountInfo Info, string Note)>> change) =>
        Run(async (root, token, cancel) =>
        {
            if (Selected is not { } row) return;
            var (info, note) = await change(root, token, row, cancel);
            Note(info.Id, note);
            Selected = new SubaccountRow(info);
            Accounts = Accounts.Select(account => account.Data.Id == info.Id ? Selected : account).ToList();
        });

    private async Task Run(Func<string, string, CancellationToken, Task> work)
    {
        var settings = Services.Settings;
        Authorized = CloudIdentity.IsUsingMainAccount(settings) && (!GlobalTasks || CloudAdmin.IsSignedInAsOwner(settings));
        if (!Authorized)
        {
            Accounts = [];
            Jobs = [];
            Selected = null;
            Detail = null;
            Message = GlobalTasks ? "只有站点所有者能查看全站任务。" : "请用主账号登录后再管理子账号。";
            return;
        }
        Busy = true;
        Message = "正在加载…";
        try
        {
            var (root, token) = Session();
            await work(root, token, _reads.Token);
            Message = "已更新";
        }
        catch (OperationCanceledException) when (_reads.IsCancellationRequested)
        {
            Message = "";
        }
        catch (Exception error) when (error is HttpRequestException or InvalidOperationException or InvalidDataException or FormatException)
        {
            Message = error.Message;
        }
        finally
        {
            Busy = false;
        }
    }

    private static (string Root, string Token) Session()
    {
        var settings = Services.Settings;
        return (CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl),
            settings.CloudAccountToken ?? throw new InvalidOperationException("请先登录主账号。"));
    }

    /// <summary>The subaccount a job ran under; null for the main account's own jobs.</summary>
    private static int? Scope(CloudManagedJob job) => job.IsMainIdentity ? null : job.SubaccountId;

    private void Note(int account, string text)
    {
        if (!_audit.TryGetValue(account, out var lines)) _audit[account] = lines = [];
        lines.Insert(0, $"{DateTime.Now:MM-dd HH:mm}  {text}");
    }

    private static string QuotaText(int cent) => cent == 0 ? "不限额" : $"¥{cent / 100m:N2}";
}
