/*
 * Backs the composer page's style-shoot mode and its original short-video workspace. For style
 * shoots, it resolves the selected style's references just before a submit and copies the results
 * into the page's _styleShoot* fields and the view model. It keeps the makeup checkbox in step
 * with whether a makeup file exists, and it clears all of that state again when the user leaves
 * style mode. After a restart it can also fetch a cover image for display only. For short videos,
 * it restores projects once on first entry, merges the project list into a collapsible rail, and
 * polls sessions on a dispatcher timer while any still need it. _productVideoPlayerUrl remembers
 * the last player source so refreshes don't rebuild it, and every input editor first checks that
 * the project's inputs are not locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Media.Core;
using Windows.Storage;
using Windows.UI.Core;
using MenuFlyoutItem = Microsoft.UI.Xaml.Controls.MenuFlyoutItem;
using MenuFlyout = Microsoft.UI.Xaml.Controls.MenuFlyout;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

/// <summary>
/// 拍照片页（风格拍照与原创短片部分）。
/// </summary>
public sealed partial class ComposerPage : Page
{
    /// <summary>按当前风格是否提供妆发参考，刷新妆发勾选框。</summary>
    private void UpdateStyleMakeupChoice(bool resetToDefault)
    {
        // Makeup counts as available only when the path is non-blank and the file is actually on
        // disk.
        var available = !string.IsNullOrWhiteSpace(_styleShootMakeupPath)
            && System.IO.File.Exists(_styleShootMakeupPath);
        // The old flag is read before it is overwritten so that a change from unavailable to
        // available can be detected.
        var wasAvailable = _styleMakeupAvailable;
        _styleMakeupAvailable = available;
        if (!available)
        {
            // With no makeup reference the choice is forced off and hidden, so a stale checked
            // state cannot reach the next submit.
            _useStyleMakeup = false;
            UseStyleMakeupCheck.IsChecked = false;
            UseStyleMakeupCheck.Visibility = Visibility.Collapsed;
            return;
        }
        // For example, if the previous style had no makeup and the new one does, the box returns
        // to checked even if the user cleared it earlier; if makeup stays available and
        // resetToDefault is false, the user's choice is kept.
        if (resetToDefault || !wasAvailable) _useStyleMakeup = true;
        UseStyleMakeupCheck.IsChecked = _useStyleMakeup;
        // The box is shown only while a style reference is active; _useStyleMakeup keeps its value
        // even while the box is hidden.
        UseStyleMakeupCheck.Visibility = ViewModel.HasPhotoStyleReference
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnUseStyleMakeupChanged(object sender, RoutedEventArgs e)
    {
        // IsChecked is nullable, so only an explicit true enables style makeup; null reads as
        // false.
        _useStyleMakeup = UseStyleMakeupCheck.IsChecked == true;
        Services.Logger.Write(_useStyleMakeup
            ? "拍照片页：已勾选使用风格妆发。"
            : "拍照片页：已取消使用风格妆发，按 author 妆发生成。");
    }

    /// <summary>提交前刷新一次这套风格的参考（背景 / 妆发 / 身体参考等）。</summary>
    /// <returns>false 表示未登录、取消或解析失败，此时阻止提交。</returns>
    private async Task<bool> RefreshStyleShootReferenceForTaskAsync(System.Threading.CancellationToken ct)
    {
        // Returning true lets the submit go ahead: without style mode or a selection there is
        // nothing to refresh.
        if (!ViewModel.HasPhotoStyleReference || _styleShootSelection == null)
            return true;
        var style = _styleShootSelection;
        // A selection with neither a public nor a private part also passes through without any
        // network call.
        if (style.Public == null && style.Private == null)
            return true;

        // With no client, the method returns false and the submit is blocked.
        var client = CreateStyleShootClient();
        if (client == null)
        {
            App.ViewModel.StatusBar = "登录后可读取风格参考。";
            return false;
        }

        try
        {
            App.ViewModel.StatusBar = "正在准备本次风格参考…";
            // ResolveAsync may throw, and no fields are assigned until it returns, so a failure
            // leaves the previously prepared state intact.
            var prepared = await StyleShootPreparation.ResolveAsync(client, style, ct);
            _styleShootPrepared = prepared;
            _styleShootBackgroundPaths = prepared.EffectiveBackgroundPaths;
            _styleShootMakeupPath = prepared.MakeupPath;
            _styleShootMakeupDescription = prepared.MakeupDescription;
            _styleShootOriginalReferencePath = prepared.OriginalReferencePath;
            _styleShootHalfBodyHeroCrop = prepared.HalfBodyHeroCrop;
            _styleShootFullBodyPath = prepared.FullBodyReferencePath;
            _styleShootBodyReferencePath = prepared.BodyReferencePath;
            _styleShootBodyMetrics = prepared.BodyMetrics;
            _styleShootCaptureEvidencePath = prepared.CaptureEvidencePath;
            // A null list becomes an empty array so later code can enumerate it without a null
            // check.
            _styleShootActionEvidencePaths = prepared.ActionEvidencePaths ?? Array.Empty<string>();
            _styleShootSuggestedCapture = prepared.SuggestedCapture;
            _styleShootSuggestedHeadless = prepared.SuggestedHeadless;
            // The view model receives the single reference path as a one-element array, plus the
            // preview, the background label and path, and the effective backgrounds.
            ViewModel.SelectPhotoStyle(
                prepared.Reference,
                new[] { prepared.ReferencePath },
                prepared.PreviewPath,
                prepared.BackgroundLabel,
                prepared.BackgroundPath,
                prepared.EffectiveBackgroundPaths);
            // Identity mode 2 is not kept while a resolved style reference is applied; it falls
            // back to mode 0.
            if (ViewModel.ImageIdentityModeIndex == 2)
                ViewModel.ImageIdentityModeIndex = 0;
            RefreshPhotoGallery();
            // Passing false keeps the user's makeup choice unless makeup has just become
            // available.
            UpdateStyleMakeupChoice(false);
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation blocks the submit silently, without a status-bar message.
            return false;
        }
        catch (Exception ex)
        {
            // Other failures log the full exception, show only its message to the user and block
            // the submit.
            Services.Logger.Write($"拍照片页风格参考刷新失败：{ex}");
            App.ViewModel.StatusBar = "风格参考读取失败：" + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// 退出风格拍照模式，恢复正常拍照。
    /// </summary>
    private void OnExitPhotoStyle(object sender, RoutedEventArgs e)
    {
        // Nothing is cleared when neither the view model nor the page holds a style.
        if (!ViewModel.HasPhotoStyleReference && _styleShootSelection == null)
            return;

        ViewModel.ClearStyleReferenceImages();
        ViewModel.ActiveStyleShootSelection = null;
        _styleShootSelection = null;
        _styleShootPrepared = null;
        _styleShootBackgroundPaths = Array.Empty<string>();
        _styleShootMakeupPath = null;
        _styleShootMakeupDescription = null;
        // Makeup is set back to checked for the next style, but the box stays hidden until
        // UpdateStyleMakeupChoice shows it.
        _useStyleMakeup = true;
        _styleMakeupAvailable = false;
        UseStyleMakeupCheck.IsChecked = true;
        UseStyleMakeupCheck.Visibility = Visibility.Collapsed;
        _styleShootOriginalReferencePath = null;
        _styleShootHalfBodyHeroCrop = false;
        _styleShootFullBodyPath = null;
        _styleShootBodyReferencePath = null;
        _styleShootBodyMetrics = null;
        _styleShootCaptureEvidencePath = null;
        _styleShootActionEvidencePaths = Array.Empty<string>();
        _styleShootSuggestedCapture = null;
        _styleShootSuggestedHeadless = false;
        // The page's pre-submit hook is reassigned to BeforeComposerSubmitAsync when style mode
        // ends.
        ViewModel.BeforeImageSubmitAsync = BeforeComposerSubmitAsync;
        RefreshPhotoGallery();
        App.ViewModel.StatusBar = "已退出风格拍照，恢复正常拍照模式。";
    }

    /// <summary>
    /// 启动恢复后，若当前风格没有可用的预览封面，就先按风格 id 查私有风格封面，
    /// 查不到再从公共风格列表按 id / 来源 id / 名字匹配封面。
    /// 只改 VM 里供显示用的封面，不动真正使用的参考图。
    /// </summary>
    internal async Task RefreshRestoredStyleCoverAsync()
    {
        // This needs an active style reference and a non-null PhotoStyle to work on.
        if (!ViewModel.HasPhotoStyleReference
            || ViewModel.PhotoStyle is not { } style)
            return;

        // A preview that already exists on disk is kept and no network call is made.
        var cur = ViewModel.PhotoStylePreviewPath;
        if (!string.IsNullOrWhiteSpace(cur) && File.Exists(cur))
            return;

        var client = CreateStyleShootClient();
        if (client == null)
            return;

        // 同一个风格只试一次，避免反复重抓公共列表和封面。
        if (string.Equals(_restoredCoverAttempt, style.StyleId, StringComparison.OrdinalIgnoreCase))
            return;
        // The id is recorded before any network call, so a failed or timed-out attempt is not
        // repeated for the same style id; only a different id triggers a new try.
        _restoredCoverAttempt = style.StyleId;

        // 封面只用于显示：最多等 8 秒，异常全部兜住。
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(8));
        try
        {
            string? cover = null;

            // 先按 id 查私有风格封面；失败时继续走公共列表这条兜底。
            if (!style.IsPublic)
            {
                try
                {
                    // The private lookup uses the same 8-second token as the public fallback, so
                    // both share one overall time budget.
                    var fresh = await client.GetAsync(style.StyleId, timeout.Token);
                    // A cover is downloaded only when its Sha256 is non-empty.
                    if (fresh.Cover is { Sha256.Length: > 0 })
                        cover = await client.CoverAsync(fresh.StyleId, fresh.Cover, timeout.Token);
                }
                catch (OperationCanceledException)
                {
                    throw;           // 外层 timeout 到期 → 交给最外层 catch 安静结束
                }
                catch (Exception exPrivate)
                {
                    Services.Logger.Write("照片页：读取私有风格封面失败，尝试公共风格：" + exPrivate.Message);
                }
            }

            // The public list is used for public styles, and for private styles when the private
            // lookup produced no cover.
            if (string.IsNullOrWhiteSpace(cover))
            {
                // 兜底：公共风格列表里带着封面。按 id / 来源 id / 名字逐项对。
                var pubs = await client.PublicListAsync(timeout.Token);
                // This picks the first entry that is not withdrawn (WithdrawnAt == 0) and matches
                // on any of the four keys, so a style whose id matches nothing is still found when
                // its name equals an entry's DisplayTitle.
                var match = pubs.FirstOrDefault(p => p.WithdrawnAt == 0 && (
                    string.Equals(p.PublicId, style.StyleId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.SourceStyleId, style.StyleId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.DisplayTitle, style.Name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p.Name, style.Name, StringComparison.OrdinalIgnoreCase)));
                if (match?.Cover != null)
                    cover = await client.PublicCoverAsync(match, false, timeout.Token);
            }

            // A returned path is used only if the file really exists, otherwise the reference
            // image stays on display.
            if (string.IsNullOrWhiteSpace(cover) || !File.Exists(cover))
            {
                Services.Logger.Write("照片页：风格「" + style.Name + "」没有可用封面，沿用参考图显示。");
                return;
            }

            // Only the display preview changes; the reference paths used for generation are
            // untouched.
            ViewModel.SetPhotoStylePreview(cover);
            Services.Logger.Write("照片页：风格栏改为显示封面「" + style.Name + "」（封面只用于显示）。");
        }
        catch (OperationCanceledException)
        {
            // 超时是预期内的：别为一张不影响功能的封面拖慢整个页面。
            Services.Logger.Write("照片页：恢复风格封面超时，沿用参考图显示。");
        }
        catch (Exception ex)
        {
            Services.Logger.Write("照片页：恢复风格封面失败，沿用参考图显示：" + ex.Message);
        }
    }

    // ================= 原创短片 =================

    /// <summary>原创短片任务的视图模型。</summary>
    public ProductVideoViewModel ProductVideo { get; }

    /// <summary>云端端点：环境变量优先，其次本机配置，最后是默认地址。</summary>
    private static (string Base, string Token) ProductVideoEndpoint()
    {
        // The base URL comes from the environment variable, then the saved setting, then the
        // built-in default.
        var s = Services.Settings;
        var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
                      ?? s.CloudBaseUrl ?? "https://api.videocloud.example:18444/cloud";
        // 子账号 Token 优先，没有时用账号 Token。
        var token = string.IsNullOrWhiteSpace(s.CloudSubaccountToken)
            ? s.CloudAccountToken
            : s.CloudSubaccountToken;
        // ?? only skips null, so an environment variable set to an empty string wins over the
        // saved setting and is then replaced here by the default. A null token becomes "".
        return (string.IsNullOrWhiteSpace(baseUrl) ? "https://api.videocloud.example:18444/cloud" : baseUrl,
                token ?? "");
    }

    private async Task EnterProductVideoAsync()
    {
        // The flag is set before the first await, so a second entry during the restore does not
        // start another one. A failed restore is logged, and the rail is still loaded.
        if (!_productVideoRestored)
        {
            _productVideoRestored = true;
            try { await ProductVideo.RestoreAsync(); }
            catch (Exception ex) { Services.Logger.Write("原创短片恢复失败：" + ex); }
            await RefreshProductVideoRailAsync();
        }
        // The player and the polling are refreshed on every entry, not only the first.
        RefreshProductVideoPlayer();
        StartProductVideoPollingIfNeeded();
    }

    /// <summary>
    /// 拉取项目列表并合并进侧栏；失败只记日志。
    /// </summary>
    private async Task RefreshProductVideoRailAsync()
    {
        try
        {
            var list = await ProductVideo.ListProjectsAsync();
            // The fetched list is merged into the rail's existing sessions; failures are only
            // logged, leaving the rail as it was.
            ProductVideo.MergeProjects(list);
        }
        catch (Exception ex)
        {
            Services.Logger.Write("原创短片项目列表加载失败：" + ex.Message);
        }
    }

    private void StartProductVideoPollingIfNeeded()
    {
        // If no session needs polling, any running timer is stopped instead of started.
        if (!ProductVideo.AnySessionNeedsPolling) { StopProductVideoPolling(); return; }
        // The timer is created once and reused for later polling runs.
        _productVideoTimer ??= this.DispatcherQueue.CreateTimer();
        _productVideoTimer.Interval = TimeSpan.FromSeconds(5);
        // Removing the handler before adding it keeps exactly one subscription, however many times
        // this is called.
        _productVideoTimer.Tick -= OnProductVideoPollTick;
        _productVideoTimer.Tick += OnProductVideoPollTick;
        if (!_productVideoTimer.IsRunning)
            _productVideoTimer.Start();
    }

    private void StopProductVideoPolling()
    {
        if (_productVideoTimer?.IsRunning == true)
            _productVideoTimer.Stop();
    }

    private async void OnProductVideoPollTick(DispatcherQueueTimer sender, object args)
    {
        // Each tick checks again, because sessions may have finished since the last tick.
        if (!ProductVideo.AnySessionNeedsPolling) { StopProductVideoPolling(); return; }
        try { await ProductVideo.PollSessionsAsync(); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Services.Logger.Write("原创短片多项目轮询失败：" + ex.Message); }
        RefreshProductVideoPlayer();
        // Polling stops as soon as this poll leaves no session that needs it.
        if (!ProductVideo.AnySessionNeedsPolling) StopProductVideoPolling();
    }

    /// <summary>折叠 / 展开原创短片项目栏。</summary>
    private void OnToggleProductVideoRail(object sender, RoutedEventArgs e)
    {
        // A width above 60 counts as expanded; the rail toggles between 44 and 220, and the title
        // and list are hidden while it is narrow.
        var collapsing = ProductVideoRail.Width > 60;
        ProductVideoRail.Width = collapsing ? 44 : 220;
        ProductVideoRailToggle.Content = collapsing ? "›" : "‹";
        ToolTipService.SetToolTip(ProductVideoRailToggle, collapsing ? "展开项目栏" : "收起项目栏");
        ProductVideoRailTitle.Visibility = collapsing ? Visibility.Collapsed : Visibility.Visible;
        ProductVideoRailList.Visibility = collapsing ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnNewProductVideoSession(object sender, RoutedEventArgs e)
    {
        try
        {
            // The new draft becomes the player's context, and the workspace layout is queued to
            // resize for it.
            ProductVideo.CreateDraftSession();
            RefreshProductVideoPlayer();
            QueueWorkspaceResize();
        }
        catch (Exception ex)
        {
            Services.Logger.Write("原创短片新建项目失败：" + ex);
        }
    }

    private void OnProductVideoRailItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not ProductVideoSession session) return;
        // Ctrl- or Shift-clicks only change the multi-selection read by SelectedRailSessions; they
        // never switch the active session.
        if (IsControlDown() || IsShiftDown()) return;
        try
        {
            ProductVideo.ActivateSession(session);
            RefreshProductVideoPlayer();
        }
        catch (Exception ex) { Services.Logger.Write("原创短片切换项目失败：" + ex.Message); }
    }

    /// <summary>
    /// Key state is read for the current thread; the key counts as held only when the Down flag is
    /// set.
    /// </summary>
    private static bool IsControlDown()
        => InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Control)
            .HasFlag(CoreVirtualKeyStates.Down);

    private static bool IsShiftDown()
        => InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift)
            .HasFlag(CoreVirtualKeyStates.Down);

    /// <summary>
    /// Items in the selection that are not sessions are skipped.
    /// </summary>
    private List<ProductVideoSession> SelectedRailSessions()
        => ProductVideoRailList.SelectedItems.OfType<ProductVideoSession>().ToList();

    private void RefreshProductVideoPlayer()
    {
        // A local video file on disk takes precedence over the remote URL.
        var localPath = ProductVideo.CurrentLocalVideoPath;
        if (!string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath))
        {
            // When the same local path is already loaded (compared case-insensitively), the player
            // source is not rebuilt on each refresh.
            if (string.Equals(localPath, _productVideoPlayerUrl, StringComparison.OrdinalIgnoreCase)) return;
            _productVideoPlayerUrl = localPath;
            ProductVideoPlayer.Source = MediaSource.CreateFromUri(FileUri(localPath));
            return;
        }

        var videoUrl = ProductVideo.VideoUrl;
        if (string.IsNullOrWhiteSpace(videoUrl))
        {
            // With no video, the player is cleared only if something was loaded before.
            if (_productVideoPlayerUrl == null) return;
            _productVideoPlayerUrl = null;
            ProductVideoPlayer.Source = null;
            return;
        }
        // Remote URLs are compared case-sensitively, unlike local paths.
        if (string.Equals(videoUrl, _productVideoPlayerUrl, StringComparison.Ordinal)) return;
        // Relative URLs are resolved against the base with a trailing slash. For example, a base
        // ending in /cloud plus v/1.mp4 gives /cloud/v/1.mp4, while without the slash "cloud"
        // would be replaced. If parsing fails, the old source is kept.
        if (!Uri.TryCreate(new Uri(ProductVideoEndpoint().Base.TrimEnd('/') + "/"), videoUrl, out var uri)) return;
        _productVideoPlayerUrl = videoUrl;
        ProductVideoPlayer.Source = MediaSource.CreateFromUri(uri);
    }

    /// <summary>
    /// 双击用系统默认播放器打开本地成片。
    /// </summary>
    private void OnOpenProductVideoFile(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        var path = ProductVideo.CurrentLocalVideoPath;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
        OpenWithShell(path);
        // The event is marked handled only when a file was actually opened.
        e.Handled = true;
    }

    private void OnProductVideoIdentityChecked(object sender, RoutedEventArgs e)
    {
        // Each radio button carries its mode index as a string Tag; a Tag that does not parse
        // changes nothing.
        if (sender is RadioButton rb && rb.IsChecked == true
            && int.TryParse(rb.Tag as string, out var idx))
        {
            ProductVideo.IdentityModeIndex = idx;
        }
    }

    private async void OnPickProductVideoImage(object sender, RoutedEventArgs e)
    {
        // The lock check comes before the picker opens, so a locked project never shows a dialog
        // it cannot use.
        if (!EnsureProductVideoInputsEditable()) return;
        var paths = await FilePickerHelpers.PickImagesAsync(WindowHandle);
        if (paths.Count > 0)
            ProductVideo.AddProductImages(paths);
    }

    private async void OnPickProductVideoBackground(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        var paths = await FilePickerHelpers.PickImagesAsync(WindowHandle);
        // Only the first picked image becomes the background.
        if (paths.Count > 0) ProductVideo.SetBackground(paths[0]);
    }

    private void OnClearProductVideoBackground(object sender, RoutedEventArgs e)
        => ProductVideo.ClearBackground();

    /// <summary>从产品图集挑选产品图。</summary>
    private async void OnPickProductVideoCatalogImage(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        // The catalog picker is not opened when the view model reports no room for another product
        // image.
        if (!ProductVideo.CanAddProductImage)
        {
            await AppDialogs.ShowInfoAsync("产品图已满", "最多 4 张，请先移除不需要的图片。");
            return;
        }
        await PickCatalogImagesAsync(false, false, false, true);
    }

    private void OnRemoveProductVideoImage(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        if (sender is FrameworkElement fe && fe.Tag is string path)
            ProductVideo.RemoveProductImage(path);
    }

    private void OnClearProductVideoImage(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        ProductVideo.ClearProductImages();
    }

    private async void OnPickProductVideoMaterials(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        var picked = await FilePickerHelpers.PickProductVideoMaterialsCheckedAsync(WindowHandle);
        if (picked.Paths.Count > 0)
            ProductVideo.AddMaterials(picked.Paths);
        // Rejected files are reported first. Otherwise, if the material count reached two, the
        // user is told the limit was hit; for example, one existing file plus three picked
        // triggers this message.
        if (picked.Problems.Count > 0)
            await AppDialogs.ShowWarningAsync("部分资料没有加入", string.Join("\n", picked.Problems));
        else if (ProductVideo.MaterialPaths.Count >= 2 && picked.Paths.Count > 0)
            await AppDialogs.ShowInfoAsync("资料已满", "最多 2 份，多选的文件没有全部加入。");
    }

    private void OnRemoveProductVideoMaterial(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        if (sender is FrameworkElement fe && fe.Tag is string path)
            ProductVideo.RemoveMaterial(path);
    }

    private void OnClearProductVideoMaterials(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        ProductVideo.ClearMaterials();
    }

    private async void OnPickProductVideoIdentityPhoto(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        var path = await FilePickerHelpers.PickImageAsync(WindowHandle);
        if (string.IsNullOrWhiteSpace(path)) return;
        // 选了照片就切到参考人脸模式。
        ProductVideo.IdentityModeIndex = 1;
        ProductVideo.IdentityPhotoPath = path;
    }

    /// <summary>从模特库选择人物。</summary>
    private async void OnPickProductVideoLibraryIdentity(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        // The button is disabled while the library dialog is open so it cannot be opened twice.
        if (sender is Button pickBtn) pickBtn.IsEnabled = false;
        try
        {
        var picked = await ModelLibraryPage.PickIdentityAsync(XamlRoot, true);
        if (picked == null) return;
        // A chosen look image is used as the face and takes precedence over a model.
        if (picked.Look is { } look)
        {
            // 选的是妆造图，直接当参考人脸。
            ProductVideo.IdentityModeIndex = 1;
            ProductVideo.IdentityPhotoPath = look.Path;
            return;
        }
        if (picked.Model is not { } model) return;
        // A six-view pick is used as is; otherwise the face is resolved from the model, with no
        // cancellation.
        var face = (picked.SixView
            ? picked.Path
            : await ModelLibraryIdentity.ResolveForAppAsync(
                model, picked.Path, System.Threading.CancellationToken.None))!;
        ProductVideo.IdentityModeIndex = 1;
        ProductVideo.IdentityPhotoPath = face;
        }
        catch (Exception ex)
        {
            Services.Logger.Write("原创短片选择模特失败：" + ex.Message);
            await AppDialogs.ShowErrorAsync("选择模特失败", ex.Message);
        }
        finally
        {
            // 早退/异常都会走到这里，按钮统一复位。
            if (sender is Button b) b.IsEnabled = true;
        }
    }

    private void OnClearProductVideoIdentityPhoto(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        ProductVideo.IdentityPhotoPath = null;
    }

    private async void OnPickProductVideoReferenceVideo(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        var picked = await FilePickerHelpers.PickVideoCheckedAsync(WindowHandle);
        if (picked.Paths.Count > 0)
            ProductVideo.ReferenceVideoPath = picked.Paths[0];
        if (picked.Problems.Count > 0)
            await AppDialogs.ShowWarningAsync("参考视频没有加入", string.Join("\n", picked.Problems));
    }

    private void OnClearProductVideoReferenceVideo(object sender, RoutedEventArgs e)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        ProductVideo.ReferenceVideoPath = null;
    }

    /// <summary>项目创建后这些输入被冻结（重新生成会从头计费，输入必须和视频一致）。</summary>
    private bool EnsureProductVideoInputsEditable()
    {
        // Inputs stay editable until the view model reports them locked.
        if (!ProductVideo.InputsLocked) return true;
        // The dialog is not awaited; the caller gets false at once and drops the edit.
        _ = AppDialogs.ShowInfoAsync("项目已创建",
            "产品图、资料、人物和参考视频在项目创建后不能修改。要换输入请点「新建项目」，重新生成会从头计费。");
        return false;
    }

    /// <summary>原创短片模式下，拖进来的图片加入产品图栏。</summary>
    private void DropProductVideoImages(IReadOnlyList<string> files)
    {
        if (!EnsureProductVideoInputsEditable()) return;
        // When no file has an image extension, the status bar reports what was rejected and
        // nothing is added.
        var images = FilterByExtension(files, ImageExtensions);
        if (images.Count == 0)
        {
            App.ViewModel.StatusBar = Reject("产品图", "图片（jpg/png/bmp/webp）", files);
            return;
        }
        // ScreenDropped splits the images into accepted paths and a refusal note that is shown to
        // the user.
        var (accepted, refusal) = ScreenDropped(images);
        if (accepted.Count == 0)
        {
            App.ViewModel.StatusBar = "拖进来的图没有加进来 —— " + refusal;
            return;
        }
        // The before/after difference counts only images the view model actually kept; for
        // example, 3 before and 4 after gives "1 张（共 4/4 张）".
        var before = ProductVideo.ProductImages.Count;
        ProductVideo.AddProductImages(accepted);
        var added = ProductVideo.ProductImages.Count - before;
        App.ViewModel.StatusBar = added == 0
            ? "产品图最多 4 张，这次没有加入。"
            : $"已拖入 {added} 张产品图（共 {ProductVideo.ProductImages.Count}/4 张）。"
              + (string.IsNullOrWhiteSpace(refusal) ? "" : " " + refusal);
    }
}
