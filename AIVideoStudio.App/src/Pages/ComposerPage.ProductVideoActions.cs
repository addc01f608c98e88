/*
 * Handles the product-video composer's drag-and-drop, project rail and generation actions. Dropped
 * files are filtered by extension, images are screened, and the results go into the ProductVideo
 * view model. The left rail gets one context menu per session and loads more sessions as it nears
 * the bottom. Delete handlers branch on the menu item's Tag to delete one session or a batch.
 * Storyboard generation picks among a full regeneration, a retry of missing frames, or a priced
 * preview that the user confirms. Each async action ends by showing ProblemText if ProductVideo
 * reports HasProblem.
 */
using AIVideoStudio.App.Controls;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WinRT.Interop;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Management.Deployment;
using Windows.Storage.Pickers;
using Windows.UI;
using winui = Microsoft.UI.Xaml.Controls;
namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    void DropProductVideoMaterials(IReadOnlyList<string> files)
    {
        // Every drop handler checks this first, so nothing is changed while the inputs are locked.
        if (!EnsureProductVideoInputsEditable()) return;
        // Only paths whose extension is in ProductVideoMaterialExtensions are kept; the rejection
        // message is built from the full dropped list.
        var materials = FilterByExtension(files, ProductVideoMaterialExtensions);
        if (materials.Count == 0)
        {
            App.ViewModel.StatusBar = Reject("资料", "PDF / PPTX / Excel / 图片", files);
            return;
        }
        // 图片先过一遍筛查，其它资料直接收。
        var maybeScreenshots = materials.Where(path => ImageExtensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))).ToList();
        // Except yields distinct elements, so a non-image path dropped twice is counted once here.
        var accepted = new List<string>(materials.Except(maybeScreenshots));
        var screenNote = "";
        if (maybeScreenshots.Count > 0)
        {
            // ScreenDropped returns the images that pass screening and a note about any it
            // dropped; the note is appended to the success message later.
            var (real, note) = ScreenDropped(maybeScreenshots);
            accepted.AddRange(real);
            screenNote = note;
        }
        if (accepted.Count == 0)
        {
            App.ViewModel.StatusBar = "拖进来的资料没有加进来 —— " + screenNote;
            return;
        }
        // The number added is taken from the change in MaterialPaths.Count, not from
        // accepted.Count. For example, with 1 path already present and 2 accepted, a count that
        // ends at 2 means added = 1.
        var before = ProductVideo.MaterialPaths.Count;
        ProductVideo.AddMaterials(accepted);
        var added = ProductVideo.MaterialPaths.Count - before;
        // An added count of zero is reported as the limit of 2 being reached, even if AddMaterials
        // refused the files for another reason.
        App.ViewModel.StatusBar = added == 0
            ? $"资料最多 {2} 份，这次没有加入。"
            : $"已加入 {added} 份资料（共 {ProductVideo.MaterialPaths.Count}/{2} 份）。" + (string.IsNullOrWhiteSpace(screenNote) ? "" : " " + screenNote);
    }
    void DropProductVideoIdentity(IReadOnlyList<string> files)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        var images = FilterByExtension(files, ImageExtensions);
        if (images.Count == 0)
        {
            App.ViewModel.StatusBar = Reject("人物照片", "图片（jpg/png/bmp/webp）", files);
            return;
        }
        // Only the first image that passes screening is used; any further dropped images are
        // ignored.
        var (real, screenNote) = ScreenDropped(images);
        if (real.Count == 0)
        {
            App.ViewModel.StatusBar = "拖进来的图没有加进来 —— " + screenNote;
            return;
        }
        // The mode index is set to 1 before the photo path is stored, which switches identity to
        // the dropped photo.
        ProductVideo.IdentityModeIndex = 1;
        ProductVideo.IdentityPhotoPath = real[0];
        App.ViewModel.StatusBar = "已拖入人物照片（只取脸和发型）。";
    }
    void DropProductVideoReference(IReadOnlyList<string> files)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        var videos = FilterByExtension(files, ProductVideoReferenceExtensions);
        if (videos.Count == 0)
        {
            App.ViewModel.StatusBar = Reject("参考视频", "视频（mp4/mov/avi/m4v）", files);
            return;
        }
        // Only the first matching video is used as the reference.
        ProductVideo.ReferenceVideoPath = videos[0];
        App.ViewModel.StatusBar = "已拖入参考视频：" + Path.GetFileName(videos[0]);
    }
    async void OnResetProductVideoProject(object sender, RoutedEventArgs e)
    {
        // This shares ResetProductVideoProjectAsync with the theme change and differs only in the
        // dialog text.
        await ResetProductVideoProjectAsync("新建项目", "当前项目会从本地移除（云端记录保留，已产生的费用不退）。已选的产品图、资料和人物会保留，修改后重新生成会从头计费。", "新建项目");
    }

    void OnProductVideoRailContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // Recycled containers are skipped so that they do not get a menu for an item they no
        // longer show.
        if (args.InRecycleQueue) return;
        // This runs for every realized container but returns early once hooked. If the
        // ScrollViewer is not in the visual tree yet, a later container retries.
        HookProductVideoRailScroll();
        // The flyout captures sessionModel, so each container gets a new flyout whenever it is
        // bound to an item.
        if (args.ItemContainer is ListViewItem container && args.Item is ProductVideoSession sessionModel)
            container.ContextFlyout = BuildProductVideoSessionFlyout(sessionModel);
    }
    MenuFlyout BuildProductVideoSessionFlyout(ProductVideoSession session)
    {
        var flyout = new MenuFlyout();
        // The session is stored in Tag so that the click handlers can get it back from the sender.
        var copy = new MenuFlyoutItem { Text = "复制为新项目", Tag = session, Icon = new FontIcon { Glyph = "\uE8C8" } };
        copy.Click += OnDuplicateProductVideoSession;
        var delete = new MenuFlyoutItem { Text = "删除项目", Tag = session, IsEnabled = session.CanDelete, Icon = new FontIcon { Glyph = "\uE74D" } };
        delete.Click += OnDeleteProductVideoSession;
        flyout.Items.Add(copy);
        flyout.Items.Add(delete);
        // 菜单打开时决定删除单项还是批量，并设好对应文案。
        flyout.Opening += (_, _) =>
        {
            var selected = SelectedRailSessions();
            // Batch mode applies only when this row is part of a multi-selection; right-clicking
            // an unselected row still deletes just that row.
            if (selected.Count > 1 && selected.Contains(session))
            {
                delete.Text = $"删除选中的 {selected.Count} 个项目";
                // The Tag becomes the selection list, which OnDeleteProductVideoSession detects by
                // type to take the batch path.
                delete.Tag = selected;
                // The batch item stays enabled if at least one selected session can be deleted.
                delete.IsEnabled = selected.Any(item => item.CanDelete);
            }
            else
            {
                delete.Text = "删除项目";
                delete.Tag = session;
                delete.IsEnabled = session.CanDelete;
            }
        };
        return flyout;
    }
    /// <summary>
    /// This is the explicit load-more button; scrolling reaches the same LoadMoreRailSessions
    /// through MaybeLoadMoreRail.
    /// </summary>
    void OnLoadMoreProductVideoSessions(object sender, RoutedEventArgs e) => ProductVideo.LoadMoreRailSessions();

    // 左栏列表滚动到底部附近时主动加载下一批。
    void HookProductVideoRailScroll()
    {
        // The handler is attached only once; _railScrollViewer being set marks that it is already
        // attached.
        if (_railScrollViewer is not null) return;
        _railScrollViewer = FindDescendantScrollViewer(ProductVideoRailList);
        if (_railScrollViewer is null) return;
        _railScrollViewer.ViewChanged += OnProductVideoRailScrollChanged;
        Logger.Write("左栏懒加载：已挂上 ScrollViewer");
    }

    void OnProductVideoRailScrollChanged(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        if (_railScrollViewer is null) return;
        // This triggers when the remaining scroll distance is 56 or less. For example,
        // ScrollableHeight 1000 and VerticalOffset 950 leaves 50, which loads more.
        if (_railScrollViewer.ScrollableHeight - _railScrollViewer.VerticalOffset <= 56)
            MaybeLoadMoreRail("滚动");
    }

    void MaybeLoadMoreRail(string reason)
    {
        if (!ProductVideo.HasMoreRailSessions) return;
        // This throttles loading to one request per 400 ms, because ViewChanged fires many times
        // during a single scroll. A second call 150 ms after the first is dropped.
        if ((DateTime.UtcNow - _railLoadGuard).TotalMilliseconds < 400) return;
        // The guard time is set before the work is queued, so rapid calls are blocked while the
        // queued load is still pending.
        _railLoadGuard = DateTime.UtcNow;
        // Low 优先级：不在 ViewChanged 回调里直接改列表。
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            // The check is repeated because the queued callback runs later, and the rail may have
            // run out of sessions by then.
            if (!ProductVideo.HasMoreRailSessions) return;
            ProductVideo.LoadMoreRailSessions();
            Logger.Write($"左栏懒加载：{reason} → 已显示 {ProductVideo.RailSessions.Count} 个");
        });
    }

    /// <summary>
    /// Depth-first search that returns the first ScrollViewer found, including the node itself, or
    /// null if the subtree has none.
    /// </summary>
    static ScrollViewer? FindDescendantScrollViewer(DependencyObject node)
    {
        if (node is ScrollViewer viewer) return viewer;
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(node); index++)
        {
            var found = FindDescendantScrollViewer(VisualTreeHelper.GetChild(node, index));
            if (found is not null) return found;
        }
        return null;
    }
    void OnDuplicateProductVideoSession(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuFlyoutItem { Tag: ProductVideoSession session }) return;
        // A null result means there was no local input record to copy, and the status text
        // explains this.
        if (ProductVideo.DuplicateSession(session) is null)
        {
            App.ViewModel.StatusBar = "这个项目在本机没有输入记录（换过账号或换过电脑），复制不出草稿。";
            return;
        }
        // Refreshing the player and queueing a resize follows every change to the current session
        // in this file.
        RefreshProductVideoPlayer();
        QueueWorkspaceResize();
        App.ViewModel.StatusBar = "已复制为新项目；生成剧本时会新建一个项目。";
    }
    async void OnDeleteProductVideoSession(object sender, RoutedEventArgs e)
    {
        // 菜单项的 Tag 在菜单打开时定好：批量删除是选中列表，单项删除是会话本身。
        if (sender is not MenuFlyoutItem item) return;
        if (item.Tag is List<ProductVideoSession> selectedSessions)
        {
            await DeleteProductVideoSelectionAsync(selectedSessions);
            return;
        }
        // A Tag of any other type is ignored.
        if (item.Tag is not ProductVideoSession session) return;
        // Running sessions are refused with an info dialog rather than a confirmation.
        if (session.IsRunning)
        {
            await AppDialogs.ShowInfoAsync("项目正在进行", "这个项目正在生成剧本、分镜或视频，等它跑完（或先终止生成）之后再删除。");
            return;
        }
        if (!session.HasProject)
        {
            // 纯本地的新草稿，没有云端对应项，直接移除。
            ProductVideo.RemoveDraftSession(session);
            // The draft is removed without confirmation and without calling the cloud.
            RefreshProductVideoPlayer();
            QueueWorkspaceResize();
            return;
        }
        // 删除走云端项目接口，已产生的费用不退。
        var project = session.View;
        // A session that has a project but no View is left alone without any message.
        if (project is null) return;
        // The UI is refreshed only on success; if the user cancels or the delete fails, the
        // current view stays as it is.
        if (await DeleteProductVideoProjectAsync(project))
        {
            RefreshProductVideoPlayer();
            QueueWorkspaceResize();
        }
    }
    /// <summary>
    /// 左栏多选删除：跳过正在生成的项目，一次确认后逐个删除。
    /// </summary>
    async Task DeleteProductVideoSelectionAsync(List<ProductVideoSession> sessions)
    {
        // Running sessions are counted as skipped and mentioned in both the confirmation and the
        // final status.
        var deletable = sessions.Where(session => !session.IsRunning).ToList();
        var running = sessions.Count - deletable.Count;
        if (deletable.Count == 0)
        {
            await AppDialogs.ShowInfoAsync("项目正在进行", "选中的项目都在生成剧本、分镜或视频，等它们跑完（或先终止生成）之后再删除。");
            return;
        }
        if (!await AppDialogs.ConfirmAsync(
            $"删除 {deletable.Count} 个项目",
            $"选中的 {deletable.Count} 个项目会从云端和本机列表删除，剧本、分镜和视频记录都不再显示。" + "已产生的费用不退，已经下载到本地的成片文件保留。" + (running > 0 ? $"\n\n另外 {running} 个正在生成的项目会跳过，不会删除。" : ""),
            $"删除 {deletable.Count} 个", "取消", danger: true))
        {
            return;
        }
        var deleted = 0;
        var failed = 0;
        foreach (var session in deletable)
        {
            if (!session.HasProject)
            {
                // A draft counts as deleted only if RemoveDraftSession reports that it removed it.
                if (ProductVideo.RemoveDraftSession(session)) deleted++;
                continue;
            }
            // If the open project is in the batch, polling and playback are stopped before its
            // delete request.
            if (session.ProjectId == ProductVideo.ProjectId)
            {
                // 删的就是当前打开的项目：先停轮询、收播放器。
                StopProductVideoPolling();
                _productVideoPlayerUrl = null;
                ProductVideoPlayer.Source = null;
            }
            // Any result other than Failed, including RemovedLocally, counts as deleted.
            if (await ProductVideo.DeleteProjectAsync(session.ProjectId) == ProductVideoDeleteResult.Failed) failed++;
            else deleted++;
        }
        // The player and layout are refreshed once after the loop, not once per item.
        RefreshProductVideoPlayer();
        QueueWorkspaceResize();
        App.ViewModel.StatusBar = failed == 0
            ? $"已删除 {deleted} 个项目。" + (running > 0 ? $"（{running} 个正在生成，已跳过）" : "")
            : $"已删除 {deleted} 个；{failed} 个删除失败，原因见任务状态。";
        // The warning dialog comes in addition to the status text, and only when something failed.
        if (failed > 0)
            await AppDialogs.ShowWarningAsync("部分项目没有删除", $"有 {failed} 个项目删除失败（已删除 {deleted} 个）。云端服务暂时不可用时，删不掉的项目下次打开列表会重新出现。");
    }
    /// <summary>删除服务端的一个项目。成功或「仅本机移除」都返回 true（列表里已经没有了）；失败返回 false。</summary>
    async Task<bool> DeleteProductVideoProjectAsync(ProductVideoProjectView project)
    {
        // A blank title falls back to a generic phrase; otherwise the title is shown in corner
        // quotes.
        var title = string.IsNullOrWhiteSpace(project.Title) ? "这个项目" : "「" + project.Title + "」";
        if (!await AppDialogs.ConfirmAsync("删除项目", $"{title}会从云端和本机列表删除，剧本、分镜和视频记录都不再显示。已产生的费用不退，已经下载到本地的成片文件保留。\n\n视频还在生成中的项目不能删除。", "删除项目", "取消", danger: true)) return false;

        // Whether this is the open project is recorded before the await, so the refresh at the end
        // uses the state from before the delete.
        var wasCurrent = project.ProjectId == ProductVideo.ProjectId;
        if (wasCurrent)
        {
            StopProductVideoPolling();
            _productVideoPlayerUrl = null;
            ProductVideoPlayer.Source = null;
        }
        var result = await ProductVideo.DeleteProjectAsync(project.ProjectId);
        // On failure the caller gets false, so it skips its own refresh.
        if (result == ProductVideoDeleteResult.Failed)
        {
            await AppDialogs.ShowErrorAsync("项目没有删除", ProductVideo.ProblemText);
            return false;
        }
        // 删的是当前打开的项目：播放器一起刷新。
        if (wasCurrent) RefreshProductVideoPlayer();
        // A local-only removal still returns true because the project is gone from the list; only
        // the message differs.
        if (result == ProductVideoDeleteResult.RemovedLocally)
            await AppDialogs.ShowWarningAsync("已从本机列表移除", "云端服务还没更新，项目记录暂时删不掉；云端更新后下次打开列表会自动补删。");
        else
            App.ViewModel.StatusBar = "项目已删除。";
        return true;
    }
    async void OnProductVideoChangeTheme(object sender, RoutedEventArgs e)
    {
        await ResetProductVideoProjectAsync("返回第 1 步改主题", "当前项目会作废（已选的剧本、已生成的分镜和视频不退费），产品图、资料、人物和参考视频会保留。回到 01 修改「创作主题」后点「生成剧本」，会重新创建项目并免费生成 3 个新剧本。", "作废并返回第 1 步");
    }
    /// <summary>作废当前项目并把输入重置到新建状态；新建与改主题共用，只差文案。</summary>
    async Task ResetProductVideoProjectAsync(string title, string message, string confirmText)
    {
        // A busy view model makes the action do nothing, without showing a dialog.
        if (ProductVideo.IsBusy) return;
        if (!await AppDialogs.ConfirmAsync(title, message, confirmText, "取消", danger: true)) return;
        // Playback state is cleared before ResetProject so that polling and the player do not keep
        // pointing at the discarded project.
        StopProductVideoPolling();
        _productVideoPlayerUrl = null;
        ProductVideoPlayer.Source = null;
        ProductVideo.ResetProject();
        // The focus result is discarded; focus moves to the theme box so the user can edit
        // straight away.
        _ = ProductVideoThemeBox.Focus(FocusState.Programmatic);
    }
    async void OnProductVideoCancelStoryboard(object sender, RoutedEventArgs e)
    {
        // Cancel works only while a storyboard is running and nothing else is busy.
        if (!ProductVideo.IsStoryboardRunning || ProductVideo.IsBusy) return;
        // 终止不退已产生的费用，先确认再动手。
        if (!await AppDialogs.ConfirmAsync("终止分镜生成", "不再继续生成后面的帧。已经生成好的帧保留、费用不退；正在生成的那一张如果上游已经出了图，仍会照常计费并保留。\n\n终止后可以再点「继续生成缺帧」。", "终止生成", "取消", danger: true)) return;
        await ProductVideo.CancelStoryboardAsync();
        // Polling is stopped only after the cancel request returns, and the player is then
        // refreshed to show the frames that were kept.
        StopProductVideoPolling();
        RefreshProductVideoPlayer();
        if (ProductVideo.HasProblem)
            await AppDialogs.ShowErrorAsync("终止失败", ProductVideo.ProblemText);
    }
    async void OnProductVideoRegenerateScripts(object sender, RoutedEventArgs e)
    {
        if (ProductVideo.IsBusy) return;
        // 生成剧本前把分辨率定回默认值。
        ProductVideo.VideoResolution = Settings.DefaultVideoResolution;
        // As in the other actions, errors are not thrown here; they are read from HasProblem and
        // ProblemText after the await.
        await ProductVideo.GenerateScriptsAsync();
        if (ProductVideo.HasProblem)
            await AppDialogs.ShowErrorAsync("剧本没有生成", ProductVideo.ProblemText);
    }
    async void OnChooseProductVideoScript(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: ProductVideoScriptCard card }) return;
        await ChooseProductVideoScriptAsync(card);
    }
    async Task ChooseProductVideoScriptAsync(ProductVideoScriptCard card)
    {
        if (ProductVideo.IsBusy || card.IsSelected) return;  // 已选中的剧本不再重复请求
        // The price is in cents and shown in yuan with two decimals. For example, 150 becomes
        // ¥1.50.
        var charge = ProductVideo.ScriptChooseCent;
        if (!await AppDialogs.ConfirmAsync(
            "选中剧本",
            $"选中「{card.Title}」收费 ¥{(decimal)charge / 100:0.00}。" + "同一本重复选中不再收费；换另一本会再收一次。", $"选中 · ¥{(decimal)charge / 100:0.00}", "取消"))
            return;
        await ProductVideo.ChooseScriptAsync(card);
        if (ProductVideo.HasProblem)
            await AppDialogs.ShowErrorAsync("选中失败", ProductVideo.ProblemText);
    }
    async void OnViewProductVideoScript(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: ProductVideoScriptCard card }) return;
        await ShowScriptDetailsAsync(card);
    }
    async void OnProductVideoEditScript(object sender, RoutedEventArgs e)
    {
        var script = ProductVideo.SelectedScript;
        if (script is null || ProductVideo.IsBusy) return;
        // A null result means no edit to save, so SaveEditAsync is not called.
        var edit = await EditProductVideoScriptAsync(script);
        if (edit is null) return;
        await ProductVideo.SaveEditAsync(edit);
        if (ProductVideo.HasProblem)
            await AppDialogs.ShowErrorAsync("保存失败", ProductVideo.ProblemText);
    }
    /// <summary>
    /// This async void wrapper lets the click event await the Task-returning method.
    /// </summary>
    async void OnProductVideoGenerateStoryboardClick(object sender, RoutedEventArgs e) => await RunProductVideoStoryboardAsync();
    async Task RunProductVideoStoryboardAsync()
    {
        if (ProductVideo.IsBusy) return;
        if (!ProductVideo.HasSelectedScript)
        {
            await AppDialogs.ShowInfoAsync("先选一个剧本", "三个剧本里选一个，再规划分镜。");
            return;
        }
        // 分镜提示词已更新时，旧分镜靠补帧修不好人物一致性，改为确认后重新生成整组。
        if (ProductVideo.StoryboardOutdated && ProductVideo.HasStoryboardImages && (ProductVideo.HasFrameFailures || ProductVideo.StoryboardState == "RUNNING"))
        {
            var total = ProductVideo.PlannedFrameCount;
            // When StoryboardCent is not positive, the cost is estimated as frames × ImageCent.
            // For example, 8 frames at 30 cents each gives 240, shown as ¥2.40.
            var cost = ProductVideo.StoryboardCent > 0 ? ProductVideo.StoryboardCent : total * ProductVideo.ImageCent;
            if (!await AppDialogs.ConfirmAsync("重新生成分镜", $"分镜提示词已更新（修复人物一致性），旧的分镜不是同一个人，补帧修不好。\n\n" + $"将重新生成整组 {total} 张，共 ¥{(decimal)cost / 100:0.00}；旧图作废，已产生的费用不退。", $"重新生成 · ¥{(decimal)cost / 100:0.00}", "取消"))
                return;
            await ProductVideo.GenerateStoryboardAsync();
            if (ProductVideo.HasProblem)
                await AppDialogs.ShowErrorAsync("重新生成未完成", ProductVideo.ProblemText);
            return;
        }
        if (ProductVideo.HasStoryboardImages && (ProductVideo.HasFrameFailures || ProductVideo.StoryboardStale))
        {
            // 补帧同时覆盖「有失败帧」与「上次生成没跑完」：都只补没成功的帧。
            var stale = ProductVideo.StoryboardStale;
            var countKnown = ProductVideo.MissingFrameCountKnown;
            var missing = ProductVideo.MissingFrameCount;
            var retryCost = ProductVideo.RetryFramesCent;
            var imageCost = ProductVideo.ImageCent;
            // The message depends on two flags: stale with a known count shows the count and total
            // price; stale with an unknown count shows only the price per image; not stale
            // describes retrying failed frames.
            var message = stale
                ? countKnown
                    ? $"上一次生成中断了，还有 {missing} 张没出图，继续生成共 ¥{(decimal)retryCost / 100:0.00}。\n\n已成功的 {ProductVideo.Images.Count} 张不会重复生成，也不会重复收费。"
                    : $"上一次生成中断了，还有几张没出图（云端没给出准确张数）。继续生成按每张 ¥{(decimal)imageCost / 100:0.00} 计费。\n\n已成功的 {ProductVideo.Images.Count} 张不会重复生成，也不会重复收费。"
                : $"将补生成 {missing} 张失败帧，共 ¥{(decimal)retryCost / 100:0.00}。\n\n已成功的帧不会重复生成，也不会重复收费。";
            if (!await AppDialogs.ConfirmAsync(
                stale ? "继续生成缺帧" : "补生成失败帧",
                message,
                stale && countKnown ? $"继续生成 · ¥{(decimal)retryCost / 100:0.00}" : stale ? "继续生成" : $"补生成 · ¥{(decimal)retryCost / 100:0.00}", "取消"))
                return;
            await ProductVideo.GenerateStoryboardAsync();
            if (ProductVideo.HasProblem)
                await AppDialogs.ShowErrorAsync("补生成未完成", ProductVideo.ProblemText);
            return;
        }
        // 先预览镜头数与总价，再让用户确认。
        var preview = await ProductVideo.PreviewStoryboardAsync();
        // A null preview shows ProblemText if there is one, otherwise a generic message that no
        // plan was returned.
        if (preview is null)
        {
            await AppDialogs.ShowErrorAsync("分镜规划失败", ProductVideo.HasProblem ? ProductVideo.ProblemText : "云端没有返回分镜规划。");
            return;
        }
        var plan = preview.Storyboard;
        // A missing Storyboard gives a planned count of 0, so it goes to the no-frames error.
        var planned = plan?.PlannedCount ?? 0;
        var cent = plan?.CostCent ?? 0;
        if (planned <= 0)
        {
            await AppDialogs.ShowErrorAsync("没有可生成的分镜", string.IsNullOrWhiteSpace(plan?.Error) ? "云端没有返回可生成的镜头。" : plan!.Error);
            return;
        }
        // The identity note has three cases: a new identity photo is needed and included in the
        // price, an existing one is reused, or the user's uploaded model photo is used.
        var identity = plan?.IdentityNeeded == true
            ? "（另加 1 张人物定妆照，含全片固定服装，已计入总价）"
            : plan?.IdentityProvided == true ? "（沿用已有的人物定妆照，不重复生成）" : "（使用你上传的模特照，不另外生成人物照）";
        if (!await AppDialogs.ConfirmAsync(
            "生成分镜",
            $"将生成 {planned} 张分镜{identity}，共 ¥{(decimal)cent / 100:0.00}。\n\n" + "每张单独计费；生成失败的那张会自动作废。",
            $"生成 · ¥{(decimal)cent / 100:0.00}", "取消"))
            return;
        // The same GenerateStoryboardAsync call serves all three branches; the branches differ
        // only in the confirmation shown before it.
        await ProductVideo.GenerateStoryboardAsync();
        if (ProductVideo.HasProblem)
            await AppDialogs.ShowErrorAsync("分镜生成未完成", ProductVideo.ProblemText);
    }
}
