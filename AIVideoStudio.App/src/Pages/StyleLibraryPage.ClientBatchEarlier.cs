/*
 * Runs batch and single generation of outfit boards from the style library page. The batch
 * button's dialog either submits a server batch built by BuildBody, or runs the client batch,
 * which also serves as the fallback when the server answers "client_side_required". The client
 * batch turns the selected garment image group, plus an optional uploaded human, into one item per
 * package and colour. For each item it imports a target style record, downloads target images and
 * runs ClientLookBoardGenerator, mirroring progress into JobRecords on the UI thread. Other
 * methods build the JSON body for cloud "new by image" jobs, claim a published garment and hand a
 * style over to the detail page.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Views;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Counters shared by every worker of one client batch. Done and Failed change only through
    /// Interlocked.Increment and are read with Volatile.Read. Cancelled is read once, after all
    /// workers finish, to pick the summary text.
    /// </summary>
    private sealed class ClientBatchState
    {
        public volatile bool Cancelled;
        public int Done;
        public int Failed;
    }

    /// <summary>
    /// Exceptions are caught here because the method is async void. On failure the button is
    /// re-enabled and relabelled; on success it is left as the caller set it.
    /// </summary>
    private async void ClaimGarmentPublish(string gid, int idx, string color, Button b)
    {
        try { await DetailProductionPage.ClaimPublishedGarment(gid, idx, color); }
        catch (Exception ex)
        {
            // Once the page lifetime is cancelled the page may be gone, so no controls are
            // touched.
            if (_lifetime.IsCancellationRequested)
            {
                return;
            }

            Status.Text = "认领失败：" + ex.Message;
            b.IsEnabled = true;
            b.Content = "认领";
        }
    }

    /// <summary>
    /// The static pending fields are set before navigating, so they are already in place when the
    /// detail page is shown. If App.Shell is null, the fields are still set but no navigation
    /// happens.
    /// </summary>
    private void OpenStyleOwner(string gid, string name)
    {
        DetailProductionPage.PendingGarmentSelection = gid;
        DetailProductionPage.PendingGarmentName = name;
        App.Shell?.NavigateTo("detail");
    }

    private async void LoadMoreBoards_Click(object sender, RoutedEventArgs e)
    {
        // The list is redrawn and the status updated only after the next page has loaded without
        // error.
        try { await client.LoadMoreBoardsAsync(); ShowList(); Status.Text = "下一页已加载。"; }
        catch (Exception ex) { Status.Text = "加载失败：" + ex.Message; }
    }

    /// <summary>
    /// When there is no window content the dialog is skipped and the server batch is submitted
    /// directly. Secondary runs the client batch, Primary continues to the server submission below,
    /// and Close returns.
    /// </summary>
    private async void BatchGenerate_Click(object sender, RoutedEventArgs e)
    {
        if (Window?.Content is FrameworkElement root)
        {
            ContentDialog resource = new ContentDialog();
            resource.Title = "批量刷新商品搭配图";
            resource.Content = new BatchGeneratePanel();
            resource.PrimaryButtonText = "开始批量搭配图";
            resource.SecondaryButtonText = "客户端批量（当前功能）";
            resource.CloseButtonText = "取消";
            resource.DefaultButton = ContentDialogButton.Primary;
            resource.XamlRoot = root.XamlRoot;
            ContentDialogResult dialog2 = await resource.ShowAsync();
            if (dialog2 == ContentDialogResult.Secondary)
            {
                try { await ArchiveAllByClientAsync(); }
                catch (Exception ex) { Status.Text = "批量生成失败：" + ex.Message; }
                return;
            }

            if (dialog2 != ContentDialogResult.Primary)
            {
                return;
            }
        }

        try
        {
            Status.Text = "提交批量作业…";
            // BuildBody runs inside this try, so any InvalidOperationException it throws reaches
            // the generic handler; its messages never match the client_side_required filter.
            var res = await client.BatchGenerateLookAsync(BuildBody(), CancellationToken.None);
            // The returned payload is shown as canonical JSON, and the credit balance is reloaded
            // afterwards because submitting may have used credits.
            Status.Text = "已提交（" + PublicStyleHttp2.WriteCanonicalJson(res.Payload, false) + "）。";
            await client.LoadCreditBalanceAsync();
        }
        catch (InvalidOperationException ex) when (ex.Message == "client_side_required")
        {
            // Only the exact message "client_side_required" reroutes to the local client batch;
            // any other InvalidOperationException falls through to the generic handler.
            Status.Text = "服务器模式未开放；正在使用本机客户端批量生成。";
            App.ViewModel?.AddLogPublic("批量搭配图：服务器批量端点未开放，已使用本机客户端批量。");
            await ArchiveAllByClientAsync();
        }
        catch (Exception ex)
        {
            Status.Text = "批量生成失败：" + ex.Message;
        }
    }

    /// <summary>
    /// A non-null error means failure. Garment items come first and the custom human is appended
    /// last, so the garment group must validate even when only the human is wanted. For example,
    /// two colour items plus a human gives 3 items, which must not exceed ClientBoardRun.MaxUnits.
    /// </summary>
    private (string? gender, List<ClientBatchItem> items, string? error) BuildClientBatchItems()
    {
        List<ClientBatchItem> list = [];
        string? v;
        if (!TryBuildGarmentBatch(out v, out List<ClientBatchItem> garments, out string? garmentError))
        {
            // On a garment failure this returns the empty list rather than null, and falls back to
            // a generic message if none was given.
            return (v, list, garmentError ?? "检查商品图组。");
        }

        list.AddRange(garments);

        if (GenTargetHuman.IsChecked == true)
        {
            string text = UploadIdOf(HumanGen);
            if (string.IsNullOrEmpty(text))
            {
                return (null, null, "自定义人体：先选择一张照片，出现“已就绪”后再批量。");
            }

            list.Add(new ClientBatchItem
            {
                Name = "自定义人体",
                GarmentId = "custom-human",
                Color = "custom",
                SourceIds = new[] { text }
            });
        }

        if (list.Count == 0)
        {
            return (null, null, "内存库为空：先上传商品图组，或选择/上传目标人体。");
        }

        if (list.Count > ClientBoardRun.MaxUnits)
        {
            return (null, null, $"一次最多运行 {ClientBoardRun.MaxUnits} 张搭配图；请减少目标或商品。");
        }

        return (v, list, null);
    }

    /// <summary>
    /// Returns the item to use for a single generation, or null. With the human target, both an
    /// upload id and a non-empty selected colour are required, but the item's colour is the fixed
    /// "custom". Otherwise the batch is reused only when it holds exactly one item and no error.
    /// </summary>
    private ClientBatchItem? CurrentClientSingleBatchItem()
    {
        if (GenTargetHuman.IsChecked == true)
        {
            string? sourceId = UploadIdOf(HumanGen);
            if (string.IsNullOrWhiteSpace(sourceId) || _selectedColor is not { Length: > 0 } color)
            {
                return null;
            }

            return new ClientBatchItem
            {
                Name = Gen.Text,
                GarmentId = "custom-human",
                Color = "custom",
                SourceIds = [sourceId]
            };
        }

        (string? gender, List<ClientBatchItem>? items, string? error) current = BuildClientBatchItems();
        return current.error is null && current.items is { Count: 1 } ? current.items[0] : null;
    }

    /// <summary>
    /// Does nothing after the page lifetime is cancelled. Detail mode imports the selected style
    /// item; otherwise it imports the displayed board.
    /// </summary>
    private async Task ImportCurrentStyleSelectionAsync()
    {
        if (_lifetime.IsCancellationRequested)
        {
            return;
        }

        if (_detailMode)
        {
            await ImportSelectedStyleItemAsync();
        }
        else
        {
            await ImportDisplayedBoardAsync();
        }
    }

    private async Task ArchiveAllByClientAsync()
    {
        (string? gender, List<ClientBatchItem>? items, string? error) batch = BuildClientBatchItems();
        string? gender = batch.gender;
        List<ClientBatchItem> items = batch.items;
        string? error = batch.error;
        if (error != null)
        {
            Status.Text = error;
        }
        else
        {
            // In detail mode the boards are ensured loaded before the style folder is resolved
            // from them.
            if (_detailMode)
            {
                await client.EnsureBoardsAsync(CancellationToken.None);
            }

            string styleId;
            string styleName;
            // Outside style mode (detail _type not 0, or GenModeStyle unchecked) the target is the
            // source folder from _src. In style mode it is the selected or displayed board, or the
            // selected folder in detail mode, named from _boardNewName or a default.
            if (!(_detailMode ? _type == 0 : GenModeStyle.IsChecked == true))
            {
                if (_src is not { FolderId.Length: > 0 } folder)
                {
                    Status.Text = "风格板信息缺失，无法客户端批量生成。";
                    return;
                }

                styleId = folder.FolderId;
                styleName = folder.Name;
            }
            else
            {
                string? v;
                if (!_detailMode)
                {
                    v = SelectedOrDisplayedBoard()?.BoardId;
                }
                else
                {
                    var selectedFolder = GetSelectedStyleFolder();
                    v = selectedFolder?.FolderId;
                }

                styleId = v ?? "";
                styleName = (string.IsNullOrWhiteSpace(_boardNewName.Text) ? "客户端搭配库" : _boardNewName.Text.Trim());
            }

            // An empty id stops the run before any subscription check or worker starts.
            if (styleId.Length == 0)
            {
                Status.Text = "没有选中搭配板，无法批量生成目标版型。";
            }
            else if (!LookAnimRemote.IsAllowed && Window?.Content is FrameworkElement frameworkElement && (await SubscriptionGuard.EnsureAllowedAsync("analyze", frameworkElement.XamlRoot)).Cancelled)
            {
                // Reached only when the subscription dialog was cancelled. The check is skipped
                // when LookAnimRemote.IsAllowed is set or there is no window content.
                Status.Text = "批量搭配图已取消。";
            }
            else
            {
                // The busy indicator is disposed in the outer finally, whatever the outcome.
                var busy = LookAnim.Start("客户端自动批量");
                // Cancels whatever was running on the previous token source and replaces it before
                // the batch starts.
                _cts.Cancel();
                _cts.Dispose();
                _cts = new CancellationTokenSource();
                ClientBatchState state = new ClientBatchState();
                CloudStyleLibraryClient styles = client;
                CloudGarmentClient garments = new CloudGarmentClient(styles.Http);
                // Picks the first batch model whose Gender matches case-insensitively, or the
                // first model of any gender when gender is blank. With no match it falls back to
                // PublicColorPool.DefaultModels[0].
                LibraryModel model = GetOrBatchModels().FirstOrDefault(candidate => string.IsNullOrWhiteSpace(gender) || string.Equals(candidate.Gender, gender, StringComparison.OrdinalIgnoreCase)) ?? PublicColorPool.DefaultModels[0];
                CloudModelLibraryClient models = new CloudModelLibraryClient(styles.Http);
                // The id is the current Unix time in milliseconds plus a random number from 100 to
                // 998. It also names the temp folder that the finally block deletes.
                string batchId = "client-batch-" + DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + "-" + Random.Shared.Next(100, 999).ToString();
                // With a count of 1, only one item is inside the import-and-generate section at a
                // time, even though every item is started on the thread pool.
                SemaphoreSlim boardGate = new SemaphoreSlim(1, 1);
                List<Task> workers = [];

                // Drops updates after the page lifetime is cancelled. On the UI thread it writes
                // directly; otherwise it queues the write and checks cancellation again when the
                // queued call runs.
                void SetStatus(string text)
                {
                    if (_lifetime.IsCancellationRequested)
                    {
                        return;
                    }

                    if (DispatcherQueue.HasThreadAccess)
                    {
                        Status.Text = text;
                        return;
                    }

                    DispatcherQueue.TryEnqueue(() =>
                    {
                        if (!_lifetime.IsCancellationRequested)
                        {
                            Status.Text = text;
                        }
                    });
                }

                // Always queues, even from the UI thread, so the action runs later rather than
                // inline.
                void RunOnUi(Action action)
                {
                    DispatcherQueue.TryEnqueue(() => action());
                }

                // For example, with Done 3, Failed 1 and 5 items, the status shows 4/5 with both
                // counts.
                void ReportProgress()
                {
                    int done = Volatile.Read(in state.Done);
                    int failed = Volatile.Read(in state.Failed);
                    SetStatus($"客户端批量生成 {done + failed}/{items.Count}（成功 {done}，失败 {failed}）…");
                }

                // Runs one item: wait for the gate, import the style record, choose a scope,
                // download targets, create and register a job, generate, then count success. Any
                // exception is logged, marks the job failed if one exists and counts a failure.
                // The gate is always released.
                async Task ProcessItemAsync(int index)
                {
                    ClientBatchItem item = items[index];
                    // For example, "2/5 · Name / Red"; the colour suffix is omitted when Color is
                    // empty.
                    string display = $"{index + 1}/{items.Count} · {item.Name}{((item.Color.Length > 0) ? (" / " + item.Color) : "")}";
                    await boardGate.WaitAsync();
                    try
                    {
                        SetStatus("客户端批量生成 " + display + "…");
                        JobRecord job = null;
                        try
                        {
                            // The key is built only from the style, garment and colour, so the
                            // same combination always produces the same key.
                            string objectKey = $"client-batch-style:{styleId}:{item.GarmentId}:{item.Color}";
                            JsonElement styleData = await styles.ImportStyleAsync(styleId, item.GarmentId, item.SourceIds, item.Color, objectKey, gender, CancellationToken.None);
                            // Reads record_id from the response's record object, falling back to
                            // its job object; an empty result aborts this item.
                            string targetStyleId = ReadBatchRecordString(styleData, "record_id");
                            if (targetStyleId.Length == 0)
                            {
                                throw new InvalidOperationException("服务端没有返回目标风格记录。");
                            }

                            // A missing or non-string target_scope becomes "AUTO".
                            string scope = ReadBatchPayloadString(styleData, "target_scope");
                            if (scope.Length == 0)
                            {
                                scope = "AUTO";
                            }

                            // Targets are downloaded before the job is created, so a download
                            // failure only increments Failed and adds no job entry.
                            string[] targets = await DownloadBatchTargetsAsync(garments, item, batchId);
                            job = CreateClientBatchJob(item, styleName, targetStyleId, scope, model);
                            // The cloud job id is derived from the local job id and is also passed
                            // to the generator.
                            job.ClientBoard.CloudJobId = "client-board-" + job.Id;
                            RunOnUi(() => App.ViewModel?.AddClientBoardJob(job));
                            // The first callback is a no-op. The later ones record the image path,
                            // the look id and finally the asset id; the asset id callback marks
                            // the job Succeeded. Each callback changes the job off the UI thread
                            // and queues a refresh.
                            ClientLookBoardResult generated = await ClientLookBoardGenerator.GenerateAsync(garments, models, item.GarmentId, targetStyleId, targets, item.SourceIds, model, gender, scope, 1, 1, delegate
                            {
                            }, delegate (string generatedPath)
                            {
                                job.ClientBoard.LocalPath = generatedPath;
                                job.ImagePath = generatedPath;
                                job.ImageOutputPaths = new List<string>
                                {
                                    generatedPath
                                };
                                job.StatusDetail = "图片已生成，正在归档搭配图";
                                RunOnUi(() => App.ViewModel?.RefreshClientBoardJob(job));
                            }, delegate (string lookId)
                            {
                                job.ClientBoard.LookId = lookId;
                                RunOnUi(() => App.ViewModel?.RefreshClientBoardJob(job));
                            }, delegate (string assetId)
                            {
                                job.ClientBoard.AssetId = assetId;
                                job.Status = JobStatus.Succeeded;
                                job.CompletedAt = DateTimeOffset.Now;
                                job.StatusDetail = "已归档到商品";
                                RunOnUi(() => App.ViewModel?.RefreshClientBoardJob(job));
                            }, CancellationToken.None, job.ClientBoard.CloudJobId, item.Color);
                            // These result fields are copied only after generation returns,
                            // followed by one more refresh.
                            job.ClientBoard.PromptPath = generated.PromptPath;
                            job.ClientBoard.CaptureLook = generated.CaptureLook;
                            job.ClientBoard.WearingRole = generated.WearingRole;
                            job.ClientBoard.BaseLayer = generated.BaseLayer;
                            RunOnUi(() => App.ViewModel?.RefreshClientBoardJob(job));
                            Interlocked.Increment(ref state.Done);
                        }
                        catch (Exception ex)
                        {
                            FileLogger logger = Services.Logger;
                            logger.Write($"客户端批量搭配图失败（{display}）：{ex}");
                            if (job != null)
                            {
                                job.Status = JobStatus.Failed;
                                job.ErrorMessage = ex.Message;
                                string? localPath = job.ClientBoard?.LocalPath;
                                // If the generated image file still exists, the status says
                                // archiving failed and can be resumed from history. Otherwise it
                                // reports that generation failed.
                                job.StatusDetail = ((localPath != null && localPath.Length > 0 && File.Exists(localPath)) ? "图片已生成，归档失败（可在历史任务继续归档，不重复扣费）" : "搭配图生成失败");
                                RunOnUi(() => App.ViewModel?.RefreshClientBoardJob(job));
                            }

                            Interlocked.Increment(ref state.Failed);
                        }
                    }
                    finally
                    {
                        // Releasing in finally lets the next waiting item proceed even when this
                        // one threw. Progress is queued afterwards so it includes this item's
                        // count.
                        boardGate.Release();
                        RunOnUi(ReportProgress);
                    }
                }

                Task RunItem(int index)
                {
                    // Task.Run starts every item on the thread pool at once; the gate then decides
                    // which one runs.
                    return Task.Run(() => ProcessItemAsync(index));
                }

                for (int idx = 0; idx < items.Count; idx++)
                {
                    workers.Add(RunItem(idx));
                }
                try
                {
                    // Each worker catches its own exceptions around the work, so this waits until
                    // every item has counted as done or failed.
                    await Task.WhenAll(workers);
                    int result = Volatile.Read(in state.Done);
                    int failed = Volatile.Read(in state.Failed);
                    Action publish = delegate
                    {
                        // Point displays are refreshed on the UI thread once the whole batch is
                        // over.
                        RefreshConsumablePointDisplays();
                    };
                    if (DispatcherQueue.HasThreadAccess)
                    {
                        publish();
                    }
                    else
                    {
                        DispatcherQueue.TryEnqueue(() => publish());
                    }

                    string text;
                    // On cancel the detailed counts go to the log, while the status shows only a
                    // short cancelled message.
                    if (state.Cancelled)
                    {
                        text = $"客户端批量已取消（完成 {result}，失败 {failed}）。";
                        App.ViewModel?.AddLog?.Invoke(text);
                        text = "客户端批量搭配图已取消。";
                    }
                    else
                    {
                        text = $"客户端批量搭配图完成：成功 {result}，失败 {failed}。";
                        App.ViewModel?.AddLog?.Invoke(text);
                    }

                    string text2 = text;
                    SetStatus(text2);
                }
                finally
                {
                    // Cleanup runs after WhenAll, so no worker still holds the gate when it is
                    // disposed or still uses the temp folder when it is deleted.
                    busy.Dispose();
                    boardGate.Dispose();
                    TryDelete(Path.Combine(AppPaths.ClientBoardTemp, batchId));
                }
            }
        }
    }

    /// <summary>
    /// Requires a selected image group in which every file exists and has an upload id. Images are
    /// grouped by package id, each package must hold enough distinct canonical colours for a full
    /// set, and one item is emitted per package and colour. The first out value carries the error
    /// text on failure and is null on success.
    /// </summary>
    private bool TryBuildGarmentBatch(out string? error, out List<ClientBatchItem> items, out string? msg)
    {
        GarmentPage garmentPage = GarmentPageHost.Current;
        GarmentLibraryGroup? garmentLibraryGroup = ((ImgGroups.SelectedIndex >= 0) ? ImgGroups.SelectedValue as GarmentLibraryGroup : null);
        if (garmentLibraryGroup == null)
        {
            error = "先从商品工作间出图，或在“找现成衣模”中选择并点击“在创建板编辑”。";
            items = new List<ClientBatchItem>();
            msg = error;
            return false;
        }

        foreach (GarmentImageRecord i in garmentLibraryGroup.Images)
        {
            if (!File.Exists(i.LocalPath))
            {
                error = "选中商品图组中有图片不存在：" + i.GarmentId + " / " + i.Color;
                items = new List<ClientBatchItem>();
                msg = error;
                return false;
            }

            // The upload id is temporarily held in the error variable, which is overwritten with a
            // message when the id is empty.
            error = UploadIdOf(i.LocalPath);
            if (string.IsNullOrEmpty(error))
            {
                error = "选中商品图组没有 AI 临时描述，请重新从工作间上传给 AI。";
                items = new List<ClientBatchItem>();
                msg = error;
                return false;
            }
        }

        List<ClientBatchItem> list = new List<ClientBatchItem>();
        List<List<GarmentImageRecord>> list2 = (from x in garmentLibraryGroup.Images
                                                group x by garmentPage.ResolveGarmentPackageId(x) into g
                                                orderby g.Key
                                                select g.ToList()).ToList();
        // The minimum set size is at least 3, or the expected slot count for that category if it
        // is larger.
        int num = Math.Max(3, DetailProductionPage.ExpectedGarmentSlotCount("半身裙"));
        foreach (List<GarmentImageRecord> item2 in list2)
        {
            string text = item2.First().ProductGroup;
            if (string.IsNullOrWhiteSpace(text))
            {
                text = item2.First().Note;
            }
            // The set size comes from the first image's SetSize. When that is below 1, it is the
            // largest positive slot across the package, or the minimum when there is none. For
            // example, slots 2 and 4 give 4, so a package with 3 colours fails.
            int num2 = item2.First().SetSize;
            if (num2 < 1)
            {
                num2 = item2.Select(garmentPage.SlotFromGarment).Where((int n) => n > 0).DefaultIfEmpty(num)
                    .Max();
            }
            if (num2 < 1)
            {
                num2 = Math.Max(num, item2.Count);
            }

            // Non-blank colours are canonicalised, de-duplicated and sorted; their count is
            // compared with the required set size.
            IOrderedEnumerable<string> orderedEnumerable = from should in item2.Select(garmentPage.ColorFromGarment).Where((string w) => !string.IsNullOrWhiteSpace(w)).Select(garmentPage.CanonicalColorLabel)
                                                           .Distinct()
                                                           orderby should
                                                           select should;
            if (orderedEnumerable.Count() < num2)
            {
                error = text + "当前 " + orderedEnumerable.Count() + " 色 / " + item2.Count + " 张，不是" + num2 + "色成套。请先补齐成套再批量。";
                items = new List<ClientBatchItem>();
                msg = error;
                return false;
            }
        }

        foreach (List<GarmentImageRecord> item3 in list2)
        {
            string firstGarmentId = item3.First().ProductGroup;
            if (string.IsNullOrWhiteSpace(firstGarmentId))
            {
                firstGarmentId = item3.First().Note;
            }
            // Images are grouped by canonical colour and sorted by raw colour inside each group.
            // The groups are ordered by ColorRank, then by label.
            List<List<GarmentImageRecord>> collection = (from row in item3
                                                         group row by garmentPage.CanonicalColorLabel(garmentPage.ColorFromGarment(row)) into colorGroup
                                                         select (from image in colorGroup
                                                                 orderby garmentPage.ColorFromGarment(image)
                                                                 select image).ToList())
                .OrderBy((List<GarmentImageRecord> group) => DetailProductionPage.ColorRank(garmentPage.CanonicalColorLabel(garmentPage.ColorFromGarment(group.First()))))
                .ThenBy((List<GarmentImageRecord> group) => garmentPage.CanonicalColorLabel(garmentPage.ColorFromGarment(group.First())))
                .ToList();

            foreach (List<GarmentImageRecord> colorEntry in collection)
            {
                string firstColor = garmentPage.CanonicalColorLabel(garmentPage.ColorFromGarment(colorEntry.First()));
                // Empty upload ids are dropped, and duplicates are removed below.
                List<string> sources = colorEntry
                    .Select(image => UploadIdOf(image.LocalPath) ?? "")
                    .Where(id => id.Length > 0)
                    .ToList();

                list.Add(new ClientBatchItem
                {
                    Name = (string.IsNullOrWhiteSpace(firstGarmentId) ? firstColor : $"{firstGarmentId} / {firstColor}"),
                    GarmentId = colorEntry.First().GarmentId,
                    Color = firstColor,
                    SourceIds = sources.Distinct().ToArray()
                });
            }
        }

        error = null;
        items = list;
        msg = null;
        return true;
    }

    private static async Task<string[]> DownloadBatchTargetsAsync(CloudGarmentClient client, ClientBatchItem item, string batchId)
    {
        // Task.Run moves the download off the caller's context.
        return await Task.Run(async delegate
        {
            // A GUID fragment makes each item's temp folder unique. The folder is deleted here
            // if the download fails; otherwise it is removed with the batch folder after the run.
            string tempBase = Path.Combine(AppPaths.ClientBoardTemp, batchId, SafeFilePart(item.GarmentId + "_" + item.Color + "_" + Guid.NewGuid().ToString("N")[..10]));
            try
            {
                // All target paths are joined by newlines into one string, and each file is
                // fetched through the garment client's upload download.
                return await ClientBoardTargetArrangement.DownloadAsync(string.Join("\n", item.TargetPaths), tempBase, (string p) => client.DownloadUploadAsync(p, CancellationToken.None), true);
            }
            catch
            {
                TryDelete(tempBase);
                throw;
            }
        }, CancellationToken.None);
    }

    /// <summary>
    /// Builds the job record for one item. The model falls back to PublicColorPool.NovaImageModel
    /// when it is null or its id contains a colon. The method label depends on whether the id is
    /// "custom-look", and the colour is shown as the model display name.
    /// </summary>
    private static JobRecord CreateClientBatchJob(ClientBatchItem item, string styleName, string targetBoardId, string targetScope, LibraryModel model)
    {
        JobRecord jobRecord = new JobRecord();
        jobRecord.Kind = JobKind.ClientStyling;
        jobRecord.ServiceId = "book.generate";
        jobRecord.Model = ((model == null || model.Id.Contains(':')) ? PublicColorPool.NovaImageModel : model.Id);
        jobRecord.ModelDisplayName = item.Color;
        jobRecord.Method = (model?.Id == "custom-look") ? "客户端目录批量搭配图" : "图资源组批量搭配图";
        jobRecord.Mode = "商品搭配批量图";
        jobRecord.InputLabel = item.Name;
        jobRecord.OutputFolder = AppPaths.GarmentDownloads;
        jobRecord.SourceImagePath = item.Root;
        jobRecord.ClientBoard = new ClientBoardRun
        {
            StyleName = styleName,
            GarmentId = item.GarmentId,
            Color = item.Color,
            TargetScope = targetScope,
            TargetBoardId = targetBoardId,
            TargetCountLabel = item.Targets.Count + " 张",
            SourceCountText = item.SourceIds.Length + " 张同色商品图",
            TargetBoardName = string.Empty,
            RenderPath = item.Root
        };
        return jobRecord;
    }

    /// <summary>
    /// Prefers record.&lt;name&gt;; a non-string value there gives "". When record is missing, is
    /// not an object or lacks the property, the lookup falls back to the job object.
    /// </summary>
    private static string ReadBatchRecordString(JsonElement data, string name)
    {
        if (data.TryGetProperty("record", out JsonElement value) && value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out JsonElement value2))
        {
            if (value2.ValueKind != JsonValueKind.String)
            {
                return "";
            }

            return value2.GetString() ?? string.Empty;
        }

        return data.TryGetProperty("job", out JsonElement job) ? ReadBatchJobString(job, name) : "";
    }

    /// <summary>
    /// Reads only payload.&lt;name&gt;, with no fallback. A missing or non-string value gives "".
    /// </summary>
    private static string ReadBatchPayloadString(JsonElement data, string name)
    {
        if (data.TryGetProperty("payload", out JsonElement value) && value.ValueKind == JsonValueKind.Object && value.TryGetProperty(name, out JsonElement value2))
        {
            if (value2.ValueKind != JsonValueKind.String)
            {
                return "";
            }

            return value2.GetString() ?? string.Empty;
        }

        return "";
    }

    private async Task StartNewByCloudAsync()
    {
        // Nothing happens unless the subscription guard reports an active subscription.
        if (SubscriptionGuard.RequireActive())
        {
            // With no shared garment id the button is disabled for one second. If the id is still
            // empty afterwards, the button is re-enabled only when a colour is selected.
            if (string.IsNullOrEmpty(_sharedGarmentId))
            {
                StartFromImg.IsEnabled = false;
                Status.Text = "共享铸造权释放中，请稍候再生成。";
                await Task.Delay(1000);
                if (string.IsNullOrEmpty(_sharedGarmentId))
                {
                    StartFromImg.IsEnabled = _selectedColor != null;
                    Status.Text = "已释放；从衣模选取一个在售色再生成。";
                }
            }
            else
            {
                var busy = LookAnim.Start("塑造");
                _cts.Cancel();
                _cts.Dispose();
                // A fresh token source replaces the previous one, and only this request uses its
                // token.
                CancellationToken token = (_cts = new CancellationTokenSource()).Token;
                // The flag is cleared right after the job is queued and again in finally;
                // SyncNewChrome then redraws from the final state.
                _creatingNew = true;
                try
                {
                    LibraryModel targetModel = GetSelectedNewByModel();
                    // Purpose 1 (preferred model) cannot run without a selected model.
                    if (_newByPurpose == 1 && targetModel == null)
                    {
                        Status.Text = "请选择一个偏好版型后再试穿上身。";
                    }
                    else
                    {
                        string targetName = ((_newByPurpose == 1) ? (targetModel?.Name) : null);
                        // Only purpose 2 (uploaded human) uses the height scale; the others send
                        // 1.0.
                        double num = ((_newByPurpose == 2) ? HumanHeightScale() : 1.0);
                        JsonElement res = (await client.NewByImageAsync(BodyJObj(_newByPurpose, targetModel?.Id, targetName, (_newByPurpose == 0) ? _newby0CategoryId : null, num), token)).Payload;
                        _creatingNew = false;
                        Status.Text = "已排队。";
                        App.Shell?.NavigateTo("jobs");
                        App.ViewModel?.AddLogPublic("新系搭配板任务：" + PublicStyleHttp2.WriteCanonicalJson(res, false));
                        await client.LoadCreditBalanceAsync();
                        // The account list refresh is fire-and-forget; its errors are only logged.
                        _ = Task.Run(async delegate
                        {
                            try { await client.LoadMyNewItemsAsync(["garment", "model"]); }
                            catch (Exception exception) { Services.Logger.Write("新任务后刷新账号清单失败：" + exception.Message); }
                        });
                    }
                }
                catch (Exception ex4)
                {
                    Status.Text = "新建失败：" + ex4.Message;
                }
                finally
                {
                    _creatingNew = false;
                    SyncNewChrome();
                    busy.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Maps purpose 1 to PREFERRED_MODEL, 2 to UPLOADED_HUMAN and anything else to CURATED_LOOK.
    /// Fields belonging to other purposes are sent as empty strings, and batch_count is always 4.
    /// </summary>
    private JsonObject BodyJObj(int purpose, string? modelId, string? targetName, string? txt0CategoryId, double height)
    {
        JsonObject jObject = new JsonObject();
        jObject["public_garment_id"] = _sharedGarmentId?.Trim() ?? "";
        jObject["purpose_mode"] = ((purpose == 1) ? "PREFERRED_MODEL" : ((purpose == 2) ? "UPLOADED_HUMAN" : "CURATED_LOOK"));
        jObject["target_model_id"] = ((purpose == 1) ? (modelId ?? "") : "");
        jObject["target_model_name"] = (((purpose == 1) && !string.IsNullOrWhiteSpace(targetName)) ? targetName! : "");
        jObject["target_height"] = height;
        jObject["human_reference_id"] = ((purpose == 2) ? (UploadIdOf(HumanGen) ?? "") : "");
        jObject["style_text"] = ((purpose == 0) ? (Txt0.Text ?? "") : "");
        jObject["only_this_look"] = OnlyThis.IsChecked == true;
        jObject["batch_count"] = 4L;
        string? publicBoardId = "";
        // In text-to-model board mode the board id is resolved from the category id, preferring
        // the argument over _newby0CategoryId; otherwise it stays "".
        if (TextToModelBoardMode())
        {
            var studioIdeasBoardModelClient = this.client.StudioIdeasBoardModelClient;
            string argument = (txt0CategoryId ?? _newby0CategoryId ?? "").Trim();
            publicBoardId = studioIdeasBoardModelClient.RequireCategoryPayload(argument).PublicBoardId;
        }
        jObject["public_board_id"] = publicBoardId;
        jObject["instruction_version"] = "v3.5";
        // True only when _photoback, trimmed and lower-cased, equals "true"; null gives false.
        jObject["feedback"] = (_photoback?.Trim().ToLowerInvariant() == "true");
        return jObject;
    }

    /// <summary>
    /// Tried in order: the garment group, then the selected models (only when the model target is
    /// checked and the panel is visible), then the custom human. With none of them it throws.
    /// </summary>
    private JsonObject BuildBody()
    {
        JsonObject jObject = new JsonObject();
        if (TryBuildGarmentBatch(out string? v, out List<ClientBatchItem> list, out string? v2))
        {
            jObject["target_kind"] = "garment";
            JsonArray val = new JsonArray();
            foreach (ClientBatchItem item in list)
            {
                JsonArray val2 = new JsonArray();
                foreach (string sourceId in item.SourceIds)
                {
                    val2.Add(sourceId);
                }

                JsonObject jObject2 = new JsonObject();
                jObject2["name"] = item.Name;
                jObject2["source_ids"] = val2;
                val.Add(jObject2);
            }

            jObject["garments"] = val;
            return jObject;
        }

        if (GenTargetModel.IsChecked == true && HaveOrBatchPanel.Visibility == Visibility.Visible)
        {
            List<string> list2 = new List<string>();
            foreach (object selected in HaveOrList.SelectedItems)
            {
                if (selected is not LibraryModel model)
                {
                    continue;
                }

                // A model with no usable heads contributes its front thumbnail; otherwise every
                // usable head is added.
                if (!model.HeadsForClothing3.Any(h => DetailProductionPage.IsModelThumbnailUsable(model, h)))
                {
                    list2.Add(DetailProductionPage.ModelLibraryFrontThumb(model.Id));
                    continue;
                }

                list2.AddRange(model.HeadsForClothing3.Where(h => DetailProductionPage.IsModelThumbnailUsable(model, h)));
            }

            return new JsonObject
            {
                ["target_kind"] = "model",
                ["model_ids"] = new JsonArray(list2.Select(id => (JsonNode?)id).ToArray())
            };
        }

        if (GenTargetHuman.IsChecked == true)
        {
            v = UploadIdOf(HumanGen);
            if (string.IsNullOrEmpty(v))
            {
                throw new InvalidOperationException("自定义人体：先选择一张照片，出现“已就绪”后再批量。");
            }

            return new JsonObject
            {
                ["target_kind"] = "human",
                ["human_source_id"] = v
            };
        }

        // The message is not "client_side_required", so the caller reports it as a failure instead
        // of switching to the client batch.
        throw new InvalidOperationException("内存库为空：先上传真人照片（自定义人体），或在「选项库」模式下添加模特。");
    }
}
