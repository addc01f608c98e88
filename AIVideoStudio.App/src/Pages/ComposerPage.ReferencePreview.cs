namespace AIVideoStudio.App.Pages;

using System.Collections.Concurrent;
using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using AIVideoStudio.App.ViewModels;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.System;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Returns the single reference preview player, creating it on first use. If a player already
    /// exists but the element has been given a different one, the existing player is reattached so
    /// the failed/opened handlers stay on the player that is actually shown.
    /// </summary>
    private Windows.Media.Playback.MediaPlayer EnsureReferencePreviewMedia()
    {
        if (_referencePreviewMedia is { } existing)
        {
            if (VideoReferencePlayer.MediaPlayer != existing)
            {
                VideoReferencePlayer.SetMediaPlayer(existing);
            }
            return existing;
        }
        // AutoPlay is off so that opening a source only loads it. Playback starts only when asked
        // for.
        var player = new Windows.Media.Playback.MediaPlayer { AutoPlay = false };
        VideoReferencePlayer.SetMediaPlayer(player);
        player.MediaFailed += OnReferencePreviewMediaFailed;
        player.MediaOpened += OnReferencePreviewMediaOpened;
        // The failure flag is cleared only for a new player. A reused player keeps its last
        // outcome until MediaOpened or MediaFailed reports again.
        _referencePreviewMedia = player;
        _referencePreviewFailed = false;
        return player;
    }

    /// <summary>
    /// Detaches the handlers before dropping the player, so a player that is later released cannot
    /// raise events into this page.
    /// </summary>
    private void ResetReferencePreviewMedia()
    {
        if (_referencePreviewMedia is { } player)
        {
            player.MediaFailed -= OnReferencePreviewMediaFailed;
            player.MediaOpened -= OnReferencePreviewMediaOpened;
        }
        VideoReferencePlayer.SetMediaPlayer(null);
        _referencePreviewMedia = null;
        _referencePreviewFailed = false;
    }

    private void OnReferencePreviewMediaOpened(Windows.Media.Playback.MediaPlayer sender, object args)
    {
        // Events that arrive when no reference path is playing are ignored, for example after the
        // path has been cleared.
        if (string.IsNullOrWhiteSpace(_playingReferencePath)) return;
        _referencePreviewFailed = false;
        // MediaPlayer events arrive off the UI thread, so the overlay change is queued onto the
        // page dispatcher.
        DispatcherQueue.TryEnqueue(HideReferencePreviewFallback);
    }

    private void OnReferencePreviewMediaFailed(Windows.Media.Playback.MediaPlayer sender, MediaPlayerFailedEventArgs args)
    {
        if (string.IsNullOrWhiteSpace(_playingReferencePath)) return;
        _referencePreviewFailed = true;
        Services.Logger.Write($"参考视频预览失败：{args.Error} {args.ErrorMessage}（{System.IO.Path.GetFileName(_playingReferencePath)}）");
        // The fallback message is shown through the dispatcher because this handler runs on a
        // media thread.
        DispatcherQueue.TryEnqueue(() => ShowReferencePreviewFallback("这个视频无法用系统播放器打开（常见于 HEVC/H.265，也可能是文件名路径过长），已显示封面。重新选择该视频会先生成兼容副本；生成时也会按兼容格式上传。"));
    }

    private void ShowReferencePreviewFallback(string message)
    {
        // The cover overlay is used only for video tasks. For any other task the fallback is
        // hidden, whatever message was passed.
        if (!ViewModel.IsVideoTask)
        {
            HideReferencePreviewFallback();
            return;
        }
        VideoReferenceFallbackText.Text = message;
        VideoReferenceFallback.Visibility = Visibility.Visible;
        // Each show bumps the generation counter, so a slower poster load from an earlier call
        // will not overwrite a newer one.
        _ = LoadReferencePreviewPosterAsync(++_referencePreviewGeneration);
    }

    private void HideReferencePreviewFallback()
    {
        VideoReferenceFallback.Visibility = Visibility.Collapsed;
        VideoReferenceFallbackPoster.Source = null;
    }

    /// <summary>
    /// Uses the cached thumbnail path when that file exists. Otherwise it extracts a frame, and any
    /// extraction error simply means no poster is shown.
    /// </summary>
    private async System.Threading.Tasks.Task LoadReferencePreviewPosterAsync(int generation)
    {
        var path = ViewModel.IsVideoTask ? ViewModel.Video.Path : null;
        if (string.IsNullOrWhiteSpace(path)) return;
        var poster = ViewModel.VideoThumbnailPath;
        if (string.IsNullOrWhiteSpace(poster) || !System.IO.File.Exists(poster))
        {
            try { poster = await AIVideoStudio.App.Platform.VideoThumbnailCache.GetOrExtractAsync(path); }
            catch { poster = null; }
        }
        // Stops if a newer fallback has started since this load began, or if no poster file
        // exists.
        if (generation != _referencePreviewGeneration || string.IsNullOrWhiteSpace(poster)
            || !System.IO.File.Exists(poster)) return;
        // Decoding at a width of 720 px keeps a large frame from being decoded at full resolution
        // just for the overlay.
        var image = new BitmapImage { DecodePixelWidth = 720 };
        image.UriSource = new Uri(System.IO.Path.GetFullPath(poster));
        VideoReferenceFallbackPoster.Source = image;
    }

    private static Uri FileUri(string path)
        => new("file:///" + System.IO.Path.GetFullPath(path)
            .Replace("%", "%25", StringComparison.Ordinal)
            .Replace("#", "%23", StringComparison.Ordinal)
            .Replace("?", "%3F", StringComparison.Ordinal), UriKind.Absolute);

    private void OnToggleBatchVideoPreview(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: PhotoBatchSelection item }) return;
        // Finds the element by its bound item. If no element is registered for the item, Key is
        // null and the click does nothing.
        var player = _batchVideoPlayers.FirstOrDefault(x => x.Value.Item1 == item).Key;
        var media = player?.MediaPlayer;
        if (media is null) return;
        if (media.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
        {
            media.Pause();
            return;
        }
        // Pauses every other batch preview first, so at most one batch clip plays at a time.
        foreach (var other in _batchVideoPlayers.Keys.Where(x => x != player))
            other.MediaPlayer?.Pause();
        media.Play();
    }

    private async void OnPickVideoBatchItemReference(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: PhotoBatchSelection item }) await PickVideoBatchReferenceAsync(item);
    }

    private async Task PickVideoBatchReferenceAsync(PhotoBatchSelection item)
    {
        if (_catalogPicking || ViewModel.IsSubmitting || !ViewModel.IsVideoBatch) return;
        var account = Services.Settings.CloudAccountToken;
        // Takes a snapshot of the account and the batch list before the picker opens. If either
        // changes while the picker or the preparation is running, the result is dropped instead of
        // being applied to a different batch.
        var items = ViewModel.VideoBatchItems.ToArray();
        _catalogPicking = true;
        try
        {
            var picked = await AIVideoStudio.App.Platform.FilePickerHelpers.PickVideoCheckedAsync(WindowHandle);
            if (picked.Paths.Count == 0) return;
            if (!IsLoaded || account != Services.Settings.CloudAccountToken
                || !items.SequenceEqual(ViewModel.VideoBatchItems)) return;
            var path = picked.Paths[0];
            App.ViewModel.StatusBar = "正在检查参考视频封装…";
            var declared = Services.ActiveInputLimits.VideoMaxSeconds;
            // Clips are limited to 15 s, or to the service's declared maximum when that is
            // positive and smaller. For example, a declared 10 gives 10, and a declared 0 gives
            // 15.
            var maxSeconds = declared > 0 ? Math.Min(15, declared) : 15;
            var root = System.IO.Path.Combine(Core.Services.AppPaths.RootDirectory, "selected-reference-videos");
            // Preparation runs on the thread pool so that probing and repairing the container does
            // not block the UI.
            var prepared = await System.Threading.Tasks.Task.Run(() => Core.Services.ReferenceVideoPreparation.PrepareAsync(path, root, maxSeconds, Core.Models.VideoTimestampRepairMode.AutomaticRepair, Services.Logger.Write));
            // The same staleness check is repeated after preparation, because that step can take a
            // long time.
            if (!IsLoaded || account != Services.Settings.CloudAccountToken
                || !items.SequenceEqual(ViewModel.VideoBatchItems)) return;
            ViewModel.SetVideoBatchReference(item, prepared.Path);
            // A null item means the clip was applied to every checked outfit set, not to a single
            // one.
            App.ViewModel.StatusBar = item is null ? ("已为勾选搭配设置同一参考视频（已检查封装）。") : ("已为 " + item.Name + " 选择参考视频（已检查封装）。");
        }
        catch (Exception ex)
        {
            App.ViewModel.StatusBar = ex.Message;
        }
        finally
        {
            // The picking guard is always released, including when the user cancels or an error
            // occurs, so the pickers stay usable.
            _catalogPicking = false;
        }
    }

    private void OnBatchVideoPlayerLoaded(object sender, RoutedEventArgs e)
    {
        // Each element registers once. A repeated Loaded event, such as after the element is
        // re-templated, must not add a second PropertyChanged handler.
        if (sender is not MediaPlayerElement player || player.Tag is not PhotoBatchSelection item || _batchVideoPlayers.ContainsKey(player)) return;
        PropertyChangedEventHandler handler = (_, args) =>
        {
            // The preview is refreshed only for changes that affect which clip should be shown.
            if (args.PropertyName is nameof(PhotoBatchSelection.ReferenceVideoPath) or nameof(PhotoBatchSelection.VideoReferenceRequired) or nameof(PhotoBatchSelection.Submitted))
                UpdateBatchVideoPlayer(player, item);
        };
        _batchVideoPlayers[player] = (item, handler);
        item.PropertyChanged += handler;
        UpdateBatchVideoPlayer(player, item);
    }

    private void UpdateBatchVideoPlayer(MediaPlayerElement player, PhotoBatchSelection item)
    {
        // A clip is shown only while the item still needs a video reference and has not been
        // submitted. Otherwise the path is null and the player is emptied.
        var path = item.VideoReferenceRequired && !item.Submitted ? item.ReferenceVideoPath : null;
        // Skips the work when the path has not changed, so property notifications do not reload
        // and restart the clip.
        if (_batchVideoPlayerPaths.TryGetValue(player, out var currentPath) && currentPath == path) return;
        player.MediaPlayer?.Pause();
        player.Source = null;
        // The path is recorded before the existence check, so a missing file is not checked again
        // on every notification.
        _batchVideoPlayerPaths[player] = path;
        if (path is null || !System.IO.File.Exists(path)) return;
        try
        {
            player.Source = MediaSource.CreateFromUri(FileUri(path));
            AttachBatchVideoFailureHandler(player, item);
            // The playback-state handler is attached once per element. It writes the Playing state
            // back to the item only while that element is still bound to the same item.
            if (!_batchVideoPlaybackEvents.ContainsKey(player) && player.MediaPlayer?.PlaybackSession is { } session)
            {
                TypedEventHandler<MediaPlaybackSession, object> handler = (_, _) => DispatcherQueue.TryEnqueue(() =>
                {
                    if (_batchVideoPlayers.TryGetValue(player, out var state) && state.Item1 == item)
                        item.SetReferencePreviewPlaying(session.PlaybackState == MediaPlaybackState.Playing);
                });
                _batchVideoPlaybackEvents[player] = (session, handler);
                session.PlaybackStateChanged += handler;
            }
        }
        catch (Exception ex) { Services.Logger.Write("搭配参考视频预览失败：" + ex.Message); }
    }

    private void AttachBatchVideoFailureHandler(MediaPlayerElement player, PhotoBatchSelection item)
    {
        // Adds at most one failure handler per element, and only once the element has a
        // MediaPlayer.
        if (_batchVideoFailureHandlers.ContainsKey(player) || player.MediaPlayer is not { } media) return;
        TypedEventHandler<Windows.Media.Playback.MediaPlayer, MediaPlayerFailedEventArgs> handler = (_, args) =>
            DispatcherQueue.TryEnqueue(() =>
            {
                Services.Logger.Write($"搭配参考视频预览失败：{args.Error} {args.ErrorMessage}（{System.IO.Path.GetFileName(item.ReferenceVideoPath)}）");
                if (App.ViewModel is { } main)
                    main.StatusBar = "这条参考视频无法用系统播放器打开（编码不受支持或文件名过长），素材已保留，生成时会按兼容格式处理。";
            });
        media.MediaFailed += handler;
        _batchVideoFailureHandlers[player] = (media, handler);
    }

    private void OnBatchVideoPlayerUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not MediaPlayerElement player) return;
        // Every subscription is removed from the stored source (item, session or player), so
        // handlers do not keep a recycled element or item alive.
        if (_batchVideoPlayers.Remove(player, out var state)) state.Item1.PropertyChanged -= state.Item2;
        if (_batchVideoPlaybackEvents.Remove(player, out var playbackState))
            playbackState.Item1.PlaybackStateChanged -= playbackState.Item2;
        if (_batchVideoFailureHandlers.Remove(player, out var failureState))
            failureState.Item1.MediaFailed -= failureState.Item2;
        // state is default when the element was not registered, hence the null-conditional call.
        state.Item1?.SetReferencePreviewPlaying(false);
        player.MediaPlayer?.Pause();
        player.Source = null;
        _batchVideoPlayerPaths.Remove(player);
    }

    private void OnClearVideoBatchItemReference(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: PhotoBatchSelection item }) ViewModel.SetVideoBatchReference(item, null);
    }

    private void ClearBatchReferencePreview()
    {
        foreach (var player in _batchVideoPlayers.Keys)
        {
            player.MediaPlayer?.Pause();
            player.Source = null;
        }
        // Clearing the path cache makes the next Update reload the source even if the path is
        // unchanged.
        _batchVideoPlayerPaths.Clear();
    }

    private async void OnPickVideoBatchDirectory(object sender, RoutedEventArgs e)
    {
        // Scanning a folder is only allowed from single-video mode and while no submission or pick
        // is running.
        if (_catalogPicking || ViewModel.IsSubmitting || !ViewModel.IsVideoTask || !ViewModel.IsVideoSingle) return;
        _catalogPicking = true;
        var account = Services.Settings.CloudAccountToken;
        var preparationStarted = false;
        try
        {
            if (await AIVideoStudio.App.Platform.FilePickerHelpers.PickFolderAsync(WindowHandle) is not { } folder)
                return;
            ViewModel.BeginPhotoBatchCatalogPreparation();
            preparationStarted = true;
            App.ViewModel!.StatusBar = "正在扫描视频批量目录…";
            // Yields once so the status text and the preparation state can render before the scan
            // starts.
            await System.Threading.Tasks.Task.Yield();
            var units = await System.Threading.Tasks.Task.Run(() => Core.Batch.PhotoBatchDirectory.Scan(folder));
            if (!IsLoaded || account != Services.Settings.CloudAccountToken)
                return;
            if (units.Count == 0) throw new InvalidOperationException("没有子文件夹，请按每套一个文件夹整理图片。");
            ViewModel.AdvancePhotoBatchCatalogPreparation(0, units.Count, $"已发现 {units.Count} 套视频任务，正在加载列表…");
            // The units belong to the account they were scanned under, as catalog picks do.
            ViewModel.SetVideoBatch(units.Select(unit => unit with { Account = account }));
        }
        catch (Exception ex) { App.ViewModel!.StatusBar = ex.Message; }
        finally
        {
            // End is paired only with a Begin that actually ran. Cancelling the folder picker
            // never starts preparation.
            if (preparationStarted) ViewModel.EndPhotoBatchCatalogPreparation();
            _catalogPicking = false;
        }
    }

    private async void OnPickVideoBatchCatalog(object sender, RoutedEventArgs e)
        => await PickCatalogImagesAsync(false, true);

    private void OnVideoBatchSelectAll(object sender, RoutedEventArgs e) => ViewModel.SelectVideoBatch(true);

    private void OnVideoBatchClearSelection(object sender, RoutedEventArgs e) => ViewModel.SelectVideoBatch(false);

    private void OnExitVideoBatch(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsSubmitting) return;
        ClearBatchReferencePreview();
        ViewModel.ClearVideoBatch();
        App.ViewModel!.StatusBar = "已退出批量，回到单套展示。";
    }

    private void OnVideoBatchUnitUp(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: PhotoBatchSelection item }) ViewModel.MoveVideoBatchItem(item, -1);
    }

    private void OnVideoBatchUnitDown(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: PhotoBatchSelection item }) ViewModel.MoveVideoBatchItem(item, 1);
    }

    private void OnVideoBatchVideoUp(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string path }) ViewModel.MoveVideoBatchVideo(path, -1);
    }

    private void OnVideoBatchVideoDown(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string path }) ViewModel.MoveVideoBatchVideo(path, 1);
    }

    private void OnVideoBatchVideoRemove(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string path }) ViewModel.RemoveVideoBatchVideo(path);
    }

    private void OnStopVideoBatch(object sender, RoutedEventArgs e) => ViewModel.CancelVideoBatchSubmission();

#if false // second copy of the video batch run: the footer's submit (VideoBatchSubmitRequested) runs Submit_Click (.VideoBatchSubmit.cs)
    private async Task SubmitVideoBatchAsync()
    {
        if (ViewModel.VideoBatchItems.Count == 0)
        {
            App.ViewModel!.StatusBar = "请先选择视频批量目录；每套目录里 1 张形象和至少 1 张穿搭图，同层级可选同名视频参考。";
            return;
        }
        var selected = ViewModel.VideoBatchSelectedItems.ToArray();
        if (selected.Length == 0)
        {
            App.ViewModel!.StatusBar = "请先在视频批量列表中勾选至少一套搭配。";
            return;
        }
        // The reset is run once before the prompt. The reset call after confirmation returning
        // true for any item aborts the batch.
        foreach (var item in selected) item.ResetForResubmission();
        if (!await AIVideoStudio.App.Controls.AppDialogs.ConfirmAsync("开始生成视频批量", $"即将顺序生成 {selected.Length} 套带视频参考的批量视频。每个视频版本最多 3 个，请确认服务端余额充足。", confirmText: "开始批量") || selected.Any(item => item.ResetForResubmission())) return;
        var completed = 0;
        var executionPaths = ViewModel.VideoBatchCurrentItemPaths().ToArray();
        List<BatchTaskExecution> executions = [];
        void EnableFrozenEditing()
        {
            _batchEditorFrozen = false;
            ViewModel.PhotoBatchSubmitting = false;
        }
        try
        {
            // Items run one after another. Each one must pass the credential lookup, then
            // rendering, then completion before the next is submitted, and the first failure or
            // cancellation stops the batch.
            StatusBar.TryEnqueue(() => App.ViewModel!.StatusBar = $"已开始生成 {selected.Length} 套视频批量。文字内容和搭配选择不可更改；素材可拖动分区移动、右键卡片做编辑操作（可能影响其他卡片）。中止或失败后标题和提示可改，搭配选择仍锁定。");
            ViewModel.FillVideoMetadataForBatch();
            _batchEditorFrozen = true;
            Bindings.Update();
            var documentCast = ActiveOtherSurface;
            var credentialCheckComplete = false;
            executions = ViewModel.BuildSelectedVideoBatchExecutions();
            foreach (var execution in executions)
            {
                _ = AIVideoStudio.App.Services.TaskManager.SubmitBatchAsync(execution);
                // Polls every 25 ms, up to 400 times (about 10 s), for the task view to appear.
                // After the first success, later items skip the wait.
                for (var wait = 0; wait < 400 && !credentialCheckComplete && execution.Completion is null; wait++)
                {
                    credentialCheckComplete = _taskViewLookup.Contains(execution.Id);
                    if (credentialCheckComplete) break;
                    await Task.Delay(25);
                }
                var completion = await _taskViewLookup.WhenLookupCompleteAsync(execution.Id, TimeSpan.FromSeconds(2));
                if (!completion.Exists)
                {
                    var detail = await AIVideoStudio.App.Services.TaskManager.GetCredentialFailureDetailAsync(execution.Id);
                    StatusBar.TryEnqueue(() =>
                    {
                        EnableFrozenEditing();
                        App.ViewModel!.StatusBar = TransientStatusMessage.ForBatchFailure(completion.Completed, false, detail, selected.Length);
                    });
                    return;
                }
                completion = await _taskViewLookup.WhenRenderingCompleteAsync(execution.Id, TimeSpan.FromSeconds(2));
                if (!completion.Exists)
                {
                    var detail = await AIVideoStudio.App.Services.TaskManager.GetRenderFailureDetailAsync(execution.Id);
                    StatusBar.TryEnqueue(() =>
                    {
                        EnableFrozenEditing();
                        App.ViewModel!.StatusBar = TransientStatusMessage.ForBatchFailure(completion.Completed, false, detail, selected.Length);
                    });
                    return;
                }
                var result = await AIVideoStudio.App.Services.TaskManager.WhenCompletedAsync(execution.Id);
                if (execution.State == Core.Models.TaskState.Cancelled)
                {
                    StatusBar.TryEnqueue(() =>
                    {
                        EnableFrozenEditing();
                        App.ViewModel!.StatusBar = TransientStatusMessage.ForBatchFailure(completed, true, execution.Error ?? "用户中止当前视频任务。", selected.Length);
                    });
                    return;
                }
                if (!result.Success)
                {
                    StatusBar.TryEnqueue(() =>
                    {
                        EnableFrozenEditing();
                        App.ViewModel!.StatusBar = TransientStatusMessage.ForBatchFailure(completed, false, execution.Error, selected.Length);
                    });
                    return;
                }
                completed++;
                // The cast surface is updated only while it is still the current surface, and it
                // shows the count of completed items.
                if (documentCast?.IsCurrent == true)
                {
                    documentCast.ReplaceMedia(result.ResultPath);
                    AIVideoStudio.App.Services.TvLinkService.ShowResult(currentBatchItem: completed);
                }
            }
            // The credential becomes the model's standard one only if some item passed, or it
            // passed before, and the model selected for the batch is still the one selected now.
            var batchPassed = credentialCheckComplete
                || await SettledExecutionSurvey.AnySucceededInAsync(executions, () => _taskViewLookup.WhenEverSucceededAsync(ViewModel.PhotoBatchCredentialName!, TimeSpan.FromSeconds(3)));
            if ((batchPassed || ViewModel.PhotoBatchCredentialPassedOnce)
                && !string.IsNullOrWhiteSpace(ViewModel.PhotoBatchCredentialSignature)
                && string.Equals(ViewModel.PhotoBatchCredentialName, ViewModel.Model.SelectedName, StringComparison.OrdinalIgnoreCase))
            {
                ViewModel.BatchCredentialVideoSignature = ViewModel.PhotoBatchCredentialSignature;
                ViewModel.BatchCredentialScoreSummary = ViewModel.PhotoBatchCredentialScoreSummary;
                ViewModel.Model.UseStandardCredential(ViewModel.BatchCredentialVideoSignature, ViewModel.BatchCredentialScoreSummary);
                await Core.Services.ModelCatalog.SaveAsync(ViewModel.Model.Records);
                ViewModel.RefreshModelSelection();
            }
            StatusBar.TryEnqueue(() =>
            {
                EnableFrozenEditing();
                // An empty property name makes every binding on the view model refresh.
                ViewModel.OnPropertyChanged(string.Empty);
                App.ViewModel!.StatusBar = $"视频批量完成 {completed}/{selected.Length}。结果已归档到原任务文件夹下的“生成结果”。";
            });
        }
        catch
        {
            StatusBar.TryEnqueue(() => EnableFrozenEditing());
            throw;
        }
        finally { AIVideoStudio.App.Platform.MediaImportScope.ReleaseMedia(executionPaths); await AIVideoStudio.App.Services.TaskManager.ReleaseAsync(executions.Select(execution => execution.Id)); }
    }
#endif
}
