using System.Collections.Concurrent;
using AIVideoStudio.Core.Models;

namespace AIVideoStudio.Core.Services;

/// <summary>
/// Runs queued jobs through the cloud's generation tasks: submits each shot with what the job holds
/// (its options and files; the cloud takes the shot's price, and refuses it when the balance is short),
/// waits for it, saves its output (and a photo's finish, "-后期") into the task's output folder and
/// marks the job done, failed or cancelled. Every change is saved to the <see cref="JobStore"/> at
/// once, so jobs cut off by a restart are picked up again by <see cref="ResumeInterrupted"/> without submitting (and paying for) a shot twice.
/// </summary>
public sealed class JobRunner : IDisposable
{
    private readonly JobStore _store;
    private readonly HttpClient _http;
    private readonly Func<AppSettings> _settings;
    private readonly Func<string> _outputRoot;
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _running = new();
    private readonly CancellationTokenSource _lifetime = new();
    private readonly SemaphoreSlim _slots;

    /// <summary>Runs the jobs of <paramref name="store"/>; <paramref name="outputRoot"/> gives the folder results are saved under.</summary>
    public JobRunner(JobStore store, HttpClient http, Func<AppSettings> settings, Func<string> outputRoot)
    {
        _store = store;
        _http = http;
        _settings = settings;
        _outputRoot = outputRoot;
        _slots = new SemaphoreSlim(Math.Max(1, settings().MaxConcurrentJobs));
    }

    /// <summary>How long to wait between reads of a cloud task.</summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromSeconds(3);

    /// <summary>Raised, on the thread that made it, after each change to a job has been saved.</summary>
    public event Action<JobRecord>? JobUpdated;

    /// <summary>Every job this machine knows, newest first.</summary>
    public IReadOnlyList<JobRecord> Jobs => _store.Jobs.OrderByDescending(job => job.CreatedAt).ToList();

    public bool IsRunning(string jobId) => _running.ContainsKey(jobId);

    /// <summary>
    /// Queues <paramref name="job"/>, or picks an unfinished one up again (for the history's
    /// resume): shots already submitted are only waited for. A job that is running is left alone.
    /// </summary>
    public void Enqueue(JobRecord job)
    {
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        if (!_running.TryAdd(job.Id, cancellation))
        {
            cancellation.Dispose();
            return;
        }
        if (string.IsNullOrWhiteSpace(job.WorkDirectory)) job.WorkDirectory = _store.GetWorkDirectory(job.Id);
        if (string.IsNullOrEmpty(job.CloudOwnerKey)) job.CloudOwnerKey = OwnerKey(_settings());
        job.ErrorMessage = null;
        Update(job, JobStatus.Queued, "排队中");
        _ = Task.Run(() => RunAsync(job, cancellation));
    }

    /// <summary>
    /// At start: queues again the saved jobs a restart cut off (those that allow it), and finishes
    /// the cancellations it cut off. Drafts (Pending) and jobs still being prepared are left alone.
    /// </summary>
    public int ResumeInterrupted()
    {
        var resumed = 0;
        foreach (var job in _store.Jobs.Where(job => !_running.ContainsKey(job.Id)))
        {
            if (job.Status == JobStatus.Cancelling) _ = CancelUpstreamAsync(job);
            else if (job.AllowsAutomaticResume && job.Status is JobStatus.Queued or JobStatus.Submitting or JobStatus.Running
                         or JobStatus.Generating or JobStatus.GeneratingImages or JobStatus.Checking)
            {
                Enqueue(job);
                resumed++;
            }
        }
        return resumed;
    }

    /// <summary>Stops a job that has not finished; its cloud tasks are cancelled too.</summary>
    public void Cancel(string jobId)
    {
        if (_store.Jobs.FirstOrDefault(job => job.Id == jobId) is not { } job || job.Status is >= JobStatus.Completed and not JobStatus.Cancelling) return;
        if (_running.TryGetValue(jobId, out var running))
        {
            Update(job, JobStatus.Cancelling, "正在取消");
            running.Cancel();
        }
        else _ = CancelUpstreamAsync(job);
    }

    /// <summary>Stops every job without marking it, as when the app closes; they resume at the next start.</summary>
    public void Dispose() => _lifetime.Cancel();

    private async Task RunAsync(JobRecord job, CancellationTokenSource cancellation)
    {
        var token = cancellation.Token;
        try
        {
            await _slots.WaitAsync(token);
            try
            {
                await GenerateAsync(job, token);
            }
            finally
            {
                _slots.Release();
            }
            job.CompletedAt = DateTimeOffset.Now;
            Update(job, JobStatus.Completed, "已完成");
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            await CancelUpstreamAsync(job);
        }
        catch (Exception error)
        {
            LogManager.LogWarning($"任务 {job.Id} 失败：{error.Message}", nameof(JobRunner));
            job.ErrorMessage = error.Message;
            job.CompletedAt = DateTimeOffset.Now;
            Update(job, JobStatus.Failed, "失败");
        }
        finally
        {
            _running.TryRemove(job.Id, out _);
            cancellation.Dispose();
        }
    }

    private async Task GenerateAsync(JobRecord job, CancellationToken token)
    {
        var client = Client();
        var shots = Plan(job);
        var video = shots[0].Video;
        if (video) job.VideoOutputDirectory ??= MediaOutputDirectories.ForVideoTask(_outputRoot(), job);
        else job.ImageOutputDirectory ??= MediaOutputDirectories.ForImageTask(_outputRoot(), job);
        foreach (var shot in shots.Where(shot => !IsDone(job, video, shot.Index) && TaskIdOf(job, video, shot.Index) is null))
        {
            // A submission whose answer never came may have made a task upstream; sending it again could charge twice.
            if (video ? job.VideoSubmissionUnconfirmed : job.ImageSubmissionUnconfirmed)
                throw new InvalidOperationException("上次提交没有得到云端确认，任务可能仍在生成；请先在任务历史查询已有结果。");
            SetUnconfirmed(job, video, true);
            Update(job, JobStatus.Submitting, $"正在提交 {shot.Index + 1}/{shots.Count}");
            string taskId;
            try
            {
                taskId = await client.SubmitAsync(new(job.Id, shot.Index, LiveItems(job) is not null ? "live" : video ? "video" : "image", shot.Prompt,
                        shot.AspectRatio, shot.Resolution, shot.Seconds, !video && job.PhotoFinish is { Enabled: true }, Options(job, video, shot.Index)),
                    shot.References.Select(path => ("references", path)).Concat(Files(job)), token);
            }
            catch (HttpRequestException error) when (error.StatusCode is not null)
            {
                SetUnconfirmed(job, video, false);
                throw;
            }
            if (LiveItems(job) is { } clips) clips[shot.Index].CloudJobId = taskId;
            else if (video) job.RemoteTaskId = taskId;
            else job.ImageShotTaskIds[shot.Index] = taskId;
            if (!video && job.ClientShoot?.Shots.ElementAtOrDefault(shot.Index) is { } prepared) prepared.TaskId = taskId;
            job.Attempts.Add(new JobAttempt(taskId, shot.References.FirstOrDefault(), DateTimeOffset.Now));
            SetUnconfirmed(job, video, false);
        }
        foreach (var shot in shots.Where(shot => !IsDone(job, video, shot.Index)))
        {
            Update(job, JobStatus.Generating, $"生成中 {shots.Count(done => IsDone(job, video, done.Index))}/{shots.Count}");
            var task = await WaitAsync(client, TaskIdOf(job, video, shot.Index)!, token);
            if (task.Status != "succeeded")
                throw new InvalidOperationException(task.Error ?? (task.Status == "cancelled" ? "云端任务已被取消。" : "云端生成失败。"));
            var output = task.Outputs?.FirstOrDefault() ?? throw new InvalidOperationException("云端任务没有返回结果。");
            var file = OutputPath(job, video, shot.Index);
            await client.DownloadAsync(output, file, token);
            // The photo finish (后期) comes back as a second output, saved beside the original.
            if (!video && job.PhotoFinish is { Enabled: true } && task.Outputs!.ElementAtOrDefault(1) is { } finished)
                await client.DownloadAsync(finished, PhotoFinishPath(file), token);
            if (LiveItems(job) is { } clips) clips[shot.Index].OutputPath = file;
            else if (video) job.OutputVideoPath = file;
            else job.ImageOutputPaths.Add(file);
        }
    }

    private async Task<CloudGenerationClient.RemoteTask> WaitAsync(CloudGenerationClient client, string taskId, CancellationToken token)
    {
        while (true)
        {
            await Task.Delay(PollInterval, token);
            var task = await client.GetAsync(taskId, token);
            if (task.Status is "succeeded" or "failed" or "cancelled") return task;
        }
    }

    /// <summary>Cancels the job's unfinished cloud tasks (best effort) and marks it cancelled.</summary>
    private async Task CancelUpstreamAsync(JobRecord job)
    {
        var open = job.ImageShotTaskIds.Where(pair => !IsDone(job, false, pair.Key)).Select(pair => pair.Value).ToList();
        if (job.RemoteTaskId is { Length: > 0 } remote && !IsDone(job, true, 0)) open.Add(remote);
        open.AddRange((LiveItems(job) ?? []).Select((clip, index) => IsDone(job, true, index) ? null : clip.CloudJobId)
            .Where(id => !string.IsNullOrEmpty(id)).Select(id => id!));
        foreach (var taskId in open)
        {
            try
            {
                await Client().CancelAsync(taskId, CancellationToken.None);
            }
            catch (Exception error) when (error is HttpRequestException or InvalidOperationException)
            {
                LogManager.LogWarning($"取消云端任务 {taskId} 失败：{error.Message}", nameof(JobRunner));
            }
        }
        job.Usage = "已取消：用户停止了任务";
        job.CompletedAt = DateTimeOffset.Now;
        Update(job, JobStatus.Cancelled, "已取消");
    }

    private sealed record Shot(int Index, bool Video, string Prompt, IReadOnlyList<string> References, string AspectRatio, string Resolution, double Seconds);

    /// <summary>What the job asks the cloud for: its image count in image shots, one video per live reference, or one video.</summary>
    private List<Shot> Plan(JobRecord job)
    {
        var references = job.AllImagePaths.Where(File.Exists).ToList();
        var prompt = string.IsNullOrWhiteSpace(job.AuthoredPrompt) ? job.Title : job.AuthoredPrompt;
        return job.TaskKind switch
        {
            // A prepared client shoot sends each shot with its own prompt, pictures and aspect.
            JobTaskKind.ClientShoot when job.ClientShoot is { Shots.Count: > 0 } spec =>
                spec.Shots.Select((shot, index) => new Shot(index, false, shot.Prompt, shot.ReferencePaths.Where(File.Exists).ToList(),
                    ClientShootAspect.ForShot(job.AspectRatioOverride, shot.AspectRatio), job.ImageResolution ?? "2K", 0)).ToList(),
            JobTaskKind.Image or JobTaskKind.ClientShoot or JobTaskKind.StyleImage =>
                Enumerable.Range(0, Math.Max(1, job.ImageGenerationCount))
                    .Select(index => new Shot(index, false, prompt, references, job.AspectRatioOverride ?? "3:4", job.ImageResolution ?? "2K", 0))
                    .ToList(),
            // A live job makes a clip of each reference picture, worn with the products by the person.
            JobTaskKind.Live when LiveItems(job) is not null =>
                job.LiveVideo!.ReferencePaths.Select((reference, index) => new Shot(index, true, prompt,
                    new[] { reference, job.LiveVideo.IdentityPath }.Concat(job.LiveVideo.ProductPaths).OfType<string>().Where(File.Exists).ToList(),
                    job.AspectRatioOverride ?? "9:16", _settings().DefaultVideoResolution, job.VideoExecutionSeconds ?? 5)).ToList(),
            JobTaskKind.Video or JobTaskKind.Live or JobTaskKind.ImageToVideo =>
                [new Shot(0, true, prompt, references, job.AspectRatioOverride ?? "9:16", _settings().DefaultVideoResolution,
                    job.VideoExecutionSeconds ?? (job.ReferenceSeconds > 0 ? job.ReferenceSeconds : 5))],
            _ => throw new NotSupportedException($"生成队列不处理这类任务：{job.TaskKind}")
        };
    }

    /// <summary>What the composer set on the job, by name, as the request carries it; a photo shot's framing is its entry of the plan.</summary>
    private static Dictionary<string, string?> Options(JobRecord job, bool video, int shot) => video
        ? new()
        {
            ["mode"] = job.Mode, ["method"] = job.Method, ["templateId"] = job.TemplateId, ["preserveVideoIdentity"] = job.PreserveVideoIdentity.ToString(),
            ["sceneEdit"] = job.SceneEdit is { } edit ? VideoSceneEdit.Injection(edit) : null,
            ["removedAccessories"] = string.Join("、", job.RemovedVideoAccessories.Select(VideoAccessoryRemoval.DisplayName).Concat(job.RemovedVideoAccessoriesCustom)),
            ["speechAsset"] = job.SpeechAssetToken,
            ["replacementScope"] = job.ReplacementScope.ToString(), ["replacementScopeOther"] = job.ReplacementScopeOther,
        }
        : new()
        {
            ["captureMode"] = job.PhotoCaptureMode.ToString(), ["lineSet"] = job.PhotoLineSet, ["textCompanions"] = job.PhotoTextCompanions,
            ["framing"] = job.ImageFramingPlan.Count > shot ? job.ImageFramingPlan[shot].ToString() : null,
        };

    /// <summary>The files a job sends beside its pictures: the reference video it sends, the applied workflow's speech audio, the scene's background, the style tone and photo backgrounds.</summary>
    private static IEnumerable<(string Part, string Path)> Files(JobRecord job) =>
        new[] { ("video", job.SendReferenceVideo ? job.VideoPath : null), ("speech", job.SpeechAssetToken), ("background", job.SceneEdit?.BackgroundImagePath), ("styleTone", job.StyleToneTargetPath) }
            .Concat(job.PhotoBackgroundPaths.Select(path => ("backgrounds", (string?)path)))
            .Where(file => File.Exists(file.Item2)).Select(file => (file.Item1, file.Item2!));

    /// <summary>The clips of a live job, one per reference picture; null for any other job.</summary>
    private static List<LiveVideoItem>? LiveItems(JobRecord job)
    {
        if (job.TaskKind != JobTaskKind.Live || job.LiveVideo is not { ReferencePaths.Count: > 0 } live) return null;
        while (live.Items.Count < live.ReferencePaths.Count) live.Items.Add(new LiveVideoItem());
        return live.Items;
    }

    private static string? TaskIdOf(JobRecord job, bool video, int index) =>
        LiveItems(job) is { } clips ? clips[index].CloudJobId is { Length: > 0 } clip ? clip : null
        : video ? job.RemoteTaskId is { Length: > 0 } remote ? remote : null : job.ImageShotTaskIds.GetValueOrDefault(index);

    private static bool IsDone(JobRecord job, bool video, int index)
    {
        var file = OutputPath(job, video, index);
        return File.Exists(file) && (LiveItems(job) is { } clips ? clips[index].OutputPath == file
            : video ? job.OutputVideoPath == file : job.ImageOutputPaths.Contains(file));
    }

    /// <summary>Where a photo's finish (后期) is saved: beside the photo, its name ending in "-后期".</summary>
    public static string PhotoFinishPath(string photo) => Path.ChangeExtension(photo, null) + "-后期.png";

    private static string OutputPath(JobRecord job, bool video, int index) => video
        ? Path.Combine(job.VideoOutputDirectory ?? "", MediaOutputDirectories.SafeName(job.Title, "视频")
            + (LiveItems(job) is null ? "" : $"-{index + 1:00}") + ".mp4")
        : Path.Combine(job.ImageOutputDirectory ?? "", $"{MediaOutputDirectories.SafeName(job.Title, "图片")}-{index + 1:00}.png");

    private void SetUnconfirmed(JobRecord job, bool video, bool unconfirmed)
    {
        if (video) job.VideoSubmissionUnconfirmed = unconfirmed;
        else job.ImageSubmissionUnconfirmed = unconfirmed;
        _store.Save(job);
    }

    private void Update(JobRecord job, JobStatus status, string detail)
    {
        job.Status = status;
        job.StatusDetail = detail;
        _store.Save(job);
        TaskDiagnostics.RecordState(AppPaths.RootDirectory, job);
        JobUpdated?.Invoke(job);
    }

    private CloudGenerationClient Client()
    {
        var settings = _settings();
        return new CloudGenerationClient(_http, CloudEndpointConfiguration.RequireConfiguredBaseUrl(settings.CloudBaseUrl), CloudIdentity.ActiveToken(settings));
    }

    /// <summary>The signed-in account as the history page keys jobs: base URL, then the session's kind and subject.</summary>
    private static string OwnerKey(AppSettings settings) =>
        CloudTokenClaims.Read(CloudIdentity.ActiveToken(settings)) is { } claim
            ? (settings.CloudBaseUrl ?? "").TrimEnd('/') + "|" + claim.Kind + ":" + claim.Subject
            : "";
}
