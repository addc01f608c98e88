/*
 * Runs one batch item through a fixed sequence: wait on the shared gate, import the style record,
 * download its targets, register a job, generate the board, and then count the outcome. Failures
 * at any stage go to a single catch block, which marks the job as failed if one exists yet. The
 * shared ClientBatchState collects the totals across calls. Each UI change is queued through
 * DispatcherQueue, because the method does not assume it runs on the UI thread.
 */
using System.Text.Json;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

// One product colour of the client-side board batch (RunClientBoardBatchAsync): import the style
// for it, download its source photos, generate and archive the board, and keep its job in the
// task list up to date.
public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Counters for one client-side batch. Done and Failed change only through Interlocked, because
    /// the item workers run on thread-pool threads.
    /// </summary>
    private sealed class ClientBatchState
    {
        public int Done;
        public int Failed;
    }

    /// <summary>
    /// The gate is taken before any server work. If boardGate has one slot, concurrent calls run
    /// one at a time, and their status text follows the same order.
    /// </summary>
    private async Task ProcessClientBoardAsync(CloudGarmentClient garments, CloudModelLibraryClient models, CloudStyleLibraryClient styles,
        LibraryModel model, string batchId, SemaphoreSlim boardGate, string styleId, string styleName, List<ClientBatchItem> items,
        int index, ClientBatchState state, Action<string> report)
    {
        var item = items[index];
        // For example, index 0 of 3 items with Name "Skirt" and Color "Red" gives "1/3 · Skirt /
        // Red". An empty Color drops the " / " part.
        var display = $"{index + 1}/{items.Count} · {item.Name}{(item.Color.Length > 0 ? " / " + item.Color : "")}";
        await boardGate.WaitAsync();
        try
        {
            report("客户端批量生成 " + display + "…");
            // This stays null until the import and download succeed. A failure before that point
            // only increments Failed and adds no job to the task list.
            JobRecord? job = null;
            try
            {
                // The same product colour of the same style maps to the same key in a later batch.
                var objectKey = $"client-batch-style:{styleId}:{item.GarmentId}:{item.Color}";
                var gender = model.Gender;
                JsonElement styleData = await styles.ImportStyleAsync(styleId, item.GarmentId, item.SourceIds, item.Color, objectKey, gender, CancellationToken.None);
                var targetStyleId = ReadBatchRecordString(styleData, "record_id");
                // ReadBatchRecordString returns "" when record_id is missing or is not a string,
                // so throwing here sends that case to the catch block.
                if (targetStyleId.Length == 0) throw new InvalidOperationException("服务端没有返回目标风格记录。");
                var scope = ReadBatchPayloadString(styleData, "target_scope");
                if (scope.Length == 0) scope = "AUTO";
                var targets = await DownloadBatchTargetsAsync(garments, item, batchId);
                var running = job = CreateClientBatchJob(item, styleName, targetStyleId, scope, model);
                // The same id is passed to GenerateAsync below, which ties the generation run to
                // this job.
                running.ClientBoard!.CloudJobId = "client-board-" + running.Id;
                void refresh() => DispatcherQueue.TryEnqueue(() => App.ViewModel?.RefreshClientBoardJob(running));
                // The job is added before generation starts, so the task list shows it while it is
                // running. The callbacks then mutate this same instance.
                DispatcherQueue.TryEnqueue(() => App.ViewModel?.AddClientBoardJob(running));
                // The callbacks fire by stage: the image path, then the look id, then the asset
                // id. Only the asset callback sets Succeeded and CompletedAt.
                var generated = await ClientLookBoardGenerator.GenerateAsync(garments, models, item.GarmentId, targetStyleId, targets, item.SourceIds,
                    model, gender, scope, 1, 1, Services.Logger.Write,
                    path =>
                    {
                        running.ClientBoard.LocalPath = path;
                        running.ImagePath = path;
                        running.ImageOutputPaths = [path];
                        running.StatusDetail = "图片已生成，正在归档搭配图";
                        refresh();
                    },
                    lookId => { running.ClientBoard.LookId = lookId; refresh(); },
                    assetId =>
                    {
                        running.ClientBoard.AssetId = assetId;
                        running.Status = JobStatus.Succeeded;
                        running.CompletedAt = DateTimeOffset.Now;
                        running.StatusDetail = "已归档到商品";
                        refresh();
                    },
                    CancellationToken.None, running.ClientBoard.CloudJobId, item.Color);
                // These result details are copied only after GenerateAsync returns. The refresh
                // that follows pushes them to the list.
                running.ClientBoard.PromptPath = generated.PromptPath;
                running.ClientBoard.CaptureLook = generated.CaptureLook;
                running.ClientBoard.WearingRole = generated.WearingRole;
                running.ClientBoard.BaseLayer = generated.BaseLayer;
                refresh();
                Interlocked.Increment(ref state.Done);
            }
            catch (Exception ex)
            {
                Services.Logger.Write($"客户端批量搭配图失败（{display}）：{ex}");
                // A job exists only when the failure happened after CreateClientBatchJob.
                if (job is { } failed)
                {
                    failed.Status = JobStatus.Failed;
                    failed.ErrorMessage = ex.Message;
                    // A board that was generated but not archived can be archived again from the
                    // task history without paying twice.
                    failed.StatusDetail = failed.ClientBoard?.LocalPath is { Length: > 0 } local && File.Exists(local)
                        ? "图片已生成，归档失败（可在历史任务继续归档，不重复扣费）" : "搭配图生成失败";
                    DispatcherQueue.TryEnqueue(() => App.ViewModel?.RefreshClientBoardJob(failed));
                }
                Interlocked.Increment(ref state.Failed);
            }
        }
        finally
        {
            // Releasing in finally lets the next waiting item proceed even after a failure.
            boardGate.Release();
            // For example, Done 2 and Failed 1 out of 5 items shows "3/5" with 2 succeeded and 1
            // failed.
            report($"客户端批量生成 {Volatile.Read(ref state.Done) + Volatile.Read(ref state.Failed)}/{items.Count}（成功 {state.Done}，失败 {state.Failed}）…");
        }
    }
}
