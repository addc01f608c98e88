using System.Collections.ObjectModel;
using System.Net;
using System.Text.Json;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// The job list: every job of the data folder, newest first. Queued jobs are handed to the core's
/// <see cref="JobRunner"/> (Services.Runner); jobs that a page runs itself are only kept here and in
/// the job store so the history shows them.
/// </summary>
public sealed partial class MainViewModel
{
    // Jobs a page runs itself in this session, and jobs to forget once their cancellation is done.
    private readonly HashSet<string> _pageRun = new(StringComparer.Ordinal);
    private readonly HashSet<string> _removing = new(StringComparer.Ordinal);

    /// <summary>How long after it was made an interrupted job is still looked up by itself (自动查询窗口).</summary>
    public static readonly TimeSpan ResumeRecheckWindow = TimeSpan.FromMinutes(60);

    public ObservableCollection<JobItemViewModel> Jobs { get; } = [];

    public ObservableCollection<JobItemViewModel> SelectedJobs { get; } = [];

    [ObservableProperty] private JobItemViewModel? _selectedJob;

    public void EnqueueClientShoot(JobRecord job) => Services.Runner.Enqueue(job);

    public void EnqueueLiveVideo(JobRecord job) => Services.Runner.Enqueue(job);

    /// <summary>Client board jobs run on the pages that start them; each change is kept and shown.</summary>
    public void AddClientBoardJob(JobRecord job) => Track(job);

    public void RefreshClientBoardJob(JobRecord job) => Track(job);

    public void RegisterOrUpdateOotdJob(JobRecord job) => Track(job);

    public void Cancel(JobItemViewModel job) => Services.Runner.Cancel(job.Id);

    /// <summary>Anything but a job that has started; a queued one is cancelled first.</summary>
    public bool CanRemoveHistory(JobItemViewModel job) => !job.IsActive || job.Record.Status == JobStatus.Queued;

    /// <summary>Forgets the job here; its files stay on disk.</summary>
    public void Remove(JobItemViewModel job)
    {
        if (Services.Runner.IsRunning(job.Id))
        {
            _removing.Add(job.Id);
            Services.Runner.Cancel(job.Id);
            return;
        }
        Forget(job);
    }

    /// <summary>A draft: made but never started, nothing sent to the cloud.</summary>
    public bool CanQueueDraft(JobItemViewModel job) =>
        job.Record.Status == JobStatus.Pending && !Services.Runner.IsRunning(job.Id) && !job.HasKnownImageTaskIds
        && string.IsNullOrWhiteSpace(job.Record.RemoteTaskId) && !job.Record.ImageSubmissionUnconfirmed && !job.Record.VideoSubmissionUnconfirmed;

    public void QueueDrafts(IEnumerable<JobItemViewModel> jobs)
    {
        var queued = 0;
        foreach (var job in jobs.Where(CanQueueDraft).ToList())
        {
            Services.Runner.Enqueue(job.Record);
            queued++;
        }
        StatusBar = $"已将 {queued} 个任务加入执行队列。";
    }

    /// <summary>
    /// Starts <see cref="SelectedJob"/> when it is a draft. Without <paramref name="allowBackground"/>
    /// the call returns only once the job has finished.
    /// </summary>
    public async Task<bool> StartPreparedJobAsync(bool allowBackground = true)
    {
        if (SelectedJob is not { } job || !CanQueueDraft(job)) return false;
        var finished = allowBackground ? null : UntilFinishedAsync(job.Id);
        Services.Runner.Enqueue(job.Record);
        if (finished is not null) await finished;
        return true;
    }

    public bool CanContinueHistory(JobItemViewModel job) => job.CanContinueShots && !Services.Runner.IsRunning(job.Id);

    /// <summary>
    /// Runs the job for its missing photos: tasks the cloud already has are looked up, unsent
    /// shots are sent. With <paramref name="retry"/> the old tasks are given up and every missing
    /// photo is sent again (charged again). True once the photos are made; false when the job
    /// can't continue, ends without them (a cloud task failed), or when a submission was never
    /// confirmed and only <paramref name="retry"/> may send it again.
    /// </summary>
    public async Task<bool> GenerateMissingImagesAsync(JobItemViewModel job, bool retry = false)
    {
        if (!CanContinueHistory(job)) return false;
        if (retry) StartOver(job.Record);
        else if (JobRetryFactory.HasUnconfirmedImageSubmission(job.Record)) return false;
        var finished = UntilFinishedAsync(job.Id);
        Services.Runner.Enqueue(job.Record);
        await finished;
        return job.IsComplete;
    }

    /// <summary>A job of another history folder, kept in this machine's so it can be looked up here.</summary>
    public JobItemViewModel ImportForRecovery(JobRecord record) => Find(record.Id) ?? Keep(record);

    /// <summary>Looks up the cloud task(s) of a job that has them all, without sending anything.</summary>
    public Task ResumeAsync(JobItemViewModel job)
    {
        if (!job.CanResumeRemote || Services.Runner.IsRunning(job.Id)) StatusBar = "这个任务没有可续查的云端任务。";
        else
        {
            Services.Runner.Enqueue(job.Record);
            StatusBar = $"正在查询「{job.Title}」的已有结果…";
        }
        return Task.CompletedTask;
    }

    /// <summary>Looks up the photos whose tasks the cloud has; photos never sent are left for 生成缺失图片.</summary>
    public Task RecoverImageShotsAsync(JobItemViewModel job)
    {
        var unsent = job.ImageShotTarget - job.Record.ImageShotTaskIds.Count;
        if (unsent > 0 && job.MissingShotCount > 0)
        {
            StatusBar = $"有 {unsent} 张没有云端任务号，无法续查；可以用「生成缺失图片」补生成。";
            return Task.CompletedTask;
        }
        return ResumeAsync(job);
    }

    public void ResumeLiveVideoFromCloud(JobItemViewModel job) => _ = ResumeAsync(job);

    /// <summary>Runs the job again: finished outputs are kept, the rest is sent to the cloud anew (charged).</summary>
    public void Rerun(JobItemViewModel job)
    {
        if (Services.Runner.IsRunning(job.Id)) return;
        StartOver(job.Record);
        Services.Runner.Enqueue(job.Record);
    }

    /// <summary>
    /// A new job with the same inputs and settings; <paramref name="count"/> sets its photo count.
    /// A video is kept as a draft, to be checked against the current price and started by hand.
    /// </summary>
    public void RerunAsNew(JobItemViewModel job, int? count = null)
    {
        var copy = PhotoBatchDirectory.CloneTemplate(job.Record, job.Record.Title);
        copy.WorkDirectory = "";
        copy.ImageOutputDirectory = copy.VideoOutputDirectory = copy.CloudOwnerKey = copy.LookCardPath = null;
        copy.BilledCent = null;
        foreach (var shot in copy.ClientShoot?.Shots ?? []) shot.TaskId = shot.UsageId = null;
        copy.LiveVideo?.Items.Clear();
        if (count is { } photos) copy.ImageGenerationCount = photos;
        // A prepared shoot is planned from its shots: they are taken in turn until there are as many as the count.
        if (count is { } shots && copy.ClientShoot is { Shots.Count: > 0 } shoot)
            shoot.Shots = Enumerable.Range(0, shots).Select(index =>
                JsonSerializer.Deserialize<ClientShootShot>(JsonSerializer.Serialize(shoot.Shots[index % shoot.Shots.Count]))!).ToList();
        if (job.IsImageTask)
        {
            Services.Runner.Enqueue(copy);
            StatusBar = $"已重新提交「{copy.Title}」。";
            return;
        }
        Keep(copy);
        StatusBar = $"已建立「{copy.Title}」的新任务草稿，核对报价后在任务历史里开始。";
    }

    /// <summary>
    /// Asks the cloud how each shot of an interrupted shoot stands, without sending any. When every
    /// shot has a task that did not fail, the runner fetches the results (waiting for them when all
    /// are done upstream); otherwise nothing is queued, since queuing would send shots again.
    /// </summary>
    public async Task<ClientShootRecoveryResult?> RecoverClientShootAsync(JobItemViewModel job)
    {
        var record = job.Record;
        if (record.ClientShoot is not { Shots.Count: > 0 } shoot || Services.Runner.IsRunning(record.Id)) return null;
        if (job.IsComplete) return new(true, 0, 0, 0, 0);
        var settings = Services.Settings;
        var client = new CloudGenerationClient(Services.HttpClient, CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl),
            string.IsNullOrWhiteSpace(settings.CloudSubaccountToken) ? settings.CloudAccountToken : settings.CloudSubaccountToken);
        int pending = 0, failed = 0, missing = 0, rejected = 0;
        for (var index = 0; index < shoot.Shots.Count; index++)
        {
            var taskId = record.ImageShotTaskIds.GetValueOrDefault(index) ?? shoot.Shots[index].TaskId;
            if (string.IsNullOrWhiteSpace(taskId))
            {
                missing++;
                continue;
            }
            // The runner looks shots up by these ids; a shot known only to the shoot is added.
            record.ImageShotTaskIds[index] = taskId;
            try
            {
                var task = await client.GetAsync(taskId, CancellationToken.None);
                if (task.Status is "failed" or "cancelled") rejected++;
                else if (task.Status != "succeeded") pending++;
            }
            catch (HttpRequestException error) when (error.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Forbidden)
            {
                rejected++;
            }
            catch (HttpRequestException)
            {
                failed++;
            }
        }
        if (missing > 0 || rejected > 0) return new(false, pending, failed, missing, rejected);
        var finished = pending == 0 && failed == 0 ? UntilFinishedAsync(record.Id) : null;
        Services.Runner.Enqueue(record);
        if (finished is not null) await finished;
        return new(job.IsComplete, pending, failed, 0, 0);
    }

    /// <summary>On activation: jobs cut off while running are picked up again.</summary>
    public void RecheckPendingJobs()
    {
        if (Services.Runner.ResumeInterrupted() is > 0 and var resumed) StatusBar = $"已继续 {resumed} 个中断的任务。";
    }

    /// <summary>
    /// Jobs a page ran that show as running although nothing runs them now (the app closed
    /// meanwhile) are marked failed, so they can be looked up or run again from the history.
    /// </summary>
    public void ReconcileStaleRunningJobs()
    {
        foreach (var job in Jobs.Where(job => job.IsActive && !job.Record.AllowsAutomaticResume
                                              && !_pageRun.Contains(job.Id) && !Services.Runner.IsRunning(job.Id)).ToList())
        {
            job.Record.Status = JobStatus.Failed;
            job.Record.ErrorMessage ??= "任务被中断（客户端已关闭），可在任务历史续查或重新生成。";
            job.Record.CompletedAt ??= DateTimeOffset.Now;
            Services.JobStore.Save(job.Record);
            job.Refresh();
        }
        OnPropertyChanged(nameof(IsRunning));
    }

    private void LoadJobs()
    {
        var admin = CloudAdmin.IsSignedInAsAdmin(Services.Settings);
        foreach (var record in Services.Runner.Jobs) Jobs.Add(new JobItemViewModel(record, admin));
        Services.Runner.JobUpdated += OnJobUpdated;
        Services.Runner.ResumeInterrupted();
    }

    private void OnJobUpdated(JobRecord record) => OnUi(() =>
    {
        var item = Show(record);
        if (record.Status == JobStatus.Failed) JobFailureNotice = $"「{record.Title}」失败：{record.ErrorMessage}";
        if (record.Status == JobStatus.Cancelled && _removing.Remove(record.Id)) Forget(item);
        OnPropertyChanged(nameof(IsRunning));
    });

    /// <summary>Keeps a job that a page runs.</summary>
    private void Track(JobRecord job)
    {
        // The runner must never pick such a job up by itself: it would generate it a second time.
        job.AllowsAutomaticResume = false;
        _pageRun.Add(job.Id);
        Keep(job);
        OnPropertyChanged(nameof(IsRunning));
    }

    private JobItemViewModel Keep(JobRecord job)
    {
        Services.JobStore.Save(job);
        return Show(job);
    }

    /// <summary>The job's row, added at the top when it is new.</summary>
    private JobItemViewModel Show(JobRecord record)
    {
        var index = Jobs.ToList().FindIndex(job => job.Id == record.Id);
        if (index >= 0 && ReferenceEquals(Jobs[index].Record, record))
        {
            Jobs[index].Refresh();
            return Jobs[index];
        }
        var item = new JobItemViewModel(record, CloudAdmin.IsSignedInAsAdmin(Services.Settings));
        if (index >= 0) Jobs[index] = item;
        else Jobs.Insert(0, item);
        return item;
    }

    private JobItemViewModel? Find(string id) => Jobs.FirstOrDefault(job => job.Id == id);

    private void Forget(JobItemViewModel job)
    {
        Services.JobStore.Remove(job.Id);
        Jobs.Remove(job);
        SelectedJobs.Remove(job);
        if (SelectedJob == job) SelectedJob = null;
        _pageRun.Remove(job.Id);
    }

    /// <summary>Gives up the cloud tasks of what is not done yet, so the runner sends it again.</summary>
    private static void StartOver(JobRecord record)
    {
        record.ImageShotTaskIds.Clear();
        foreach (var shot in record.ClientShoot?.Shots ?? []) shot.TaskId = shot.UsageId = null;
        if (!File.Exists(record.OutputVideoPath)) record.RemoteTaskId = null;
        record.ImageSubmissionUnconfirmed = record.VideoSubmissionUnconfirmed = false;
    }

    /// <summary>Completes once the runner reports the job done, failed or cancelled.</summary>
    private static Task UntilFinishedAsync(string jobId)
    {
        var finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnUpdate(JobRecord job)
        {
            if (job.Id != jobId || job.Status is not (JobStatus.Completed or JobStatus.Failed or JobStatus.Cancelled)) return;
            Services.Runner.JobUpdated -= OnUpdate;
            finished.TrySetResult();
        }
        Services.Runner.JobUpdated += OnUpdate;
        return finished.Task;
    }
}
