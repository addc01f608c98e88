/*
 * Runs paid model grooming preview image jobs to completion and files the result as a saved look.
 * RunAsync hands each job id to a single shared task, and RunCoreAsync chooses between resuming a
 * cloud task that is already known and submitting a new one. Both paths finish in ArchiveAsync,
 * which uploads the image and records it in the preview store. Each step writes the job's State
 * and Error through ModelGroomingPreviewJobStore, so a reopened window can resume from what was
 * persisted. ModelGroomingPreview is the immutable record for one saved preview.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform;

public static class ModelGroomingPreviewRunner
{
    /// <summary>
    /// Deduplicates concurrent runs per job id: a second caller gets the same task instead of
    /// starting a second paid submit. Only runs that end still resumable ("submitted" or "pending")
    /// are removed, so a resume can run again; any other job id runs at most once per process.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Task<ModelGroomingPreviewJob>> Runs = new(StringComparer.Ordinal);

    public static Task<ModelGroomingPreviewJob> RunAsync(ModelGroomingPreviewJob job, LibraryModel model, CloudModelLibraryClient? modelClient, Action<string>? stage = null)
    {
        // Only the first caller's job is cloned and run; a later caller with the same JobId gets
        // the existing task, and its own job argument is ignored.
        var run = Runs.GetOrAdd(job.JobId, _ => RunCoreAsync(job.Clone(), model, modelClient, stage));
        _ = run.ContinueWith(t =>
        {
            // Removal goes by key and value together, so the entry is dropped only while it still
            // maps to this exact task. A newer run stored under the same id is left in place.
            if (t.IsCompletedSuccessfully && t.Result.State is "submitted" or "pending") Runs.TryRemove(new KeyValuePair<string, Task<ModelGroomingPreviewJob>>(job.JobId, t));
        }, TaskScheduler.Default);
        return run;
    }

    private static async Task<ModelGroomingPreviewJob> RunCoreAsync(ModelGroomingPreviewJob job, LibraryModel model, CloudModelLibraryClient? modelClient, Action<string>? stage)
    {
        try
        {
            // A job whose remote task is already recorded is never resubmitted here; only a job
            // without one reaches GenerateNewAsync.
            return job.HasRemoteTask ? await ResumeCloudTaskAsync(job, model, modelClient, stage) : await GenerateNewAsync(job, model, modelClient, stage);
        }
        catch (VideoStudioException ex) when (ex.ErrorCode is "ImageTaskPending" or "ImageGenerationTimeout")
        {
            ModelGroomingPreviewJobStore.Update(job.JobId, item =>
            {
                // Both error codes mean the result may still come back, so the job stays
                // resumable. It becomes "submitted" if a remote task is recorded and "pending" if
                // not, which are exactly the states RunAsync releases for another run.
                item.State = item.HasRemoteTask ? "submitted" : "pending";
                item.Error = ex.Message;
            });
            stage?.Invoke("恢复入口已保留，关闭或重新打开窗口后会自动继续。");
            return ModelGroomingPreviewJobStore.Get(job.JobId) ?? job;
        }
        catch (OperationCanceledException)
        {
            // Cancellation changes only Error and leaves State as it was, because the cloud task
            // may still finish.
            ModelGroomingPreviewJobStore.Update(job.JobId, item => item.Error = "已停止等待，云端任务仍可恢复。");
            return ModelGroomingPreviewJobStore.Get(job.JobId) ?? job;
        }
        catch (Exception ex)
        {
            // Every other failure, including a cloud-confirmed task failure from
            // ResumeCloudTaskAsync, marks the job failed and is not retried.
            ModelGroomingPreviewJobStore.Fail(job.JobId, ex.Message);
            Services.Logger.Write($"模特妆发：预览失败 job={job.JobId}：{ex}");
            stage?.Invoke("生成预览失败：" + ex.Message);
            return ModelGroomingPreviewJobStore.Get(job.JobId) ?? job;
        }
    }

    private static async Task<ModelGroomingPreviewJob> GenerateNewAsync(ModelGroomingPreviewJob job, LibraryModel model, CloudModelLibraryClient? modelClient, Action<string>? stage)
    {
        ModelGroomingPreviewJobStore.Update(job.JobId, item =>
        {
            item.State = "generating";
            item.Error = null;
        });
        stage?.Invoke("正在提交妆发预览（50 分）…");
        // The job id is passed as the relay task id, and the output is requested at a 3:4 aspect
        // ratio from the identity image and the board image.
        var byteResult = await CreateGenerator().GenerateAsync(
            job.Prompt,
            new[] { job.IdentityPath, job.BoardPath },
            job.OutputPath,
            "3:4",
            relayTaskId: job.JobId,
            onTaskAccepted: (taskId, usageId) =>
            {
                try
                {
                    ModelGroomingPreviewJobStore.MarkSubmitted(job.JobId, taskId, usageId);
                    if (!string.IsNullOrWhiteSpace(taskId)) ModelGroomingPreviewJobStore.Update(job.JobId, item => item.State = "generating");
                }
                catch (Exception ex) { Services.Logger.Write("模特妆发：记录预览任务号失败：" + ex.Message); }
            }).ConfigureAwait(false);
        string localPath = byteResult;
        // A result path that does not exist on disk is treated as a failure, so nothing is
        // archived without a real file.
        if (string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath)) throw new InvalidOperationException("预览已提交但没有找到本地成片。");
        return await ArchiveAsync(job, model, modelClient, localPath, stage).ConfigureAwait(false);
    }

    private static async Task<ModelGroomingPreviewJob> ResumeCloudTaskAsync(ModelGroomingPreviewJob job, LibraryModel model, CloudModelLibraryClient? modelClient, Action<string>? stage)
    {
        var billing = Services.Billing as CloudBillingClient ?? throw new InvalidOperationException("当前没有启用云端计费，无法恢复已提交的妆发预览。");
        // A relay acceptance id does not count as a task id. For example, "relay_accept_…" becomes
        // "" and forces the lookup below.
        string taskId = IsUpstreamTaskId(job.TaskId) ? job.TaskId!.Trim() : "";
        // When usage was already authorized but no upstream id is known, the cloud is polled every
        // 3 seconds for up to 2 minutes for the id rather than submitting again.
        if (taskId.Length == 0 && job.UsageId > 0)
        {
            stage?.Invoke("正在核对上次提交的妆发预览…");
            var deadline = DateTime.UtcNow.AddMinutes(2);
            while (taskId.Length == 0 && DateTime.UtcNow < deadline)
            {
                taskId = await FindTaskIdAsync(billing, job).ConfigureAwait(false);
                if (taskId.Length > 0) break;
                await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
            }
            // Giving up throws ImageTaskPending, which RunCoreAsync turns into a resumable state,
            // so a paid submit is never repeated blindly.
            if (taskId.Length == 0) throw new VideoStudioException("云端还没有记录到这张妆发预览的任务号；为避免重复扣费没有重新提交，请稍后再打开重试。", "ImageTaskPending");
            ModelGroomingPreviewJobStore.Update(job.JobId, item => item.TaskId = taskId);
        }
        // This is reached only when there is no upstream id and UsageId is 0 or less. Nothing
        // billable is known in that case, so a fresh submit is made.
        if (taskId.Length == 0) return await GenerateNewAsync(job, model, modelClient, stage).ConfigureAwait(false);
        stage?.Invoke("正在取回原妆发预览（不会重复提交）…");
        // The authorization carries the existing relay task id and uses the same provider, model
        // and 4K tier as CreateGenerator. Its RelayBaseUrl and ProviderApiKey drive the queries
        // below.
        var authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest("aiimage-shot", "image-2.5-sunburst", 1, job.JobId, BillingMode.Usage, QualityTiers.NormalizeImage("4K"), RelayTaskId: taskId), CancellationToken.None).ConfigureAwait(false);
        string relay = authorization.RelayBaseUrl?.TrimEnd('/') ?? "";
        if (string.IsNullOrWhiteSpace(relay)) throw new InvalidOperationException("云端没有返回取图线路，无法取回这张妆发预览。");
        ModelGroomingPreviewJobStore.Update(job.JobId, item =>
        {
            item.State = "generating";
            item.UsageId = authorization.UsageId;
            item.Error = null;
        });
        var generator = CreateGenerator();
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Polling runs every 3 seconds until the generator's own Timeout elapses, measured from
        // this loop's start rather than from the original submit.
        while (watch.Elapsed < generator.Timeout)
        {
            FirstFrameGenerator.ImageCallResult result;
            try
            {
                result = await generator.QueryImageTaskAsync(relay, taskId, authorization.ProviderApiKey, CancellationToken.None).ConfigureAwait(false);
            }
            catch (VideoStudioException ex) when (ex.ErrorCode == "ImageTaskFailed")
            {
                // A cloud-confirmed failure is rethrown as a non-pending exception, so
                // RunCoreAsync marks the job failed instead of leaving it resumable.
                throw new InvalidOperationException("云端确认这张妆发预览已失败，不能再取回。", ex);
            }
            catch (VideoStudioException ex)
            {
                Services.Logger.Write("模特妆发：预览查询暂不可用：" + ex.Message);
                // Other query errors and HTTP errors are treated as "no bytes yet", and the loop
                // keeps polling.
                result = new(null, taskId, null);
            }
            catch (HttpRequestException)
            {
                result = new(null, taskId, null);
            }
            if (result.Bytes is not null)
            {
                stage?.Invoke("妆发预览已生成，正在保存…");
                string path = await FirstFrameGenerator.SaveImageAsync(job.OutputPath, result.Bytes, CancellationToken.None).ConfigureAwait(false);
                // Settlement for one unit happens only after the image is saved locally. A
                // settlement error is logged but not thrown, so the fetched image is still
                // archived.
                try { await billing.SettleAsync(authorization.UsageId, 1, CancellationToken.None).ConfigureAwait(false); }
                catch (Exception ex) { Services.Logger.Write("模特妆发：预览已取回，但结算失败（云端对账）：" + ex.Message); }
                return await ArchiveAsync(job, model, modelClient, path, stage).ConfigureAwait(false);
            }
            stage?.Invoke("云端仍在生成妆发预览，关闭窗口后会自动恢复…");
            await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
        }
        // Timing out leaves the job resumable through RunCoreAsync's pending handler.
        throw new VideoStudioException("妆发预览结果暂未取回，云端状态待确认。", "ImageTaskPending");
    }

    /// <summary>
    /// Returns the first upstream task id for the shared provider, looking first by usage id and
    /// then by job id. Each lookup's errors are logged and fall through to the next. An empty
    /// string means nothing was found.
    /// </summary>
    private static async Task<string> FindTaskIdAsync(CloudBillingClient cloud, ModelGroomingPreviewJob job)
    {
        try
        {
            var task = (await cloud.ListRelayTasksByUsageAsync(job.UsageId, CancellationToken.None).ConfigureAwait(false)).FirstOrDefault(item => string.Equals(item.ProviderId, "aiimage-shot", StringComparison.Ordinal) && IsUpstreamTaskId(item.TaskId));
            if (task is not null) return task.TaskId;
        }
        catch (Exception ex) { Services.Logger.Write("模特妆发：按预授权查任务号失败：" + ex.Message); }
        try
        {
            var task = (await cloud.ListImageTasksAsync(job.JobId, CancellationToken.None).ConfigureAwait(false)).FirstOrDefault(item => string.Equals(item.ProviderId, "aiimage-shot", StringComparison.Ordinal) && IsUpstreamTaskId(item.TaskId));
            if (task is not null) return task.TaskId;
        }
        catch (Exception ex) { Services.Logger.Write("模特妆发：按任务号查询失败：" + ex.Message); }
        return "";
    }

    private static async Task<ModelGroomingPreviewJob> ArchiveAsync(ModelGroomingPreviewJob job, LibraryModel model, CloudModelLibraryClient? modelClient, string imagePath, Action<string>? stage)
    {
        // ResultPath and the "uploading" state are stored before the upload, so the local image
        // stays recorded even if the upload throws.
        ModelGroomingPreviewJobStore.Update(job.JobId, item =>
        {
            item.ResultPath = imagePath;
            item.State = "uploading";
            item.Error = null;
        });
        stage?.Invoke("正在保存妆发预览到云端…");
        try
        {
            // Without a client the throw goes to the catch below, which saves the preview locally
            // only.
            if (modelClient is null) throw new InvalidOperationException("登录后才能把妆发图保存到云端。");
            var remote = await modelClient.SaveLookAsync(model, job.AssetId, job.StyleId, job.StyleName, job.Description, imagePath, CancellationToken.None).ConfigureAwait(false);
            // A successful cloud save records the remote preview id and marks the entry as remote.
            ModelGroomingPreviewStore.Save(job.ModelId, job.AssetId, job.StyleId, job.StyleName, imagePath, job.Description, job.ModelName, remote.PreviewId, remote: true);
            ModelGroomingPreviewJobStore.Complete(job.JobId, imagePath);
            stage?.Invoke("妆发预览已生成，已保存到「已生成预览」。");
        }
        catch (Exception ex)
        {
            // The local save is attempted on its own; if it fails, that is logged and the job is
            // still completed.
            try { ModelGroomingPreviewStore.Save(job.ModelId, job.AssetId, job.StyleId, job.StyleName, imagePath, job.Description, job.ModelName); }
            catch (Exception archiveEx) { Services.Logger.Write("模特妆发：预览本地归档失败：" + archiveEx.Message); }
            ModelGroomingPreviewJobStore.Complete(job.JobId, imagePath);
            // The sync error is written after Complete, so the job ends completed with the reason
            // kept in Error.
            ModelGroomingPreviewJobStore.Update(job.JobId, item => item.Error = "已生成并保存在本机，但云端同步失败：" + ex.Message);
            Services.Logger.Write($"模特妆发：预览云端同步失败 job={job.JobId}：{ex}");
            stage?.Invoke("妆发预览已生成并保存在本机；云端同步失败，可稍后重试。");
        }
        return ModelGroomingPreviewJobStore.Get(job.JobId) ?? job;
    }

    /// <summary>
    /// A new generator is built for each use with a fixed 4K resolution, provider and model. It
    /// throws when Services.Billing is null.
    /// </summary>
    private static FirstFrameGenerator CreateGenerator() => new(
        Services.HttpClient,
        Services.Billing ?? throw new InvalidOperationException("云端计费未启用。"),
        Services.Logger.Write)
    {
        Resolution = "4K",
        ProviderId = "aiimage-shot",
        ModelId = "image-2.5-sunburst"
    };

    /// <summary>
    /// Examples: null, "" and "  " give false; "relay_accept_42" gives false; any other non-blank
    /// id gives true. The prefix check is case-sensitive.
    /// </summary>
    private static bool IsUpstreamTaskId(string? taskId) => !string.IsNullOrWhiteSpace(taskId) && !taskId.StartsWith("relay_accept_", StringComparison.Ordinal);
}

/// <summary>
/// The explicit constructor and Deconstruct keep the positional shape and parameter order of the
/// record. When not supplied, Remote defaults to false, ImageMime to "image/jpeg" and ModelScope to
/// "PRIVATE". Record equality compares all thirteen properties.
/// </summary>
public sealed record ModelGroomingPreview
{
    public ModelGroomingPreview(string PreviewId, string ModelId, string ModelName, string AssetId, string StyleId, string StyleName, string Path, string Sha256, string Description, long CreatedAt, bool Remote = false, string ImageMime = "image/jpeg", string ModelScope = "PRIVATE")
    {
        this.PreviewId = PreviewId;
        this.ModelId = ModelId;
        this.ModelName = ModelName;
        this.AssetId = AssetId;
        this.StyleId = StyleId;
        this.StyleName = StyleName;
        this.Path = Path;
        this.Sha256 = Sha256;
        this.Description = Description;
        this.CreatedAt = CreatedAt;
        this.Remote = Remote;
        this.ImageMime = ImageMime;
        this.ModelScope = ModelScope;
    }

    public string PreviewId { get; init; }
    public string ModelId { get; init; }
    public string ModelName { get; init; }
    public string AssetId { get; init; }
    public string StyleId { get; init; }
    public string StyleName { get; init; }
    public string Path { get; init; }
    public string Sha256 { get; init; }
    public string Description { get; init; }
    public long CreatedAt { get; init; }
    public bool Remote { get; init; }
    public string ImageMime { get; init; }
    public string ModelScope { get; init; }

    /// <summary>
    /// The out parameters follow the constructor's order, so positional patterns and tuple
    /// deconstruction line up with construction.
    /// </summary>
    public void Deconstruct(out string PreviewId, out string ModelId, out string ModelName, out string AssetId, out string StyleId, out string StyleName, out string Path, out string Sha256, out string Description, out long CreatedAt, out bool Remote, out string ImageMime, out string ModelScope)
    {
        PreviewId = this.PreviewId;
        ModelId = this.ModelId;
        ModelName = this.ModelName;
        AssetId = this.AssetId;
        StyleId = this.StyleId;
        StyleName = this.StyleName;
        Path = this.Path;
        Sha256 = this.Sha256;
        Description = this.Description;
        CreatedAt = this.CreatedAt;
        Remote = this.Remote;
        ImageMime = this.ImageMime;
        ModelScope = this.ModelScope;
    }
}
