/*
 * Handles the composer page's clicks for the short-video workflow and for the reference-video
 * list. Storyboard and identity previews download each remote image once into a local cache named
 * by a hash of its URL, then show the local file in the image viewer. The bottom-bar button runs
 * whatever step the view model currently offers, then refreshes the player and polling. Picked
 * reference videos are checked against the list and either go through the single-video selection
 * path or are prepared one by one (probe, trim, validate) and appended, up to ten entries. List
 * covers are extracted once per source and reused while a stamp of the source's length and write
 * time still matches.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>分镜卡片：放大预览（Tag 为分镜图序号）。</summary>
    private async void OnPreviewProductVideoImage(object sender, TappedRoutedEventArgs e)
    {
        // The Tag holds the image's Index, not its list position, so the image is found by Index.
        // A missing tag or unknown index exits silently.
        if ((sender as FrameworkElement)?.Tag is not int index ||
            ProductVideo.Images.FirstOrDefault(image => image.Index == index) is not { } item)
        {
            return;
        }

        try
        {
            // Resolves to a locally cached file first. A null or blank result, for example from an
            // image without a URL, shows nothing.
            var file = await EnsureProductVideoImageFileAsync(item);
            if (string.IsNullOrWhiteSpace(file)) { return; }
            // The caption numbers from one, so Index 2 is shown as "第 3 张".
            ImageViewer.ShowAsync(XamlRoot,
                file,
                $"第 {item.Index + 1} 张 · {item.CaptionCn}");
        }
        catch (Exception exception)
        {
            // The log gets the full exception, while the dialog shows only its message.
            Services.Logger.Write("原创短片预览失败：" + exception);
            await AppDialogs.ShowErrorAsync("预览失败", exception.Message);
        }
    }


    /// <summary>产品图卡片双击：放大查看发给云端的那张图。</summary>
    private async void OnPreviewProductVideoProductImage(object sender, DoubleTappedRoutedEventArgs e)
    {
        // The Tag holds a local path. If that file no longer exists, the double-click does
        // nothing.
        if (sender is FrameworkElement element && element.Tag is string path && File.Exists(path))
        {
            try
            {
                await ImageViewer.ShowAsync(XamlRoot, path, "产品图");
            }
            catch (Exception exception)
            {
                Services.Logger.Write("原创短片产品图预览失败：" + exception);
                await AppDialogs.ShowErrorAsync("预览失败", exception.Message);
            }
            return;
        }
    }

    /// <summary>定妆照双击：放大查看发给云端的那张图。</summary>
    private async void OnPreviewProductVideoIdentity(object sender, DoubleTappedRoutedEventArgs e)
    {
        var url = ProductVideo.IdentityUrl;
        if (string.IsNullOrWhiteSpace(url)) { return; }
        try
        {
            // The identity image is cached under the stem "identity" plus the URL hash, so a
            // changed URL downloads to a new file instead of reusing the old one.
            var file = await EnsureProductVideoRemoteFileAsync(url, "identity");
            if (string.IsNullOrWhiteSpace(file)) { return; }
            ImageViewer.ShowAsync(XamlRoot, file,
                "定妆照 · 分镜的人物参考");
        }
        catch (Exception exception)
        {
            Services.Logger.Write("原创短片定妆照预览失败：" + exception);
            await AppDialogs.ShowErrorAsync("预览失败", exception.Message);
        }
    }

    /// <summary>取一张分镜图在本地的路径：按 URL 下载到缓存，已缓存就直接用。</summary>
    private async Task<string> EnsureProductVideoImageFileAsync(ProductVideoImage item)
    {
        // An image without a URL gives null, which the preview handler treats as "nothing to
        // show".
        if (string.IsNullOrWhiteSpace(item.Url))
        {
            return null;
        }

        // 有 image_id 时用它做文件名，否则按序号命名。
        var stem = string.IsNullOrWhiteSpace(item.ImageId) ? "frame-" + item.Index : item.ImageId;
        // For example, an empty ImageId with Index 4 gives the stem "frame-4".
        return await EnsureProductVideoRemoteFileAsync(item.Url, stem);
    }

    /// <summary>把远端图片下载到本地缓存：先写 .part 临时文件，非空才改名落盘。</summary>
    private async Task<string> EnsureProductVideoRemoteFileAsync(string url, string name)
    {
        var dir = Path.Combine(AppPaths.RootDirectory, "product-video-images");
        // Creating the cache directory is harmless when it already exists, so it runs on every
        // call.
        Directory.CreateDirectory(dir);
        // The first 16 hex digits of the URL's SHA-256 are used. The same URL always maps to the
        // same file, and two URLs sharing a stem still get different names.
        var hash = Convert.ToHexString(System.Security.Cryptography.SHA256
            .HashData(System.Text.Encoding.UTF8.GetBytes(url))).Substring(0, 16)
            .ToLowerInvariant();
        var path = Path.Combine(dir, name + "-" + hash + ".jpg");
        // A zero-length file does not count as cached, so it is downloaded again.
        if (File.Exists(path) && new FileInfo(path).Length > 0)
        {
            return path;
        }

        // One 90-second token is passed to the request, the body stream and the copy, so the whole
        // download shares that budget.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(90));
        // ResponseHeadersRead lets the body stream straight to disk instead of being buffered in
        // memory first.
        using var response = await Services.HttpClient.GetAsync(
            url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, timeout.Token);
        // A non-success status throws with the numeric code, and the preview handlers' catch
        // blocks show that message to the user.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                $"图片下载失败（{(int)response.StatusCode}）。");
        }
        // Writing to a .part file means an interrupted download never leaves a partial .jpg that
        // the cache check above would accept.
        var temporary = path + ".part";
        try
        {
            // The using block closes both streams before the size check and the move, so the file
            // is complete and released.
            await using (var source = await response.Content.ReadAsStreamAsync(timeout.Token))
            await using (var file = File.Create(temporary))
            {
                await source.CopyToAsync(file, timeout.Token);
            }
            if (!File.Exists(temporary) || new FileInfo(temporary).Length <= 0)
            {
                throw new InvalidOperationException("下载到的图片是空文件。");
            }
            // overwrite: true replaces any leftover file at the final path, such as an earlier
            // empty one.
            File.Move(temporary, path, overwrite: true);
            return path;
        }
        finally
        {
            // After a successful move the temporary file is gone, so this only removes the remains
            // of failed or empty downloads.
            if (File.Exists(temporary))
            {
                File.Delete(temporary);
            }
        }
    }

    /// <summary>分镜卡右上角的删除按钮（Tag = 分镜图序号）。</summary>
    private async void OnDeleteProductVideoImage(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored while the view model is busy, so a delete never starts on top of
        // another operation.
        if (sender is not Button { Tag: int index } || ProductVideo.IsBusy)
        {
            return;
        }
        var confirmed = await AppDialogs.ConfirmAsync(
            "删除这一张",
            $"第 {index + 1} 张会从分镜里移除。删除不退费，后面的编号也不会重排。",
            "删除", "取消", danger: true);
        if (!confirmed) { return; }
        // Success or failure is read afterwards from HasProblem and ProblemText.
        await ProductVideo.DeleteImageAsync(index);
        if (ProductVideo.HasProblem)
        {
            await AppDialogs.ShowErrorAsync("删除失败", ProductVideo.ProblemText);
        }
    }

    /// <summary>底栏主按钮：出剧本 / 出分镜 / 做视频 / 打开成片目录。</summary>
    private async void OnProductVideoPrimaryAction(object sender, RoutedEventArgs e)
    {
        // PrimaryAction comes from the view model. Values not listed here do nothing, but they
        // still reach the refresh and polling below.
        switch (ProductVideo.PrimaryAction)
        {
            case ProductVideoAction.ScriptDrafts:
                // 生成剧本前把分辨率复位为默认设置。
                ProductVideo.VideoResolution = Services.Settings.DefaultVideoResolution;
                await ProductVideo.GenerateScriptsAsync();
                if (ProductVideo.HasProblem)
                {
                    await AppDialogs.ShowErrorAsync("剧本没有生成", ProductVideo.ProblemText);
                }
                break;
            // The three storyboard actions (first run, regenerate, upgrade) all go through the
            // same storyboard routine.
            case ProductVideoAction.Storyboard:
            case ProductVideoAction.RegenerateStoryboard:
            case ProductVideoAction.UpgradeStoryboard:
                await RunProductVideoStoryboardAsync();
                break;
            case ProductVideoAction.Video:
            case ProductVideoAction.ResubmitVideo:
                await SubmitProductVideoAsync();
                break;
            case ProductVideoAction.OpenTaskFolder:
                OpenProductVideoFolder();
                break;
        }
        // Every action ends with a player refresh and a polling check, so state changed by the
        // step above, such as a newly submitted video, is picked up.
        RefreshProductVideoPlayer();
        StartProductVideoPollingIfNeeded();
    }

    /// <summary>做视频会真实扣费，必须先弹框写明金额。</summary>
    private async Task SubmitProductVideoAsync()
    {
        if (ProductVideo.IsBusy) { return; }
        // Both checks come before the price dialog, so the user is never asked to pay for
        // something that cannot be submitted.
        if (!ProductVideo.HasStoryboardImages)
        {
            await AppDialogs.ShowInfoAsync("还没有分镜", "先生成分镜图，再用它们生成视频。");
            return;
        }
        var seconds = ProductVideo.DurationSeconds;
        var perSecondCent = ProductVideo.Prices.VideoPerSecondCent;
        var cent = ProductVideo.VideoCent;
        // A missing price (zero or negative) stops here, so the confirmation can never show ¥0.00.
        if (perSecondCent <= 0 || cent <= 0)
        {
            await AppDialogs.ShowErrorAsync("还没有视频报价", "云端没有返回视频单价，请刷新项目后再试。");
            return;
        }
        // The total is VideoCent from the view model and is not recomputed here. For example, 10
        // seconds at 150 cents per second reads "10 秒 × ¥1.50/秒 = ¥15.00".
        var confirmed = await AppDialogs.ConfirmAsync(
            "生成视频",
            $"{seconds} 秒 × ¥{(decimal)perSecondCent / 100:0.00}/秒 = ¥{(decimal)cent / 100:0.00}。\n\n" +
            $"提交后不能撤销；生成失败会自动作废这笔预授权。",
            $"生成 · ¥{(decimal)cent / 100:0.00}", "取消", false);
        if (!confirmed) { return; }
        await ProductVideo.SubmitVideoAsync();
        // Only the "FAILED" state shows an error. An empty VideoError falls back to a generic
        // retry hint.
        if (ProductVideo.VideoState == "FAILED")
        {
            await AppDialogs.ShowErrorAsync("视频提交失败",
                string.IsNullOrWhiteSpace(ProductVideo.VideoError) ? "请稍后重试。" : ProductVideo.VideoError);
        }
    }

    private void OnOpenProductVideoFolder(object sender, RoutedEventArgs e)
    {
        OpenProductVideoFolder();
    }

    /// <summary>在资源管理器中定位当前成片文件。</summary>
    private void OpenProductVideoFolder()
    {
        var path = ProductVideo.CurrentLocalVideoPath;
        // A missing or deleted file is skipped without any message.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return;
        }
        try
        {
            // "/select," followed by the quoted path opens Explorer with the file highlighted. The
            // quotes keep paths that contain spaces or commas in one piece.
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"")
            {
                UseShellExecute = true
            });
        }
        catch (Exception exception)
        {
            // A failure to launch Explorer is only logged.
            Services.Logger.Write("打开成片目录失败：" + exception.Message);
        }
    }

    private async Task PickReferenceVideoListAsync()
    {
        PickedFiles picked;
        // Cancellation is not caught here and leaves the method. Any other picker error is
        // reported in the status bar.
        try { picked = await FilePickerHelpers.PickVideosCheckedAsync(WindowHandle); }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            App.ViewModel.StatusBar = $"选择参考视频失败：{exception.Message}";
            return;
        }
        // The picker's problem text is appended to every later status message from this method.
        var problems = DescribeProblems(picked.Problems, string.Empty);
        if (picked.Paths.Count == 0)
        {
            App.ViewModel.StatusBar = problems.Length > 0
                ? $"参考视频没有加进来 —{problems}"
                : "没有选中任何视频。";
            return;
        }
        var paths = new List<string>();
        var duplicateName = "";
        // Blank paths are dropped, and paths that differ only in letter case collapse into one.
        foreach (var path in picked.Paths.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // A file already in the list is not added again; that entry is selected instead. Only
            // the last such name is reported.
            if (ViewModel.ReferenceVideos.FirstOrDefault(video => SameFullPath(video.SourcePath, path)) is { } duplicateVideo)
            {
                ViewModel.SelectReferenceVideo(duplicateVideo);
                duplicateName = duplicateVideo.FileName;
                continue;
            }
            paths.Add(path);
        }
        if (paths.Count == 0)
        {
            App.ViewModel.StatusBar = duplicateName.Length > 0
                ? $"「{duplicateName}」已经在参考视频列表里，已切换到它。{problems}"
                : problems;
            return;
        }
        // One new file while the list holds at most one entry goes through the normal single-video
        // selection, and the list entry is built from its prepared result. With one existing
        // entry, that entry is replaced rather than a second one appended.
        if (paths.Count == 1 && ViewModel.ReferenceVideos.Count <= 1)
        {
            var originalSeconds = 0.0;
            // If probing fails, the duration stays 0, so the entry is never marked as trimmed.
            try { originalSeconds = await Task.Run(() => MediaProbe.Probe(paths[0]).DurationSeconds); }
            catch { }
            // The flag keeps SyncReferenceVideoListFromSelection from adding the entry itself
            // while selection runs. The finally block clears it even if selection throws.
            _suppressReferenceVideoListSync = true;
            bool selected;
            try { selected = await SetVideoPathAndCheckAsync(paths[0]); }
            finally { _suppressReferenceVideoListSync = false; }
            if (!selected) { return; }
            // 列表条目使用刚准备好的当前参考视频。
            var currentPrepared = ViewModel.CurrentPreparedVideo;
            if (currentPrepared is null)
            {
                App.ViewModel.StatusBar = "参考视频还没有准备完成，请重新选择。";
                return;
            }
            if (ViewModel.ReferenceVideos.Count == 0)
            {
                ViewModel.AddReferenceVideos([new ReferenceVideoItem(paths[0], currentPrepared, false)]);
            }
            else
            {
                // Trimmed means the original is more than half a second longer than the prepared
                // clip. For example, 20.0 s against 15.0 s is true, and 15.3 s against 15.0 s is
                // false.
                ViewModel.ReplaceSelectedReferenceVideo(currentPrepared, paths[0],
                    originalSeconds > currentPrepared.DurationSeconds + 0.5);
            }
            // Covers are awaited here, unlike the multi-file path, which loads them in the
            // background.
            await LoadReferenceVideoThumbnailsAsync(ViewModel.ReferenceVideos);
            App.ViewModel.StatusBar = $"已选入参考视频：{Path.GetFileName(currentPrepared.Path)}。{problems}";
            return;
        }
        await AddReferenceVideoFilesAsync(paths, problems);
    }

    private async Task AddReferenceVideoFilesAsync(IReadOnlyList<string> paths, string problems)
    {
        if (ViewModel.IsSubmitting)
        {
            App.ViewModel.StatusBar = "当前任务正在提交，参考视频列表暂时不能修改。";
            return;
        }

        // The list holds at most 10 entries. With 7 already listed, room is 3, and any paths
        // beyond that are dropped and counted.
        var room = 10 - ViewModel.ReferenceVideos.Count;
        if (room <= 0)
        {
            App.ViewModel.StatusBar = $"参考视频最多 {10} 段，请先移除一段再添加。";
            return;
        }

        // The preparing flag covers the whole loop, and the finally block clears it on every exit,
        // including early returns.
        ViewModel.IsPreparingReferenceVideos = true;
        try
        {
            var accepted = paths.Take(room).ToArray();
            var dropped = paths.Count - accepted.Length;
            // The trim length is the active video limit capped at 15 seconds, and a non-positive
            // limit means 15. A limit of 8 gives 8; a limit of 30 or 0 gives 15.
            var trimSeconds = Math.Min(15d,
                Services.ActiveInputLimits.VideoMaxSeconds > 0
                    ? Services.ActiveInputLimits.VideoMaxSeconds
                    : 15d);
            var stagingRoot = Path.Combine(AppPaths.RootDirectory, "selected-reference-videos");
            var addedItems = new List<ReferenceVideoItem>();
            var failures = new List<string>();
            var trimmed = 0;
            var normalized = 0;
#pragma warning disable CS0618 // 该属性仍是主窗口状态栏绑定的实际数据模型。
            App.ViewModel.StatusBar = accepted.Length > 1
                ? $"正在准备 {accepted.Length} 段参考视频（1/{accepted.Length}）；首次需要转码的会慢一些，原文件不会修改…"
                : "正在准备参考视频；首次需要转码的会慢一些，原文件不会修改…";
#pragma warning restore CS0618
            for (var index = 0; index < accepted.Length; index++)
            {
                // The loop is checked against an ongoing submission on every pass. It stops the
                // remaining files, and entries already added stay in the list.
                if (ViewModel.IsSubmitting) { break; }
                var path = accepted[index];
#pragma warning disable CS0618
                App.ViewModel.StatusBar = $"正在准备参考视频 {index + 1}/{accepted.Length}：{Path.GetFileName(path)}";
#pragma warning restore CS0618
                try
                {
                    // The file is counted before preparation, so a file that fails later still
                    // appears in the normalization summary.
                    if (ReferenceVideoCompatibility.NeedsNormalization(path))
                    {
                        normalized++;
                    }
                    // Probing and preparation run on the thread pool to keep the UI responsive.
                    // Task.Run unwraps the async lambda's inner task.
                    var originalSeconds = await Task.Run(() => MediaProbe.Probe(path).DurationSeconds);
                    var prepared = await Task.Run(() => ReferenceVideoPreparation.PrepareAsync(
                        path,
                        stagingRoot,
                        maximumSeconds: trimSeconds,
                        repairMode: Core.Models.VideoTimestampRepairMode.Off,
                        logger: Services.Logger.Write));
                    // The prepared output, not the original file, is validated against the video
                    // limits. A file that fails is recorded and skipped.
                    var probedPrepared = await Task.Run(() => MediaProbe.Probe(prepared.Path));
                    var validation = MediaProbe.ValidateAgainstLimits(probedPrepared, Services.ActiveInputLimits.For(MediaKind.Video));
                    if (!validation.IsValid)
                    {
                        failures.Add($"{Path.GetFileName(path)}：{validation.ErrorText}");
                        continue;
                    }

                    // This uses the same half-second tolerance as the single-file path, but
                    // compares against the trim length.
                    var wasTrimmed = originalSeconds > trimSeconds + 0.5;
                    if (wasTrimmed) { trimmed++; }
                    var item = new ReferenceVideoItem(path, prepared, wasTrimmed);
                    // AddReferenceVideos returns how many entries it added. A result of 0 means
                    // the item is neither counted nor given a cover.
                    if (ViewModel.AddReferenceVideos([item]) > 0)
                    {
                        addedItems.Add(item);
                        App.ViewModel.StatusBar = $"已加入 {addedItems.Count} 段参考视频（{index + 1}/{accepted.Length}）：{Path.GetFileName(path)}";
                    }
                }
                catch (Exception exception)
                {
                    failures.Add($"{Path.GetFileName(path)}：{exception.Message}");
                    Services.Logger.Write($"参考视频列表准备失败（{path}）：{exception}");
                }
            }
            if (addedItems.Count == 0)
            {
#pragma warning disable CS0618
                App.ViewModel.StatusBar = "这些参考视频都没能加进列表：" + string.Join("；", failures);
#pragma warning restore CS0618
                return;
            }
            // Covers load without being awaited, so the summary below appears at once.
            _ = LoadReferenceVideoThumbnailsAsync(addedItems);

            // The summary parts are joined with "；" and end with "。" plus the picker's problems.
            // For example, "已添加 2 段参考视频（共 5/10）；达到上限，另外 1 段未加入。".
            var parts = new List<string> { $"已添加 {addedItems.Count} 段参考视频（共 {ViewModel.ReferenceVideos.Count}/{10}）" };
            if (trimmed > 0) { parts.Add($"{trimmed} 段超过 {trimSeconds:0.#} 秒，已截取前 {trimSeconds:0.#} 秒使用（原文件未修改）"); }
            if (normalized > 0) { parts.Add($"{normalized} 段需要封装规范化（首次较慢；同一视频再次选入会复用缓存）"); }
            if (dropped > 0) { parts.Add($"达到上限，另外 {dropped} 段未加入"); }
            if (failures.Count > 0) { parts.Add($"{failures.Count} 段读取失败：" + string.Join("；", failures)); }
            var status = string.Join("；", parts) + "。" + problems;
#pragma warning disable CS0618
            App.ViewModel.StatusBar = status;
#pragma warning restore CS0618
        }
        finally
        {
            ViewModel.IsPreparingReferenceVideos = false;
        }
    }

    private void OnSelectReferenceVideo(object sender, RoutedEventArgs e)
    {
        // Selection is ignored while a submission is running, so the list stays fixed during that
        // time.
        if (ViewModel.IsSubmitting) { return; }
        if (sender is Button { Tag: ReferenceVideoItem item })
        {
            ViewModel.SelectReferenceVideo(item);
        }
    }

    private void OnRemoveReferenceVideo(object sender, RoutedEventArgs e)
    {
        // Removal is also blocked during submission. The status then shows the remaining count out
        // of 10.
        if (ViewModel.IsSubmitting) { return; }
        if (sender is Button { Tag: ReferenceVideoItem item })
        {
            ViewModel.RemoveReferenceVideo(item);
#pragma warning disable CS0618
            App.ViewModel.StatusBar = ViewModel.ReferenceVideos.Count == 0
                ? "已移除最后一个参考视频。"
                : $"已移除这段参考视频（共 {ViewModel.ReferenceVideos.Count}/{10}）。";
#pragma warning restore CS0618
        }
    }

    private void OnStopReferenceVideoList(object sender, RoutedEventArgs e)
    {
        // The message shown afterwards tells the user that tasks already queued keep running.
        ViewModel.StopReferenceVideoListSubmission();
#pragma warning disable CS0618 // 主状态栏仍绑定这套兼容数据模型。
        App.ViewModel.StatusBar = "已停止后续参考视频；已经入队的任务会继续执行。";
#pragma warning restore CS0618
    }

    private void ClearReferenceVideoList()
    {
        if (ViewModel.ReferenceVideos.Count > 0)
        {
            ViewModel.ClearReferenceVideos();
        }
    }

    /// <summary>把当前选中并准备好的参考视频同步进列表。</summary>
    private void SyncReferenceVideoListFromSelection()
    {
        // The flag is set while the picker path is building the list entry itself.
        if (_suppressReferenceVideoListSync) { return; }
        // 只在单段视频任务、且不是自导视频时同步。
        if (!ViewModel.IsVideoTask || !ViewModel.IsVideoSingle || ViewModel.IsSelfDirectedVideo)
        {
            return;
        }
        if (ViewModel.CurrentPreparedVideo is not { } prepared) { return; }
        // EnsureReferenceVideo receives the prepared video, and the whole list's covers are then
        // loaded in the background.
        ViewModel.EnsureReferenceVideo(prepared);
        _ = LoadReferenceVideoThumbnailsAsync(ViewModel.ReferenceVideos);
    }

    /// <summary>为参考视频抽取列表封面（取 0.5 秒处的一帧）。</summary>
    private async Task LoadReferenceVideoThumbnailsAsync(IEnumerable<ReferenceVideoItem> items)
    {
        foreach (var item in items)
        {
            // Items whose cover file still exists are skipped.
            if (string.IsNullOrWhiteSpace(item.ThumbnailPath) || !File.Exists(item.ThumbnailPath))
            {
                try
                {
                    // Each video gets its own cover directory, named by ThumbnailKey of the item's
                    // Path.
                    var directory = Path.Combine(AppPaths.RootDirectory, "reference-video-thumbs",
                                                 ThumbnailKey(item.Path));
                    Directory.CreateDirectory(directory);
                    // A valid stamp returns the cached cover, so extraction runs only on a cache
                    // miss.
                    var cached = FindCachedReferenceThumbnail(directory, item.Path);
                    if (cached is not null)
                    {
                        item.ThumbnailPath = cached;
                        continue;
                    }
                    // One frame is extracted at 0.5 s and the first returned file is used. The
                    // stamp is written only after that succeeds, so a failed extraction is tried
                    // again next time.
                    var frames = await new WinRtVideoFrames().ExtractAsync(
                        item.Path, directory, [0.5], CancellationToken.None);
                    if (frames.Count > 0)
                    {
                        item.ThumbnailPath = frames[0];
                        RememberReferenceThumbnailSource(directory, item.Path);
                    }
                }
                catch (Exception exception)
                {
                    // A cover failure is only logged; the entry stays usable without a cover.
                    LogDrag($"参考视频列表封面抽取失败（不影响生成）：{exception.GetType().Name}: {exception.Message}");
                }
            }
        }
    }

    /// <summary>列表封面按源视频缓存；源文件长度与修改时间写进 source.stamp，
    /// 源文件变了就不复用旧封面。</summary>
    private static string? FindCachedReferenceThumbnail(string directory, string videoPath)
    {
        try
        {
            var source = new FileInfo(videoPath);
            if (!source.Exists) { return null; }
            var stampPath = Path.Combine(directory, "source.stamp");
            if (!File.Exists(stampPath)) { return null; }
            // The stamp is the length and the UTC write-time ticks separated by "|". For example,
            // a 2048-byte file gives "2048|" followed by its ticks. It must match exactly.
            var expected = $"{source.Length}|{source.LastWriteTimeUtc.Ticks}";
            if (!string.Equals(File.ReadAllText(stampPath), expected, StringComparison.Ordinal))
            {
                return null;
            }
            // Returns the first non-empty .jpg in ordinal name order, or null if there is none.
            return Directory.EnumerateFiles(directory, "*.jpg")
                .Select(path => new FileInfo(path))
                .Where(file => file.Exists && file.Length > 0)
                .OrderBy(file => file.Name, StringComparer.Ordinal)
                .Select(file => file.FullName)
                .FirstOrDefault();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // I/O, access and argument errors are treated as a cache miss, so the cover is simply
            // extracted again.
            return null;
        }
    }

    private static void RememberReferenceThumbnailSource(string directory, string videoPath)
    {
        try
        {
            var source = new FileInfo(videoPath);
            // If the source is gone, no stamp is written.
            if (!source.Exists) { return; }
            var stampPath = Path.Combine(directory, "source.stamp");
            // This writes the same format that FindCachedReferenceThumbnail compares against.
            File.WriteAllText(stampPath, $"{source.Length}|{source.LastWriteTimeUtc.Ticks}");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // 写不了标记只会让下次重新抽取封面，不影响已经准备好的参考视频。
        }
    }
}
