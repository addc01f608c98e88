using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.App.Controls;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using AIVideoStudio.App.Platform;
using System.IO;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Pickers;
using WinRT.Interop;
using AV = AIVideoStudio.App.ViewModels;
using Windows.Foundation;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class HistoryPage : Page
    {
        /// <summary>
        /// Builds the action list for one history card. Order matters: the query-only recovery
        /// actions are added before the rerun actions, so a job with a known upstream task id
        /// offers "query" ahead of "generate again".
        /// </summary>
        private List<HistoryAction> BuildTaskActions(HistoryEntry entry)
        {
            var actions = new List<HistoryAction>();
            var output = entry.Outputs.FirstOrDefault();

            // ② 只要本机有结果，就总给“查看/打开所在位置”
            if (output != null)
            {
                var images = entry.Outputs
                    .Where(item => File.Exists(item) && ImageViewer.IsImagePath(item))
                    .ToList();
                // The "view" action always opens the first output. With more than one image on
                // disk it opens a gallery starting at index 0 instead.
                actions.Add(new HistoryAction(
                    entry.Local?.IsClientBoardTask == true ? "查看搭配图" : entry.IsImage ? "查看图片" : "查看成片",
                    () =>
                    {
                        if (images.Count > 1) _ = ImageViewer.ShowAsync(
                            XamlRoot, images, 0);
                        else Launch(output);
                    }));
                actions.Add(new HistoryAction("打开所在文件夹", () => RevealFile(output)));
            }

            // ① 这次生成里，每一个已出片的分镜，都有自己的保存按钮——
            // 始终对着“当前这一条结果”的清单找，而不是整个任务的累计清单。
            //
            // 见 0.8.5：原先的条件只看镜头数，20 张里作废了一张，补跑成功之后
            // 这个任务的累计清单就成了 20+1，快等于镜头数，按钮就再也出不来了，
            // 那张新图再也拿不到。清单是按订单号去重的，所以旧的作废订单还在，
            // 判断“这张图保存过没有”必须按订单号对（MatchesLocal，和 0.8.4 的
            // 历史记录对账是同一个规矩），不能只比张数。
            AV.JobItemViewModel? job = entry.Local;
            if (entry.Cloud is { } cloudJob)
            {
                // Picks ready output assets that are not on this machine. The check matches by
                // order id through MatchesLocal, not by count. An asset saved earlier still counts
                // as missing if its saved file has since been deleted.
                var missing = cloudJob.Assets
                    .Where(a => HistoryEntry.IsOutput(a) && a.Status == "ready"
                                && !HistoryResultFiles.MatchesLocal(entry.Local?.Record, a)
                                && (!_saved.TryGetValue(FileKey(entry.Id, a.Id), out var p)
                                    || !File.Exists(p)))
                    .ToList();
                // Complete needs a local job and enough shot outputs to reach both the image
                // target (at least 1) and the cloud output count. For example, a target of 20 with
                // 21 remote outputs needs 21 local outputs.
                bool complete = job is { } okJob
                    && entry.ShotOutputCount >= (entry.IsImage
                        ? Math.Max(1, okJob.ImageShotTarget) : 1)
                    && entry.ShotOutputCount >= entry.RemoteOutputCount;
                if (missing.Count > 0 && !complete)
                    actions.Add(new HistoryAction(
                        entry.IsImage ? $"保存缺失图片（{missing.Count} 张）" : "保存到本机",
                        async () =>
                        {
                            // The owner is taken before the loop so a later account switch stops
                            // the batch. Assets already saved stay saved.
                            var owner = _owner;
                            foreach (var asset in missing)
                            {
                                if (OwnerNow() != owner) break;
                                await SaveAsset(entry, asset, true);
                            }
                        }));
            }

            if (entry.Local == null && entry.Cloud is { } remote)
            {
                // Cloud-only entries get a query action unless they are finished and already have
                // outputs.
                if (entry.Status != "已完成" || entry.Outputs.Count == 0)
                    actions.Add(new HistoryAction("续查云端结果", async () =>
                    {
                        try
                        {
                            await _cloud.RequestArchiveAsync(_root, _token,
                                remote.SubaccountId, remote.JobId,
                                _life?.Token ?? default);
                            // The cached detail flag is cleared so EnsureDetailAsync fetches the
                            // detail again instead of returning early.
                            _detailRead.Remove(entry.Id);
                            await EnsureDetailAsync(entry);
                        }
                        catch (Exception ex)
                        {
                            ViewModel.StatusBar = "查询结果失败，可重试：" + ex.Message;
                        }
                    }));
            }

            if (job is { } recoverJob)
            {
                // Recovery actions are offered only when the job belongs to the current owner, has
                // a cloud entry, or has a client-board cloud job.
                bool ownsCloud = CloudOwnerKey.Same(
                    recoverJob.Record.CloudOwnerKey, _owner)
                    || entry.Cloud is not null
                    || recoverJob.HasClientBoardCloudJob;
                // 找回：本机已有上游任务编号，却没有图（remoteJob 忘记/掉了）。
                // 这时按钮会怎么做只能是“重试生成”，会再发起一次；
                // 必须放在此之前，只续查
                if (ownsCloud && recoverJob.CanResumeRemote)
                    actions.Add(new HistoryAction("查询已有结果", async () =>
                    {
                        // 只查，绝不重新生成
                        if (recoverJob.Record.ClientBoard is not null)
                            await ViewModel.RecoverClientBoardAsync(recoverJob);
                        else
                            await ViewModel.ResumeAsync(entry.IsExternal
                                ? ViewModel.ImportForRecovery(recoverJob.Record)
                                : recoverJob);
                        // Clearing the fingerprint makes RenderList rebuild the cards even if
                        // nothing else has changed.
                        _fingerprint = "";
                        RenderList();
                    }));

                if (ownsCloud && recoverJob.CanRecoverImageShots)
                    actions.Add(new HistoryAction("查询已有图片", async () =>
                    {
                        await ViewModel.RecoverImageShotsAsync(entry.IsExternal
                            ? ViewModel.ImportForRecovery(recoverJob.Record)
                            : recoverJob);
                        _fingerprint = "";
                        RenderList();
                    }));

                if (recoverJob.CanCancelLocally && !entry.IsExternal)
                    actions.Add(new HistoryAction("取消任务", () => ViewModel.Cancel(recoverJob)));

                // 搭配图卡在“补归档”阶段（0.9.9）：归档明确失败时上游图片其实
                // 已经生成好了，这里用已知的任务号把图取回、补归档；对方仍明确
                // 拒绝（任务已删除）才真正落到诊断页
                if (recoverJob.Record.ClientBoard is { } archiveBoard
                    && string.IsNullOrWhiteSpace(archiveBoard.AssetId)
                    && !recoverJob.IsActive)
                {
                    // A null LocalPath becomes "", for which File.Exists is false. The image paths
                    // are then the only way to pass.
                    bool hasImage = File.Exists(archiveBoard.LocalPath ?? "")
                        || recoverJob.Record.ImageOutputPaths.Any(File.Exists);
                    if (hasImage)
                        actions.Add(new HistoryAction("继续归档搭配图（不再扣费）", async () =>
                        {
                            try
                            {
                                // Uses the known task id to fetch and archive. No new generation
                                // is started.
                                await ClientBoardArchiveRecovery.ResumeAsync(
                                    recoverJob.Record, _life?.Token ?? default);
                            }
                            catch (Exception ex)
                            {
                                // 任务记录已删（对方明确拒绝），改成可重试的失败状态，
                                // 按钮回到“继续归档”
                                recoverJob.Record.Status = JobStatus.Failed;
                                // The error text is kept on the record so the card can show why
                                // archiving failed.
                                recoverJob.Record.ErrorMessage = ex.Message;
                                recoverJob.Record.StatusDetail = "搭配图补归档失败";
                            }
                            finally
                            {
                                // 不论成功还是失败都把最终状态写回，
                                // 避免卡片永远停在"补归档中"
                                ViewModel.RefreshClientBoardJob(recoverJob.Record);
                                _fingerprint = "";
                                RenderList();
                            }
                        }));
                }

                // 0.9.10：拍摄任务补充分镜（详情）。声明了数量但还没建分镜行
                // 就被重启打断的旧任务，之前没有入口——失败横幅明明写着
                // 「（详情）」，按钮只有“模型失败”这一个；补上这个才没有死按钮。
                if (!entry.IsExternal
                    && recoverJob.Record.ClientShoot is { Shots.Count: 0 }
                    && recoverJob.Record.Status == JobStatus.Failed)
                {
                    actions.Add(new HistoryAction("准备被中断，带回素材重新开始", () =>
                    {
                        try
                        {
                            ViewModel.Composer.RestorePhotoForRerun(recoverJob.Record);
                            ViewModel.RequestNavigation("shoot-photo");
                        }
                        catch (Exception ex)
                        {
                            ViewModel.StatusBar = "历史素材未能带回：" + ex.Message;
                        }
                    }));
                }

                // External entries and jobs still running never get rerun actions.
                bool rerunnable = !entry.IsExternal && !recoverJob.IsActive;
                // 0.9.10：拍摄任务重新拍摄（替换工作台输入，不建任务不扣费）
                if (rerunnable && recoverJob.Record.TaskKind == JobTaskKind.ClientShoot
                    && recoverJob.Record.ClientShoot is { Shots.Count: > 0 })
                {
                    actions.Add(new HistoryAction("带回素材重新拍摄", () =>
                    {
                        try
                        {
                            ViewModel.Composer.RestorePhotoForRerun(recoverJob.Record);
                            ViewModel.RequestNavigation("shoot-photo");
                        }
                        catch (Exception ex)
                        {
                            ViewModel.StatusBar = "历史素材未能带回：" + ex.Message;
                        }
                    }));
                }
                // 0.9.8：已登记上游任务号的分镜（本机 remote_job，或云端归档已有 TID）
                // 走续查，不再“重试生成”重复扣费
                bool knownTask = recoverJob.HasKnownImageTaskIds
                    || recoverJob.HasPendingPhotoFinish
                    || recoverJob.HasPendingImageAuthorization
                    || recoverJob.Record.ClientShoot is { } shootSpec
                    && shootSpec.Shots.Any(shot => !string.IsNullOrWhiteSpace(shot.TaskId)
                        && !shot.TaskId.StartsWith("relay_accept_",
                            StringComparison.OrdinalIgnoreCase));
                // 续查成功后会把已取回的图片写进本机记录，超过门槛一样要出“保存到本机”，
                // 所以这个按钮不能再“版本一变就消失”，只有正在做事的时候才装死。
                if (ownsCloud && recoverJob.CanRecoverClientShoot && knownTask)
                {
                    // While this same entry is recovering, a disabled placeholder takes the
                    // button's place, so the recovery cannot be started twice.
                    if (_recovering && string.Equals(_recoverEntryKey, entry.Key, StringComparison.Ordinal))
                    {
                        actions.Add(new HistoryAction("正在查询已有图片…", () => { }, false));
                    }
                    else
                    {
                        actions.Add(new HistoryAction("查询已有图片（不重新生成）", async () =>
                        {
                            await RecoverClientShootAsync(entry, recoverJob);
                        }));
                    }
                }
                if (!entry.IsExternal && !recoverJob.IsClientBoardTask
                    && ViewModel.CanContinueHistory(recoverJob))
                {
                    actions.Add(new HistoryAction(
                        $"生成缺失图片（{recoverJob.MissingShotCount} 张）",
                        async () =>
                        {
                            // Each await below is followed by an owner check, so a dialog answered
                            // after an account switch does nothing.
                            var owner = _owner;
                            var detail = $"会先核对原任务：已作废或未生成的缺失图才补生成，"
                                + $"已有的 {recoverJob.ImageShotsDone} 张不会重复扣费；"
                                + "生成按当前价格计费。";
                            if (!await ConfirmHistoryAsync(
                                    "生成缺失图片", detail, "开始核对并生成")
                                || OwnerNow() != owner)
                                return;

                            // A true result ends the handler. The second, charging pass runs only
                            // after a second confirmation and only if shots are still missing.
                            if (await ViewModel.GenerateMissingImagesAsync(recoverJob, false)
                                || OwnerNow() != owner)
                                return;

                            // 核对后仍有缺失：那几张的原任务可能已经扣过费，
                            // 再确认一次才继续，让用户知道会不会被重复计费
                            if (recoverJob.MissingShotCount == 0) return;
                            // The count is read again after the first pass, so the prompt shows
                            // what is still missing, not the number from before the check.
                            var second = $"还有 {recoverJob.MissingShotCount} 张的原任务"
                                + "可能已经扣过费或仍在上游，继续生成会对这些张再次计费；"
                                + "已取回的图片不会重复生成。";
                            if (await ConfirmHistoryAsync("仍要生成缺失图片", second, "仍要生成")
                                && OwnerNow() == owner)
                                await ViewModel.GenerateMissingImagesAsync(recoverJob, true);
                        }));
                }

                // 删除记录——这是用户自己产生的历史，删掉不动任何文件（0.9.1）
                if (!entry.IsExternal && ViewModel.CanRemoveHistory(recoverJob))
                    actions.Add(new HistoryAction("删除记录",
                        async () => await DeleteHistoryAsync([recoverJob])));

                // 最后兜底：没有上游任务编号就以上这些都不触发，卡片会一直停在态势灯上
                if (!recoverJob.IsActive && !recoverJob.IsClientBoardTask
                    && !JobRetryFactory.HasUnconfirmedVideoSubmission(recoverJob.Record)
                    && !JobRetryFactory.HasUnconfirmedImageSubmission(recoverJob.Record)
                    && !JobRetryFactory.HasUnconfirmedImageAuthorization(recoverJob.Record)
                    // 素材没了（磁盘清过/参考图丢了）就给不了按钮了，只留态势文字
                    && recoverJob.Record.CanRun)
                    actions.Add(new HistoryAction("重新生成（新任务）", async () =>
                    {
                        // The owner is taken before any dialog so that answers given after an
                        // owner change are dropped.
                        var owner = _owner;
                        // 视频要重新确认方案/人脸；图片/LIVE 复用参考图。
                        // 拍摄任务另给张数（留着还能续查，按钮就不再写死“提交”了）
                        if (recoverJob.Record.TaskKind is JobTaskKind.Video or JobTaskKind.Voice)
                        {
                            // 见 0.9.8：原先静默复制旧记录重建（注释自己写着
                            // deliberately 不问用户），改请求页面回填工作台，
                            // 不再跳过方案确认与人脸静音裁剪
                            if (await ConfirmHistoryAsync(
                                    "重新制作视频",
                                    "将原素材和拍摄设置带回视频工作台，替换工作台当前输入。"
                                    + "请核对当前报价后手动生成新视频；原任务和结果保留。"
                                    + "口播、续写等原创内容需要重新确认方案。",
                                    "带入工作台")
                                && OwnerNow() == owner)
                                ViewModel.RerunAsNew(recoverJob);
                            return;
                        }

                        // The current count is clamped to 1..LocalPageSize. For example, 0 becomes
                        // 1, and a value above LocalPageSize becomes LocalPageSize.
                        var currentCount = Math.Clamp(
                            recoverJob.Record.ImageGenerationCount, 1, LocalPageSize);
                        var asksCount = recoverJob.Record.TaskKind is JobTaskKind.ClientShoot or JobTaskKind.Prompt;
                        var rerunCount = asksCount ? await PromptRerunCountAsync(currentCount) : null;
                        // A cancelled count prompt, or an owner change, ends the handler without
                        // rerunning; image, LIVE and style-image jobs rerun with their own count.
                        if (asksCount && rerunCount is null || OwnerNow() != owner) return;
                        ViewModel.RerunAsNew(recoverJob, rerunCount);
                    }));

                // ⑦ LIVE：本机 Record 的状态与参数准确，可直接重跑
                // LIVE 卡了（0.9.7）：续查（不扣费）+ 生成缺失条目（仍扣费）
                if (!entry.IsExternal && !recoverJob.IsActive
                    && recoverJob.Record.TaskKind == JobTaskKind.LiveVideo
                    && recoverJob.Record.CanRun)
                {
                    // A missing LiveVideo block is treated as an empty item list, so all the
                    // counts below are 0.
                    var liveItems = recoverJob.Record.LiveVideo?.Items
                        ?? new List<Core.Models.LiveVideoItem>();
                    // Cloud resume is offered only when at least one item has a cloud job id.
                    bool hasRemote = liveItems.Any(i => !string.IsNullOrWhiteSpace(i.CloudJobId));
                    if (hasRemote)
                    {
                        actions.Add(new HistoryAction("从远程续查（不重新生成）", () =>
                            ViewModel.ResumeLiveVideoFromCloud(recoverJob)));
                    }
                    // 把原来那条写死的“Rerun 会重新复刻参考图……”显示也算清楚：
                    // 静帧已经有了就明确说"会复用、不再扣费"，仍扣 ¥0.50/条是复刻耗时接口钱
                    int liveDone = liveItems.Count(i => !string.IsNullOrWhiteSpace(i.OutputPath)
                        && File.Exists(i.OutputPath));
                    int liveStills = liveItems.Count(i =>
                        !string.IsNullOrWhiteSpace(i.StillPath)
                        && File.Exists(i.StillPath));
                    int liveTotal = liveItems.Count;
                    // "Continue" needs some items done and some left. For example, with 5 items
                    // and 2 finished files the label reads "剩余 3 条". With none done, existing
                    // stills decide between the two rerun labels.
                    var rerunText = liveDone > 0 && liveTotal > liveDone
                        ? $"继续生成 LIVE（剩余 {liveTotal - liveDone} 条，复用已有静帧）"
                        : liveStills > 0
                            ? $"重跑 LIVE（复用 {liveStills} 张已复刻静帧）"
                            : "重跑 LIVE（重新复刻参考图）";
                    actions.Add(new HistoryAction(rerunText, async () =>
                    {
                        var owner = _owner;
                        // The cost text depends only on whether stills exist, not on how many
                        // items are already done.
                        var detail = liveStills > 0
                            ? $"会复用已经复刻好的 {liveStills} 张静帧，不再重复扣 ¥0.50/条；"
                              + "已完成的条数也不会重复提交。\n"
                              + "接下来的云端生成按每条 ¥5.00 计费。"
                            : "这次会重新复刻参考图（¥0.50/条）并提交云端生成（¥5.00/条）。";
                        if (await ConfirmHistoryAsync("继续生成 LIVE", detail, "继续")
                            && OwnerNow() == owner)
                            ViewModel.Rerun(recoverJob);
                    }));
                }

                // 0.9.10：本机日志入口（错误信息已展开，取消/完成状态原来只有
                // “模型已计费（查看详情）”一行文字）——对*所有*任务开放，
                // 不只是带错误信息的失败任务：取消信息存在 JobRecord.Usage 里
                // 而非 ErrorMessage（0.10.6 权益报告第二轮的疏漏）
                var diagnosticJob = recoverJob;
                actions.Add(new HistoryAction("本地日志",
                    async () => await ShowTaskLogAsync(diagnosticJob.Record)));
            }

            return actions;
        }

        private async Task RecoverClientShootAsync(HistoryEntry entry, AV.JobItemViewModel job)
        {
            // Only the same entry is guarded. A different entry replaces the key and message of
            // the one in flight.
            if (_recovering
                && string.Equals(_recoverEntryKey, entry.Key, StringComparison.Ordinal))
                return;

            _recoverEntryKey = entry.Key;
            _recovering = true;
            _recoverMessage = "正在按上游任务号查询已有结果（只查询，不会重新生成）…";
            // The card is rendered before the await so the "query only" message shows while the
            // request runs.
            _fingerprint = "";
            RenderList();
            // 见 0.8.7：续查报的是“已取回几张”这种事实，不能吞成“已搭配 22/0 张”
            try
            {
                var result = await ViewModel.RecoverClientShootAsync(job);
                _recoverMessage = BuildRecoverResult(job, result);
            }
            catch (Exception ex)
            {
                _recoverMessage = "续查失败：" + ex.Message;
            }
            finally
            {
                // The finally block always clears the busy state and re-renders, on failure as
                // well, so the button returns.
                _recovering = false;
                _fingerprint = "";
                RenderList();
            }
        }

        private static string BuildRecoverResult(AV.JobItemViewModel job,
            AIVideoStudio.Core.Services.ClientShootRecoveryResult? result)
        {
            var r = job.Record;
            // 图片数和错误口径以磁盘为准（见 0.8.7：用内存里的清单会说谎）
            int disk = r.ImageOutputPaths.Count(File.Exists);
            // The target is at least 1, so the text never reads "n/0".
            int target = Math.Max(1, r.ImageGenerationCount);
            // With no result, the saved status detail is shown if it is not blank.
            if (result is null)
                return r.StatusDetail?.Trim() is { Length: > 0 } detail
                    ? detail : "续查没有返回结果，可稍后重试。";

            if (result.Complete || job.IsComplete)
                return $"续查完成：已取回 {disk} 张，未重新生成。";

            var parts = new List<string> { $"续查完成：当前 {disk}/{target} 张。" };
            if (result.Pending > 0)
                parts.Add($"上游生成中 {result.Pending} 张，客户端会自动继续取回，无需重复点击。");
            if (result.Failed > 0)
                parts.Add($"{result.Failed} 张查询失败，客户端会自动重试。");
            if (result.Missing > 0)
                parts.Add($"{result.Missing} 张没有上游任务号，无法续查。");
            if (result.Rejected > 0)
                parts.Add($"{result.Rejected} 张查询被上游拒绝，无法确认。");
            // Generating again is suggested only for shots that cannot be queried, meaning they
            // have no task id or were rejected.
            if (result.Missing > 0 || result.Rejected > 0)
                parts.Add($"只能重试生成缺失的 {job.MissingShotCount} 张（会产生费用，已有的不会重复扣费）。");
            return string.Join(" ", parts);
        }

        // 这张图当前是不是拉高标准保存后的封面（见 0.8.8：iPhone「实况」生成器
        // 要求封面和片子的静帧一模一样）
        private static bool IsLookCard(HistoryEntry entry, string path)
        {
            var look = entry.Local?.Record.LookCardPath;
            // Compares paths ignoring case. An empty or missing look path never matches.
            return !string.IsNullOrEmpty(look)
                && string.Equals(path, look, StringComparison.OrdinalIgnoreCase);
        }

        private FrameworkElement LocalTile(string path, bool video, string caption,
            bool output, IReadOnlyList<string>? previewImages = null, int previewIndex = 0,
            HistoryEntry? entry = null, SemaphoreSlim? gate = null)
        {
            var panel = new StackPanel
            {
                Spacing = 5, Width = output ? 150 : 88, Margin = new Thickness(0, 0, 6, 8)
            };
            // 视频用首帧海报占位：原来一律用 BitmapImage(file.mp4) 会白白失败一次，
            // 还会把拿不到视频草图的视频任务误打成"本地图片"
            var image = new Image { Stretch = Stretch.Uniform };
            // Preview loading is attached before the image sits in a button, so it starts on the
            // image's Loaded event.
            AttachLocalPreview(path, video, image, entry, gate);
            // 播放键应该是“打开视频”做的事。原来视频格子只有一个不能点的文件名，
            // 图片格子是整格按钮；又因为上面已经有个「▶ 视频名」标签，外壳再套一层
            // 播放键会摞成两个。所以把格子本身做成按钮——视频就是播放器，
            // 标签只说明它在播什么，不重复充当控件。
            var root = new Button
            {
                Content = image,
                Width = panel.Width, Height = output ? 230 : 125,
                Padding = new Thickness(0), IsEnabled = File.Exists(path)
            };
            panel.Children.Add(root);
            // The "▶ " prefix is the only marker a video gets in the label.
            panel.Children.Add(Label((video ? "▶ " : "") + caption, 12));
            if (video)
            {
                ToolTipService.SetToolTip(root, "单击播放视频\n" + Path.GetFileName(path));
                root.Click += (_, _) => Launch(path);
            }
            else
            {
                var gallery = previewImages?.Where(item => File.Exists(item)
                    && ImageViewer.IsImagePath(item)).ToList() ?? [];
                ToolTipService.SetToolTip(root, gallery.Count > 1
                    ? "双击查看大图（← / → 切换）\n" + Path.GetFileName(path)
                    : "双击查看大图\n" + Path.GetFileName(path));
                // Images open on double tap, and Enter or Space does the same for keyboard users.
                // A single click does nothing.
#if false // second copy: OpenHistoryPreview and OpenHistoryPreviewOnKey (.RerunActions.cs) also open a live photo, and a lone picture (an input) by itself
                RegisterResultDoubleTap(root, () => _ = ImageViewer.ShowAsync(
                    XamlRoot, gallery, previewIndex));
                root.KeyDown += (_, args) =>
                {
                    if (args.Key is Windows.System.VirtualKey.Enter
                        or Windows.System.VirtualKey.Space)
                        _ = ImageViewer.ShowAsync(XamlRoot, gallery, previewIndex);
                };
#endif
                RegisterResultDoubleTap(root, () => OpenHistoryPreview(path, gallery, previewIndex));
                root.KeyDown += (_, args) => OpenHistoryPreviewOnKey(args, path, gallery, previewIndex);
                // A photo whose finish (后期) came back opens beside it in the before/after viewer.
                if (output && PhotoFinishOf(path) is { } finish)
                    panel.Children.Add(Action("对比后期", () => _ = ComparePhotoFinishAsync(path, finish), true));
            }
            return panel;
        }

        private void AttachLocalPreview(string path, bool video, Image image,
            HistoryEntry? entry = null, SemaphoreSlim? gate = null,
            bool allowVideoExtraction = true, bool startNow = false)
        {
            System.Threading.CancellationTokenSource? previewLifetime = null;
            // Unloading, or recycling the image for a different entry, cancels any decode still in
            // flight for the old path.
            image.Unloaded += (_, _) => CancelPreviewLifetime(ref previewLifetime);
            image.DataContextChanged += (_, _) =>
            {
                if (!ReferenceEquals(image.DataContext, entry))
                    CancelPreviewLifetime(ref previewLifetime);
            };

            image.Loaded += async (_, _) =>
            {
                // With extraction disallowed, the file is decoded as an image through the shared
                // concurrency limiter and the optional gate, never with ffmpeg.
                if (!allowVideoExtraction && EntryStillCurrent(image, entry))
                {
                    // File 引用得保住到解码结束——解码器自己会翻容器里可能存在的
                    // （坏掉的）内嵌缩略图，外层在 using 里提前 dispose 就会释放
                    // JobDetailPage 同款故障。详细取舍见 VideoThumbnailCache
                    var ct = EnsurePreviewLifetime(ref previewLifetime);
                    _ = await PreviewConcurrency.RunAsync(ct,
                        async storage =>
                        {
                            // Checked again inside the limiter because the slot may arrive after
                            // the container has been reused.
                            if (!EntryStillCurrent(image, entry)) return;
                            var decoded = await LoadGuardedAsync(
                                () => ImagePreviewFactory.LoadAsync(
                                    path, ImagePreviewFactory.GridLimit, ct, storage));
                            if (!decoded.Succeeded || !EntryStillCurrent(image, entry)) return;
                            image.Source = decoded.Image;
                            // If the image sits directly in a Grid, that Grid is hidden once the
                            // decode succeeds.
                            var status = image.Parent as Grid;
                            if (status is not null)
                                status.Visibility = Visibility.Collapsed;
                        }, gate: gate);
                    return;
                }
                if (video)
                    _ = FillPoster(path, image);
                else if (EntryStillCurrent(image, entry))
                {
                    var ct = EnsurePreviewLifetime(ref previewLifetime);
                    ImagePreview decoded;
                    try { decoded = await ImagePreviewFactory.LoadAsync(path, ImagePreviewFactory.GridLimit, ct); }
                    catch (OperationCanceledException) { return; }
                    catch (Exception ex) { Services.Logger.Write($"历史图片预览失败：{ex.Message}"); return; }
                    if (!decoded.Succeeded) return;
                    if (!EntryStillCurrent(image, entry)) return;
                        image.Source = decoded.Image;
                }
            };
            // Covers an image already loaded when this is attached, where Loaded would not fire
            // again.
            if (startNow && image.IsLoaded)
                _ = FillPoster(path, image);
        }

        /// <summary>
        /// True when no entry is given or the DataContext is not a HistoryEntry. Only a different
        /// HistoryEntry counts as stale.
        /// </summary>
        private static bool EntryStillCurrent(Image image, HistoryEntry? entry)
            => entry is null || image.DataContext is not HistoryEntry current
                || ReferenceEquals(current, entry);

        // 视频没有 PNG 草图时退回 ffmpeg 抽一帧当封面。这个文件本来就放在
        // 视频工作台/素材背包能看到的目录里，只确认"这真的是一段视频"
        // 就抽：覆盖之前按画幅猜的名字认不出来，和 0.8.1 的"默认竖屏"错型
        private async Task FillPoster(string path, Image image)
        {
            try
            {
                var frame = await VideoThumbnailCache.GetOrExtractAsync(path);
                // If the page lifetime is null or cancelled, the frame is not applied.
                if (frame is not null && _life?.IsCancellationRequested == false)
                    image.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(frame));
            }
            catch { }
        }

        private FrameworkElement RemoteTile(HistoryEntry entry,
            AIVideoStudio.Core.Services.CloudJobAsset asset, bool output)
        {
            var panel = new StackPanel
            {
                Spacing = 5, Width = output ? 150 : 88, Margin = new Thickness(0, 0, 6, 8)
            };
            bool ready = asset.Status == "ready";
            var grid = new Grid { Width = panel.Width, Height = output ? 230 : 125 };
            var image = new Image { Stretch = Stretch.Uniform };
            grid.Children.Add(image);
            var hint = Label(!ready ? "素材未就绪"
                : asset.Kind == "video" ? "▶ 云端视频" : "云端图片", 12);
            hint.HorizontalAlignment = HorizontalAlignment.Center;
            hint.VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(hint);
            var tile = new Border
            {
                Background = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current
                    .Resources["LayerFillColorDefaultBrush"], CornerRadius = new CornerRadius(6), Child = grid
            };
            panel.Children.Add(tile);
            // 双击云端图片 = 预览（见 SaveAsset）
            if (ready && asset.Kind == "image")
            {
                ToolTipService.SetToolTip(tile, "双击预览云端图片");
                // handledEventsToo is true so the double tap still arrives if a child has already
                // handled it.
                tile.AddHandler(UIElement.DoubleTappedEvent,
                    new Microsoft.UI.Xaml.Input.DoubleTappedEventHandler(
                        async (_, args) => { args.Handled = true; await SaveAsset(entry, asset, false); }),
                    true);
            }
            if (ready && asset.Kind == "image")
                _ = LoadRemoteImage(asset, image, hint);
            // An earlier save error for this asset changes the caption and turns the button into
            // "重试保存".
            var saveError = _saveErrors.GetValueOrDefault(FileKey(entry.Id, asset.Id));
            panel.Children.Add(Label(saveError is not null ? "保存失败：" + saveError
                : ready ? (output ? "未保存到本机" : asset.Role)
                : string.IsNullOrEmpty(asset.Error) ? asset.Status : asset.Error, 12));
            if (ready)
            {
                var open = Action("预览", async () => await SaveAsset(entry, asset, false), true);
                panel.Children.Add(open);
                if (output)
                    panel.Children.Add(Action(
                        saveError is null ? "保存到本机" : "重试保存",
                        async () => await SaveAsset(entry, asset, true), true));
            }
            return panel;
        }

        private async Task LoadRemoteImage(AIVideoStudio.Core.Services.CloudJobAsset asset,
            Image image, TextBlock hint)
        {
            if (_life is null) return;
            var owner = _owner;
            var root = _root;
            var token = _token;
            var ct = _life.Token;
            // The key includes the owner, so preview downloads are cached per account and never
            // shared between accounts.
            var key = owner + "|" + asset.Id;
            // Tiles showing the same asset share one download task.
            if (!_previews.TryGetValue(key, out var task))
            {
                task = FetchAndDecodePreviewAsync();
                _previews[key] = task;
            }
            var path = await task;
            if (path is null)
            {
                // A failed or discarded fetch is dropped from the cache so a later render can try
                // again.
                _previews.Remove(key);
                return;
            }
            // Checked after each await: an owner change or cancellation leaves the tile untouched.
            if (OwnerNow() != owner || ct.IsCancellationRequested) return;
            var preview = await ImagePreviewFactory.LoadAsync(
                path, 320, ct);
            if (OwnerNow() != owner || ct.IsCancellationRequested) return;
            image.Source = preview.Succeeded
                ? AIVideoStudio.App.Converters.PathToImageConverter.ThumbnailSource(preview) : null;
            if (image.Source is not null)
                hint.Visibility = Visibility.Collapsed;

            async Task<string?> FetchAndDecodePreviewAsync()
            {
                // 网格里的每一张都先下来再预览：这期间可能有不可信渠道换过后端 /
                // 账户重连，而 Cancel 声明的承诺是“取消之后历史页停止更新界面”
                var temp = await _cloud.FetchAssetAsync(root, token, asset.DownloadUrl,
                    OutputFilePolicy.ReasonablePixelLimit, ct);
                // A download finished after an owner change or cancellation has its temp file
                // deleted and is not shown.
                if (OwnerNow() != owner || ct.IsCancellationRequested)
                {
                    TryDelete(temp);
                    return null;
                }
                var guard = await Task.Run(() => OutputFilePolicy.InspectImage(temp), ct);
                // Files the policy does not accept for display are deleted and never decoded into
                // the grid.
                if (!OutputFilePolicy.IsServedPolicyDisplay(guard.Error))
                {
                    TryDelete(temp);
                    return null;
                }
                return temp;
            }
        }
    }
}
