using System.Threading;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Text.Json.Serialization;
using Windows.ApplicationModel.DataTransfer;

namespace AIVideoStudio.App.Pages;

public sealed partial class OotdPage : Page, System.ComponentModel.INotifyPropertyChanged
{
    private void OnBackToRecipes(object sender, RoutedEventArgs e)
    {
        // While scene images are still being generated the panel switch is ignored, so the user
        // cannot leave a run that is still writing into Scenes.
        if (_sceneGenerating) return;
        OotdScenePanel.Visibility = Visibility.Collapsed;
        OotdRecipePanel.Visibility = _currentRecipe == null ? Visibility.Collapsed : Visibility.Visible;
        OotdResultPlaceholder.Visibility = _currentRecipe == null ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>双击生成图 → 集中预览。Tag 存的是出图路径。</summary>
    private void OnPreviewSceneImage(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (sender is not FrameworkElement el || el.Tag is not string path || string.IsNullOrWhiteSpace(path)) return;
        e.Handled = true;
        ImageViewer.ShowAsync(XamlRoot, path, "搭配图");
    }

    private async void OnShowSceneConfig(object sender, RoutedEventArgs e)
    {
        // Fewer than two inputs means the identity photo or at least one outfit photo is missing.
        // The panel is shown with a hint instead of planning, and no recipe is requested.
        if (SelectedInputCount < 2)
        {
            OotdResultPlaceholder.Visibility = Visibility.Collapsed;
            OotdRecipePanel.Visibility = Visibility.Collapsed;
            SceneConfigBanner.Visibility = Visibility.Collapsed;
            OotdScenePanel.Visibility = Visibility.Visible;
            OotdSceneSummary.Text = "先选择出镜人物，再加入至少一张搭配图。";
            RefreshGenerateState();
            return;
        }
        await EnsureRecipeAsync();
    }

    private async void OnGenerateVideos(object sender, RoutedEventArgs e)
    {
        if (_videoGenerating) return;
        // When scene images are already being generated, the image step is skipped and the video
        // step works only with cards that already have images.
        if (!_sceneGenerating)
        {
            if (!HasIdentityOrOriginal)
            {
                Status("请先选择模特种子，再生成视频。");
                return;
            }
            // Records whether the claim succeeded, so the finally block releases the job slot only
            // when it was actually taken.
            var generationToken = false;
            try
            {
                // The exclusive claim is keyed by the seed's model name. If another job holds it,
                // nothing is generated and nothing is charged.
                if (!await SerialJobScheduler.TryClaimJobAsync(_identityLabel, exclusive: true))
                {
                    Status("另一项即梦任务正在运行，请稍后再生成视频。");
                    return;
                }
                generationToken = true;
                await GenerateSceneImagesAsync(Scenes.Where(card => !card.HasImage).Select(card => card.Number).ToList());
            }
            finally
            {
                if (generationToken) SerialJobScheduler.ReleaseJob(_identityLabel);
            }
        }
        // Only cards that are ticked and already have an image can become videos. Cards that are
        // ticked but have no image are skipped without a message.
        var picked = Scenes.Where(card => card.IsSelected && card.HasImage).ToList();
        if (picked.Count == 0)
        {
            Status("请先生成搭配图并至少勾选一张（可再过一遍审核）。");
            return;
        }

        // 没有已存在的视频 → 整批套同一个时长。
        if (picked.All(card => !card.HasVideo))
        {
            // In a fresh batch every card gets the same duration and tier before the cost dialog,
            // so the dialog prices what will actually be sent. Index 1 of the resolution box means
            // 1080P; any other index means 720P.
            var seconds = SelectedDuration;
            var tier = (ResolutionBox?.SelectedIndex ?? 0) == 1 ? "1080P" : "720P";
            foreach (var card in picked) { card.VideoSeconds = seconds; card.VideoTier = tier; }
            if (!await ConfirmAsync("生成视频", QuoteText + "，继续？", "生成")) return;
            // The charge covers images only: one CreativeCostPerShot per picked card. For example,
            // 4 cards at a cost of 2 reserve 8. A cost of 0 skips the deduction, so reservationId
            // stays null.
            var imageCost = picked.Count * ProductionJobSupport.CreativeCostPerShot;
            string? reservationId = null;
            if (imageCost > 0
                && !await PaymentService.TryDeductAsync("ootd", "图片口播 · 搭配图成片", imageCost, id => reservationId = id))
            { Status(PaymentService.LastFailureReason); return; }
            // Success means at least one card ended up with VideoBilled. If every card failed, the
            // finally block refunds the whole reservation, and it also does so when
            // GenerateVideosAsync throws.
            var productionCompleted = false;
            try
            {
                await GenerateVideosAsync(picked, billed: true, productionReservationId: reservationId);
                productionCompleted = picked.Any(card => card.VideoBilled);
            }
            finally
            {
                if (!productionCompleted && !string.IsNullOrWhiteSpace(reservationId))
                    await PaymentService.RefundAsync(reservationId, "搭配图生成没有产出");
            }
            return;
        }

        // Here at least one picked card already has a video. A card counts as "replaced" when its
        // stored seconds or tier differ from what the fetched settings would use now. Cards with
        // VideoSeconds of 0 are never counted.
        var dev = await HintReplayService.FetchAsync();
        var replaced = picked.Count(card => card.VideoSeconds > 0
            && !(card.VideoSeconds == dev.SecondsFor(card.VideoSeconds)
                && string.Equals(card.VideoTier, dev.TierFor(), StringComparison.OrdinalIgnoreCase)));
        var added = picked.Count(card => !card.HasVideo);
        if (replaced + added > 0)
        {
            // The preview count covers all ticked cards that have images but no video across
            // Scenes, not just those in picked. Those cards are added to the count in the
            // estimate. For example, with added 2, preview 2 and TotalRmb 1.5, the estimate shows
            // ¥6.
            var preview = Scenes.Count(card => card.IsSelected && card.HasImage && !card.HasVideo);
            var prompt = $"按现在生成的这套可环保 {dev.Seconds}s，{added + preview} 条片会向即梦新生成，预计花费约 ¥" + ((added + preview) * dev.TotalRmb).ToString("0.##", CultureInfo.InvariantCulture);
            if (replaced > 0) prompt += $"，其中 {replaced} 条换掉历史片（换掉的片保留但收不回钱）";
            prompt += "，继续？";
            if (!await ConfirmAsync("续传到环保线", prompt, "生成"))
            {
                Status("已取消续传到环保线；点「🔁 暂停出片」重试仅基于可续查的结果。");
                return;
            }
        }
        // Only newly added cards are charged here. Replaced cards are covered by the dialog above
        // and add nothing to this reservation.
        var productionCost = added * ProductionJobSupport.CreativeCostPerShot;
        string? productionReservation = null;
        if (productionCost > 0
            && !await PaymentService.TryDeductAsync("ootd", "图片口播 · 续传生成", productionCost, id => productionReservation = id))
        { Status(PaymentService.LastFailureReason); return; }
        var resumeCompleted = false;
        try
        {
            await GenerateVideosAsync(picked, billed: true, productionReservationId: productionReservation);
            resumeCompleted = picked.Any(card => card.VideoBilled);
        }
        finally
        {
            // The refund follows the same rule as the fresh batch: it happens only when no picked
            // card was billed and a reservation exists.
            if (!resumeCompleted && !string.IsNullOrWhiteSpace(productionReservation))
                await PaymentService.RefundAsync(productionReservation, "续传没有产出");
        }
    }

    /// <summary>
    /// 续查上次没成功的视频：按上次的时长/档位取回，不会重新生成。
    /// </summary>
    private async void OnResumeVideos(object sender, RoutedEventArgs e)
    {
        // Resuming is blocked while any other generation or planning is running, because those
        // runs share the progress bar and the card state.
        if (_videoGenerating || _sceneGenerating || _planning) return;
        var resumable = Scenes.Where(card => card.CanResumeVideo).ToList();
        if (resumable.Count == 0)
        {
            Status("没有待续查的视频；已生成成功的视频会直接显示。");
            return;
        }
        // 按上次生成成功的参数续查（同一 TaskId/UsageId 就是这个时长/档位）；每张卡用它自己的，这里只作缺省和记录标题。
        var seconds = resumable[0].VideoSeconds > 0 ? resumable[0].VideoSeconds : SelectedDuration;
        var tier = string.IsNullOrWhiteSpace(resumable[0].VideoTier)
            ? ((ResolutionBox?.SelectedIndex ?? 0) == 1 ? "1080P" : "720P")
            : resumable[0].VideoTier;

        // The history job is started before any UI state changes. If that call throws,
        // _videoGenerating has not been set yet and the page stays usable.
        StartOotdVideoHistoryJob(resumable, seconds, tier);
        _videoGenerating = true;
        // Any earlier token source is cancelled and disposed before being replaced. The lambdas
        // capture the local `cancellation`, so a later replacement does not change the token they
        // see.
        _videoCts?.Cancel();
        _videoCts?.Dispose();
        _videoCts = new CancellationTokenSource();
        var cancellation = _videoCts;
        _videoDone = 0;
        _videoSelectedTotal = resumable.Count;
        OotdSceneProgress.Maximum = Math.Max(1, resumable.Count);
        OotdSceneProgress.Value = 0;
        OotdSceneProgress.IsIndeterminate = true;
        OotdSceneProgress.Visibility = Visibility.Visible;
        OotdSceneSummary.Text = $"正在续查 0/{resumable.Count} 条视频…";
        RefreshGenerateState();
        var completed = 0;
        var failures = new ConcurrentQueue<string>();
        // At most three resume requests run at once. The using declaration disposes the gate only
        // after WhenAll has finished in this method.
        using var gate = new SemaphoreSlim(3);
        // Each card's item sets its result, the progress and the saved project as the card comes back.
        var run = new VideoResumeRun { Gate = gate, Cancellation = cancellation, Page = this, Seconds = seconds, Tier = tier, Resumable = resumable, Failures = failures };
        try
        {
            var tasks = new List<Task>();
            foreach (var card in resumable)
            {
                var item = new VideoResumeItem { Card = card, Run = run };
                // On the page's thread, so the bound card properties below are set where their bindings live.
                tasks.Add(((Func<Task>)(async () =>
                {
                    // If cancellation happens while a task is waiting here, it throws before
                    // entering the try block. The finally block then does not run, so Release is
                    // never called for a slot that was never taken.
                    await gate.WaitAsync(cancellation.Token);
                    try
                    {
                        // Each card is fetched at the duration and tier its own task was made at.
                        var cardSeconds = card.VideoSeconds > 0 ? card.VideoSeconds : seconds;
                        var cardTier = string.IsNullOrWhiteSpace(card.VideoTier) ? tier : card.VideoTier;
                        var track = ResolveMusicTrack(card, cardSeconds);
                        var output = Path.Combine(Path.GetDirectoryName(card.Path)!, $"look-{card.Number}-{cardSeconds}s-{DateTime.Now:HHmmss}.mp4");
                        var path = await OotdVideoGenerator.ResumeAsync(card.VideoTaskId, card.VideoUsageId, card.VideoJobId, cardSeconds, cardTier, output, LogVideoResume, cancellation.Token,
                            musicPath: track?.FilePath, musicStartSeconds: track is null ? 0 : OotdMusicPlanner.StartFor(track, cardSeconds));
                        item.ApplyVideo(path, Interlocked.Increment(ref completed));
                    }
                    catch (OperationCanceledException) { item.MarkCanceled(); throw; }
                    // A task still running upstream keeps its ids, so it can be resumed again.
                    catch (OotdVideoGenerationException ex) when (ex.CanResume) { item.MarkStillPending(ex); }
                    catch (Exception ex)
                    {
                        item.MarkFailed(ex);
                        failures.Enqueue(ex.Message);
                        Services.Logger.Write($"OOTD 第{card.Number:00}套：续查视频失败：" + ex.Message);
                    }
                    finally
                    {
                        gate.Release();
                    }
                }))());
            }
            await Task.WhenAll(tasks);
        }
        catch (OperationCanceledException) { }
        finally
        {
            _videoGenerating = false;
            OotdSceneProgress.IsIndeterminate = false;
            OotdSceneProgress.Visibility = Visibility.Collapsed;
            OotdSceneSummary.Text = completed == resumable.Count
                ? $"已续查取回 {completed} 条视频。"
                : $"续查完成 {completed}/{resumable.Count} 条；未取回的仍可再试，不会重新生成。";
            Status(OotdSceneSummary.Text);
            // The history entry succeeds if any card was retrieved. If none were, it shows at most
            // the first three failure messages, joined together.
            UpdateOotdVideoHistory(completed > 0 ? JobStatus.Succeeded : JobStatus.Failed,
                completed > 0
                    ? null
                    : failures.IsEmpty ? "视频续查暂无结果" : string.Join("；", failures.ToArray().Take(3)));
            NotifyQuote();
            RefreshGenerateState();
        }
    }

    /// <summary>播放点击卡片上的视频；播放失败只在页内提示。</summary>
    private async void OnPlayVideo(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement el || el.Tag is not string path || string.IsNullOrWhiteSpace(path)) return;
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
        catch (Exception ex) { Status("打开视频失败：" + ex.Message); }
    }

    /// <summary>打开卡片视频所在的文件夹。</summary>
    private void OnOpenVideoFolder(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement el || el.Tag is not string path || string.IsNullOrWhiteSpace(path)) return;
        try { ShellFileLocation.Open(path); }
        catch (Exception ex)
        {
            Services.Logger.Write("OOTD 打开搭配视频文件夹失败：" + ex.Message);
            Status("打开文件夹失败：" + ex.Message);
        }
    }

    // ------------------------------------------------------------ 项目恢复
    private void SaveProject()
    {
        // There is no recipe means there is nothing to restore, so no project file is written.
        if (_currentRecipe == null) return;
        OotdProjectStore.Save(new OotdProjectState
        {
            InputMode = _inputModeIndex,
            DurationSeconds = SelectedDuration,
            LookCount = SelectedLookCount,
            IdentityPath = _identityPhotoPath,
            AssetPaths = Assets.Select(item => item.Path).ToList(),
            MusicEnabled = _musicEnabled,
            MusicTrackId = _musicTrackId,
            MusicTrackTitle = _musicTracks.FirstOrDefault(track => track.Id == _musicTrackId)?.Title ?? "",
            ReferenceVideoPath = _referenceVideoPath,
            Recipe = _currentRecipe.DeepClone() as JsonObject,
            Plans = _currentPlans.Count == 0
                ? null
                : new JsonArray([.._currentPlans.Select(OotdPlanner.PlanJson)]),
            Novelty = _currentNovelty is null ? null : JsonSerializer.SerializeToNode(_currentNovelty),
            Scenes = Scenes.Select(card => new OotdProjectScene
            {
                Number = card.Number, Persona = card.Persona, ImagePath = card.Path,
                Status = card.Status, VideoPath = card.VideoPath, VideoStatus = card.VideoStatus,
                VideoTaskId = card.VideoTaskId, VideoUsageId = card.VideoUsageId,
                VideoJobId = card.VideoJobId, VideoLineId = card.VideoLineId,
                VideoSeconds = card.VideoSeconds, VideoTier = card.VideoTier
            }).ToList()
        });
    }

    private void RestoreProject()
    {
        var state = OotdProjectStore.Load();
        // A saved file without a recipe is treated as having no project, and the page stays as it
        // was.
        if (state?.Recipe is not { } recipe) return;
        try
        {
            _inputModeIndex = state.InputMode;
            var modeRadio = state.InputMode switch
            {
                1 => ModeStyledFlatRadio,
                2 => ModeModelRadio,
                3 => ModeSceneRadio,
                _ => ModeFlatRadio
            };
            if (modeRadio is not null) modeRadio.IsChecked = true;
            // The duration box indices are 0 for the default, 1 for 15 s and 2 for 30 s. Any other
            // stored value selects index 0.
            if (state.DurationSeconds == 15 && DurationBox is not null) DurationBox.SelectedIndex = 1;
            else if (state.DurationSeconds == 30 && DurationBox is not null) DurationBox.SelectedIndex = 2;
            else if (DurationBox is not null) DurationBox.SelectedIndex = 0;
            if (LookCountBox is not null)
                LookCountBox.SelectedIndex = state.LookCount switch { 1 => 0, 3 => 1, 10 => 3, _ => 2 };
            Assets.Clear();
            // Asset files that no longer exist are dropped without a message. The ones that remain
            // go through the same preprocessing as newly added assets.
            foreach (var path in state.AssetPaths.Where(File.Exists))
                Assets.Add(new OotdAssetItem(PrepareOotdAsset(path)));
            if (!string.IsNullOrWhiteSpace(state.IdentityPath) && File.Exists(state.IdentityPath))
                SetIdentity(state.IdentityPath, "上次使用的人物");
            else if (!string.IsNullOrWhiteSpace(state.IdentityPath))
            {
                _identityLabel = "身份照片已丢失，请重新选择";
                OnPropertyChanged(nameof(IdentityLabel));
            }

            var plans = new List<OotdPlan>();
            if (state.Plans is { } planArray)
                foreach (var node in planArray.OfType<JsonObject>())
                    plans.Add(new OotdPlan(
                        Leaf(node, "format_id"), Leaf(node, "scene_id"), Leaf(node, "hook_id"),
                        node["actions"] is JsonArray actions
                            ? [.. actions.Select(item => item?.GetValue<string>() ?? "").Where(text => text.Length > 0)]
                            : [],
                        node["text_overlay"] is JsonArray overlays
                            ? [.. overlays.Select(item => item?.GetValue<string>() ?? "").Where(text => text.Length > 0)]
                            : [],
                        Leaf(node, "audio_id")));
            OotdNovelty? novelty = null;
            if (state.Novelty is not null)
            {
                // 项目文件可能被手工改坏，解析异常按“无战报”处理。
                try { novelty = JsonSerializer.Deserialize<OotdNovelty>(state.Novelty); }
                catch (JsonException) { }
            }

            _currentRecipe = recipe;
            _currentPlans = plans;
            _currentNovelty = novelty;
            _musicEnabled = state.MusicEnabled;
            _musicTrackId = state.MusicTrackId ?? "";
            // A reference video that is missing on disk is cleared rather than kept as a dangling
            // path.
            _referenceVideoPath = !string.IsNullOrWhiteSpace(state.ReferenceVideoPath) && File.Exists(state.ReferenceVideoPath)
                ? state.ReferenceVideoPath
                : "";
            LoadMusicLibrary();
            UpdateReferenceVideoUi();
            RenderRecipe(recipe, plans, novelty);

            Scenes.Clear();
            foreach (var saved in state.Scenes)
                Scenes.Add(new OotdSceneCard
                {
                    Number = saved.Number,
                    Persona = saved.Persona,
                    Path = saved.ImagePath,
                    Status = string.IsNullOrWhiteSpace(saved.ImagePath)
                        && (saved.Status is "等待生成" or "生成中…" or "正在生成搭配方案…"
                            || saved.Status.StartsWith("正在生成", StringComparison.Ordinal)
                            || saved.Status.StartsWith("生成中", StringComparison.Ordinal))
                        ? "已中断 · 点「补齐搭配图」"
                        : saved.Status,
                    VideoPath = saved.VideoPath,
                    // 视频已在却仍显示「生成中…」让人再点生成。
                    VideoStatus = string.IsNullOrWhiteSpace(saved.VideoPath) ? saved.VideoStatus : "",
                    VideoTaskId = saved.VideoTaskId,
                    VideoUsageId = saved.VideoUsageId,
                    VideoJobId = saved.VideoJobId,
                    VideoLineId = saved.VideoLineId,
                    VideoSeconds = saved.VideoSeconds,
                    VideoTier = saved.VideoTier,
                    IsSelected = string.IsNullOrWhiteSpace(saved.VideoPath)
                });
            ApplySkippedLooks(recipe);
            // The history job chosen is one whose image outputs match a restored scene path,
            // ignoring case. Jobs with videos are preferred first, then successful jobs, then the
            // newest.
            _historyJob = Services.JobList
                .Where(job => job.TaskKind == JobTaskKind.OotdGeneration && job.ImageOutputPaths.Count > 0)
                .Where(job => job.ImageOutputPaths.Any(path => Scenes.Any(scene => !string.IsNullOrWhiteSpace(scene.Path)
                    && string.Equals(scene.Path, path, StringComparison.OrdinalIgnoreCase))))
                .OrderByDescending(job => job.OotdVideoPaths.Count > 0)
                .ThenByDescending(job => job.Status == JobStatus.Succeeded)
                .ThenByDescending(job => job.CreatedAt)
                .FirstOrDefault();
            if (Scenes.Count > 0)
            {
                // The scene directory comes from the first card that has an image. If no card has
                // one, the directory is empty.
                _sceneDirectory = Path.GetDirectoryName(Scenes.FirstOrDefault(card => card.HasImage)?.Path) ?? "";
                OotdResultPlaceholder.Visibility = Visibility.Collapsed;
                OotdRecipePanel.Visibility = Visibility.Collapsed;
                OotdScenePanel.Visibility = Visibility.Visible;
                var skipped = Scenes.Count(card => IsSkippedLookNumber(card.Number));
                var have = Scenes.Count(card => card.HasImage);
                var missing = Scenes.Count(card => !card.HasImage && !IsSkippedLookNumber(card.Number));
                OotdSceneSummary.Text = have > 0
                    ? $"已生成 {have} 张搭配图，勾选后出视频。" + (missing > 0 ? $" 还有 {missing} 张未完成，点「补齐搭配图」继续。" : "") + (skipped > 0 ? $"；{skipped} 套方案未通过校验，已跳过" : "")
                    : $"方案已生成，{missing} 张搭配图未完成；点「补齐搭配图」继续（不会重新规划）。" + (skipped > 0 ? $"；{skipped} 套方案未通过校验，已跳过" : "");
            }
            else ShowRecipe();
            NotifyQuote();
            RefreshGenerateState();
        }
        catch (Exception ex)
        {
            Status("恢复上次 OOTD 项目失败：" + ex.Message);
        }
    }

    /// <summary>
    /// Returns "" when there is no item name. Non-empty attributes are added after the item in
    /// full-width parentheses, for example 衬衫（白，棉）.
    /// </summary>
    private static string Piece(JsonObject? node)
    {
        if (node == null) return "";
        var item = Leaf(node, "item");
        if (item.Length == 0) return "";
        var spec = new[] { Leaf(node, "color"), Leaf(node, "material"), Leaf(node, "fit"), Leaf(node, "heel") }
            .Where(s => s.Length > 0).ToList();
        return spec.Count == 0 ? item : $"{item}（{string.Join("，", spec)}）";
    }

    private static string Leaf(JsonObject node, string key)
    {
        var value = node?[key];
        if (value == null) return "";
        // Values that are not strings, such as numbers or booleans, fall back to their JSON text
        // with surrounding quotes trimmed.
        try { return value.GetValue<string>().Trim(); }
        catch (InvalidOperationException) { return value.ToJsonString().Trim('"'); }
    }

    private static void Status(string message)
    {
        if (App.ViewModel is { } vm) vm.StatusBar = message;
    }

    // ------------------------------------------------------------ assets
    private async void OnPickAssets(object sender, RoutedEventArgs e)
    {
        var picked = await FilePickerHelpers.PickImagesCheckedAsync(AIVideoStudio.App.App.MainWindowHandle, single: false);
        AddAssetPaths(picked.Paths, picked.Problems);
    }

    private void OnAssetDragOver(object sender, DragEventArgs e)
    {
        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.Caption = "加入商品/搭配图";
    }

    private async void OnAssetDrop(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
            return;
        var deferral = e.GetDeferral();
        try
        {
            var items = await e.DataView.GetStorageItemsAsync();
            AddAssetPaths(items.OfType<Windows.Storage.StorageFile>().Select(file => file.Path).ToList(), []);
        }
        finally { deferral.Complete(); }
    }

    private void AddAssetPaths(IReadOnlyList<string> paths, IReadOnlyList<string> problems)
    {
        var screened = ComposerViewModel.ScreenImagePaths(paths);
        var added = 0;
        foreach (var path in screened.Accepted)
        {
            // Adding stops once MaxAssets is reached, and the accepted paths that were not added
            // are not reported.
            if (Assets.Count >= MaxAssets) break;
            var prepared = PrepareOotdAsset(path);
            // Duplicates are checked against the prepared path, which for a copied file is the
            // content-hash name. Two copies of the same image therefore collapse to one entry.
            if (Assets.Any(item => string.Equals(item.Path, prepared, StringComparison.OrdinalIgnoreCase))) continue;
            Assets.Add(new OotdAssetItem(prepared));
            added++;
        }
        var note = string.Join("；", problems.Append(screened.ProblemText).Where(text => text.Length > 0));
        var message = added > 0
            ? $"已加入 {added} 张商品/搭配图（{AssetCountText}）。"
            : "没有加入新图片。";
        if (!string.IsNullOrWhiteSpace(note)) message += " " + note;
        if (App.ViewModel is { } vm) vm.StatusBar = message;
    }

    private static string PrepareOotdAsset(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return path;
            var directory = Path.Combine(AppPaths.RootDirectory, "ootd", "assets");
            // Files that already sit in the asset folder are returned unchanged, so they are not
            // copied or hashed again.
            if (path.StartsWith(directory, StringComparison.OrdinalIgnoreCase)) return path;
            Directory.CreateDirectory(directory);
            // The name comes from the first 16 hex characters of the file's SHA-256, so the same
            // content always maps to the same output name.
            var hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)))[..16];
            return ImageCompressor.PrepareOotdInput(path, Path.Combine(directory, "asset-" + hash),
                Services.Logger.Write, 2440);
        }
        catch (Exception ex)
        {
            // Any preprocessing failure falls back to the original path instead of rejecting the
            // image.
            Services.Logger.Write("OOTD 商品/搭配图预处理失败，改用原图：" + ex.Message);
            return path;
        }
    }

#if false // second copy: the 移除 button removes the selected asset (OnRemoveSelectedAsset, .LayoutAndRecipes.cs); an asset tile has no remove button
    private void OnRemoveAsset(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: OotdAssetItem item })
            Assets.Remove(item);
    }
#endif

    private void OnClearAssets(object sender, RoutedEventArgs e) => Assets.Clear();

    /// <summary>双击商品/搭配图 → 集中预览。</summary>
    private void OnPreviewAsset(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: OotdAssetItem item })
            ImageViewer.ShowAsync(XamlRoot, item.Path, "商品/搭配图");
    }

    private async void OnPickIdentityLibrary(object sender, RoutedEventArgs e)
    {
        // The button is disabled while the picker is open so a second click cannot open another
        // one. The finally block turns it back on on every path.
        if (sender is Button button) button.IsEnabled = false;
        try
        {
            var picked = await ModelLibraryPage.PickIdentityAsync(XamlRoot, true);
            if (picked == null) return;
            if (picked.Look is { } look)
            {
                SetIdentity(look.Path, string.IsNullOrWhiteSpace(look.ModelName) ? "模特妆发图" : look.ModelName + " · 妆发图");
                return;
            }
            if (picked.Model is not { } model) return;
            // A six-view pick is used as it is. Any other pick is resolved to an identity image
            // first.
            var identityPath = picked.SixView
                ? picked.Path
                : await ModelLibraryIdentity.ResolveForAppAsync(model, picked.Path, CancellationToken.None);
            SetIdentity(identityPath, model.Name);
        }
        catch (Exception ex)
        {
            if (App.ViewModel is { } vm) vm.StatusBar = "选择出镜人物失败：" + ex.Message;
        }
        finally
        {
            if (sender is Button enabled) enabled.IsEnabled = true;
        }
    }
}
