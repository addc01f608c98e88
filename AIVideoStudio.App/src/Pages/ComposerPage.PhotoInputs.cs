/*
 * Handles the composer page's photo inputs. It builds a narration timeline from long-video
 * segments, manages background references, picks batch and reference-batch folders, and works out
 * which reference image supplies a head identity for a shoot. Most handlers first check view-model
 * state, such as submitting, style reference or product mode, and report results through
 * App.ViewModel.StatusBar. Folder scans run off the UI thread with Task.Run, and their results are
 * then handed to the view model. The _ownVoiceOpen and _catalogPicking flags block re-entry and
 * are reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    /// <summary>
    /// Lays segments end to end in Index order, so each segment's start is the sum of the usable
    /// durations of the ones before it.
    /// </summary>
    private static List<LongVideoNarrationSegment> BuildLongVideoNarrationSegments(
        LongVideoWorkspaceViewModel project)
    {
        var segments = new List<LongVideoNarrationSegment>();
        var start = 0d;
        foreach (var item in project.Segments.OrderBy(item => item.Index))
        {
            // The planned length is kept when there is no output file, when probing throws, or
            // when the probe reports zero.
            var duration = item.GenerateSeconds;
            if (!string.IsNullOrWhiteSpace(item.GeneratedOutputPath) && File.Exists(item.GeneratedOutputPath))
            {
                // A probe failure is swallowed so that one unreadable file does not stop the list;
                // that segment then keeps GenerateSeconds.
                try
                {
                    var media = MediaProbe.Probe(item.GeneratedOutputPath);
                    if (media.DurationSeconds > 0) duration = media.DurationSeconds;
                }
                catch { }
            }
            // Clamps the trim start into [0, duration - 0.1] so at least 0.1 s remains. For
            // example, with duration 5 and EditStartSeconds 7, trimStart becomes 4.9.
            var trimStart = Math.Clamp(item.EditStartSeconds, 0, Math.Max(0, duration - 0.1));
            // An edit end that is not more than 0.1 s past the trim start counts as unset, and the
            // full duration is used; otherwise the end is capped at duration. For example, start
            // 1, end 3 and duration 5 give 2 s of usable length.
            var useableEnd = item.EditEndSeconds > trimStart + 0.1
                ? Math.Min(item.EditEndSeconds, duration)
                : duration;
            // The 0.05 floor keeps every length positive, so the starts strictly increase.
            var useableDuration = Math.Max(0.05, useableEnd - trimStart);
            // PlanPrompt is used when it is present; AnalyzedPrompt is used only when the plan
            // prompt is blank.
            segments.Add(new LongVideoNarrationSegment(
                item.Index, item.Look, start, start + useableDuration, useableDuration,
                string.IsNullOrWhiteSpace(item.PlanPrompt) ? item.AnalyzedPrompt : item.PlanPrompt));
            start += useableDuration;
        }
        return segments;
    }

    private async void OnPickMyAccessories(object sender, RoutedEventArgs e) => await PickMyAccessoriesAsync();

    /// <summary>
    /// 打开「我的音色」窗口；同一时间只开一个。
    /// </summary>
    private async void OnMyVoices(object sender, RoutedEventArgs e)
    {
        // 异步流里两个 await 之间随时可能又有人点它。
        if (_ownVoiceOpen) return;
        _ownVoiceOpen = true;
        // Errors are logged and not rethrown, because nothing awaits an async void handler.
        try { await ShowMyVoicesAsync(); }
        catch (Exception exception)
        {
            AIVideoStudio.App.Services.Logger.Write($"我的音色窗口：{exception.Message}");
        }
        finally { _ownVoiceOpen = false; }
    }

    /// <summary>
    /// Screening happens in two stages: ScreenImagePaths filters the picked files, then
    /// AppendPhotoBackgroundPathsDetailed adds them to the list and reports unreadable, duplicate
    /// and over-limit files.
    /// </summary>
    private async void OnPickPhotoBackground(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsSubmitting)
        {
            App.ViewModel.StatusBar = "任务正在提交，暂时不能修改背景参考。";
            return;
        }
        var picked = await FilePickerHelpers.PickImagesCheckedAsync(WindowHandle, false);
        var screening = ComposerViewModel.ScreenImagePaths(picked.Paths);
        var problems = DescribeProblems(picked.Problems, screening.ProblemText);
        if (screening.Accepted.Count == 0)
        {
            App.ViewModel.StatusBar = problems.Length > 0 ? "背景参考没有加进 —— " + problems : "没有选中任何图片。";
            return;
        }
        var appended = ViewModel.AppendPhotoBackgroundPathsDetailed(screening.Accepted);
        // The problem text is rebuilt so that files found unreadable while appending are reported
        // together with the earlier picker and screening problems.
        problems = DescribeProblems(picked.Problems, DescribeProblems(appended.Unreadable, screening.ProblemText));
        // When nothing was added and no problems were found, the status says the images are
        // already in the list.
        if (appended.Accepted == 0)
        {
            App.ViewModel.StatusBar = problems.Length > 0 ? "背景参考没有加进 —— " + problems : "这些背景图都已经在列表里了。";
            return;
        }
        // The message quotes an 8-image cap for this list whenever some files were dropped by the
        // limit.
        App.ViewModel.StatusBar = (appended.DroppedByLimit > 0
                ? ViewModel.DescribeImagePick($"已加 {appended.Accepted} 张背景参考，另外 {appended.DroppedByLimit} 张放不下（这一栏最多 8 张）。")
                : ViewModel.DescribeImagePick($"已加 {appended.Accepted} 张背景参考；本次会按拍摄张数轮换，原图不会修改。"))
            + AppendProblem(problems);
    }

    private void OnRemovePhotoBackground(object sender, RoutedEventArgs e)
    {
        // Tag carries the bound LocalImageItem; any other sender is ignored.
        if (sender is not FrameworkElement element || element.Tag is not LocalImageItem item) return;
        ViewModel.RemovePhotoBackground(item);
        App.ViewModel.StatusBar = "已移除一张背景参考。";
    }

    private void OnClearPhotoBackground(object sender, RoutedEventArgs e)
    {
        ViewModel.ClearPhotoBackgrounds();
        App.ViewModel.StatusBar = "已清除背景参考；本次会跟随摄影参考/风格背景。";
    }

    private void OnSelectPhotoBackground(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.Tag is not LocalImageItem item) return;
        // The placeholder tile works as an add button and reuses the pick flow, including its
        // submission check.
        if (item.IsAddPlaceholder)
        {
            OnPickPhotoBackground(sender, e);
            return;
        }
        // A real item is opened with the shell only if its file still exists.
        if (!string.IsNullOrWhiteSpace(item.Path) && File.Exists(item.Path))
            OpenWithShell(item.Path);
    }

    /// <summary>
    /// Precedence: explicit backgrounds come first; with no style reference the result is empty;
    /// otherwise the style's own backgrounds are used, then _styleShootBackgroundPaths.
    /// </summary>
    private IReadOnlyList<string> EffectivePhotoBackgroundsForSubmit()
    {
        if (ViewModel.PhotoBackgroundPaths.Count > 0) return ViewModel.PhotoBackgroundPaths;
        if (!ViewModel.HasPhotoStyleReference) return Array.Empty<string>();
        return ViewModel.PhotoStyleBackgroundPaths.Count > 0
            ? ViewModel.PhotoStyleBackgroundPaths
            : _styleShootBackgroundPaths;
    }

    /// <summary>
    /// Allowed only outside image-director mode, when no library action matches and no fixed action
    /// id is non-blank.
    /// </summary>
    private bool CanUseReferenceBatchClientShoot =>
        !ViewModel.UseImageDirectorMode
        && ViewModel.CaptureLibraryActionMatchCount() == 0
        && !ViewModel.CaptureFixedActions().Any(id => !string.IsNullOrWhiteSpace(id));

    /// <summary>
    /// Returns null when no outfit identity image is found. If the face crop (cached under
    /// cache/photo-identity) fails, strict mode returns null so the caller moves on to
    /// head-visibility checks; otherwise the whole identity image is returned.
    /// </summary>
    private string ReferenceFaceIdentity(IReadOnlyList<string> references, bool strictIdentity = false)
    {
        var identity = ModelPhotoBatchSettings.FindOutfitIdentity(references);
        if (identity == null) return null;
        var face = HeadCrop.DeriveFaceOnly(identity,
            Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity"),
            Services.Logger.Write, null);
        if (face != null) return face;
        if (strictIdentity)
        {
            Services.Logger.Write("参考图批量 V2：参考图裁脸失败，不再用整图兜底，转头部可见性判定。");
            return null;
        }
        return identity;
    }

    /// <summary>
    /// Walks the references in order and returns the first usable head image. The bool is true when
    /// the face may be covered or the head came from a fallback crop instead of
    /// resolved.IdentityPath.
    /// </summary>
    private async Task<(string, bool)> ResolveReferenceHeadAsync(
        IReadOnlyList<string> references, string jobId, CancellationToken cancellationToken,
        string context = "参考图批量", bool strictIdentity = false)
    {
        // Keeps only existing files, deduplicated case-insensitively, with the first occurrence
        // kept in place.
        var candidates = references.Where(File.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if (candidates.Length == 0) return (null, false);

        // Work folders are separated per job id and per reference, named ref-1, ref-2 and so on.
        var workRoot = Path.Combine(AppPaths.RootDirectory, "cache", "photo-identity-head", jobId);
        Directory.CreateDirectory(workRoot);
        var author = FastPhotoAuthor.Create(Services.HttpClient, () => Services.Settings,
            Services.Logger.Write, Path.Combine(workRoot, "author"));
        string failedFallback = null;
        for (var i = 0; i < candidates.Length; i++)
        {
            var reference = candidates[i];
            var index = i + 1;
            var work = Path.Combine(workRoot, "ref-" + index);
            Directory.CreateDirectory(work);
            PhotoHeadVisibility.ResolvedIdentity resolved;
            try
            {
                resolved = await PhotoHeadVisibility.ResolveAsync(reference, reference, work, index, author,
                    Services.Logger.Write, cancellationToken, !strictIdentity);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception exception)
            {
                Services.Logger.Write($"{context}：第 {index} 张参考图头部判定异常，继续看下一张：{exception.Message}");
                // ??= keeps the fallback from the earliest failed reference.
                failedFallback ??= HeadFallback(reference, work, index, strictIdentity);
                continue;
            }

            if (!resolved.Headless)
            {
                var head = !string.IsNullOrWhiteSpace(resolved.IdentityPath)
                    ? resolved.IdentityPath
                    : HeadFallback(reference, work, index, strictIdentity);
                if (string.IsNullOrWhiteSpace(head))
                {
                    Services.Logger.Write($"{context}：第 {index} 张参考图有可见头部，但 V2 严格模式没有可用头部裁片，继续看下一张（{resolved.Decision}）。");
                }
                else
                {
                    Services.Logger.Write($"{context}：第 {index} 张人脸检测未通过，但参考图仍有可见头部，使用参考图头部作为身份（{resolved.Decision}）。");
                    // Returns on the first reference with a visible head and a non-blank crop;
                    // later references are not checked.
                    return (head, resolved.FaceMayBeCovered || string.IsNullOrWhiteSpace(resolved.IdentityPath));
                }
            }
            else if (resolved.Decision == "visibility-unknown")
            {
                // An inconclusive check is treated like an exception and contributes a fallback;
                // other headless decisions are skipped without one.
                Services.Logger.Write($"{context}：第 {index} 张头部判定失败，继续看下一张。");
                failedFallback ??= HeadFallback(reference, work, index, strictIdentity);
            }
            else
            {
                Services.Logger.Write($"{context}：第 {index} 张视觉判定没有可见头部，继续看下一张。");
            }
        }

        // A fallback from an inconclusive check wins over shooting headless and is flagged true.
        // In strict mode HeadFallback can return null, so this may stay null.
        if (failedFallback != null)
        {
            Services.Logger.Write(context + "：所有参考图都没有可用人脸且头部判定失败，按有头处理，使用第一张参考图头部作为身份。");
            return (failedFallback, true);
        }
        // Both remaining branches return (null, false); only the log line differs.
        if (strictIdentity)
        {
            Services.Logger.Write(context + "：V2 严格模式没有找到可用头部裁片，按无头拍摄（不会回退整张参考图）。");
            return (null, false);
        }
        Services.Logger.Write(context + "：视觉判定所有参考图都没有可见头部，按无头拍摄。");
        return (null, false);
    }

    /// <summary>
    /// Crops the head from the reference. If the crop is null or throws, strict mode gets null and
    /// non-strict mode gets the whole reference path.
    /// </summary>
    private static string HeadFallback(string reference, string work, int index, bool strictIdentity = false)
    {
        try
        {
            var head = PhotoHeadVisibility.CropHead(reference, work, null, index);
            if (head != null) return head;
        }
        catch { }
        return strictIdentity ? null : reference;
    }

    private async void OnPickPhotoDirectory(object sender, RoutedEventArgs args)
    {
        // Ignored while a pick is already running or while submission locks the inputs.
        if (_catalogPicking || IsComposerInputLockedBySubmission) return;
        _catalogPicking = true;
        // The account token is captured before any await; if it changes during the scan, the
        // result is discarded.
        var account = Services.Settings.CloudAccountToken;
        var preparationStarted = false;
        try
        {
            var directory = await FilePickerHelpers.PickFolderAsync(WindowHandle);
            if (directory == null) return;
            // Product-photo mode scans flat images; otherwise the error text expects one subfolder
            // per item.
            var flat = ViewModel.IsProductPhoto;
            ViewModel.BeginPhotoBatchCatalogPreparation(0);
            // Set only after Begin so that finally calls EndPhotoBatchCatalogPreparation only when
            // preparation actually started.
            preparationStarted = true;
            App.ViewModel.StatusBar = "正在扫描批量目录…";
            // Yields once so the UI can show the scanning status before the background scan
            // begins.
            await Task.Yield();
            var units = await Task.Run(() => PhotoBatchDirectory.Scan(directory, flat));
            // Results are also dropped if the page has been unloaded in the meantime.
            if (account != Services.Settings.CloudAccountToken || !IsLoaded) return;
            // An empty scan throws so that the catch reports it on the status bar, and finally
            // still ends preparation.
            if (units.Count == 0)
                throw new InvalidOperationException(flat
                    ? "目录中没有图片，请把平铺图放在该目录内。"
                    : "目录中没有子目录，请按每款一个子目录整理服装参考。");
            ViewModel.AdvancePhotoBatchCatalogPreparation(0, units.Count, $"已发现 {units.Count} 个任务，正在加载列表…");
            ViewModel.SetPhotoBatch(units);
            App.ViewModel.StatusBar = $"已列出 {units.Count} 个批量任务，请勾选需要生成的内容。";
        }
        catch (Exception exception)
        {
            App.ViewModel.StatusBar = "目录选择失败：" + exception.Message;
        }
        finally
        {
            if (preparationStarted) ViewModel.EndPhotoBatchCatalogPreparation();
            _catalogPicking = false;
        }
    }

    private void OnShowPhotoReferenceSourceMenu(object sender, RoutedEventArgs args)
    {
        if (ViewModel.HasAnyBuyerShowPhotoBatch)
        {
            App.ViewModel.StatusBar = "当前已引入买家秀照片批次，请先移除批次再添加摄影参考。";
            return;
        }
        // The folder item is found by its text prefix, so renaming that menu item would stop it
        // being enabled or disabled here.
        if (sender is not FrameworkElement anchor || Resources["PhotoReferenceSourceMenu"] is not MenuFlyout menu) return;
        foreach (var item in menu.Items.OfType<MenuFlyoutItem>())
        {
            if (item.Text.StartsWith("选择目录", StringComparison.Ordinal))
                item.IsEnabled = ViewModel.ReferenceBatchReplicateAvailable;
        }
        menu.ShowAt(anchor);
    }

    private async void OnPickReferenceDirectory(object sender, RoutedEventArgs args)
    {
        if (ViewModel.HasPhotoStyleReference)
        {
            App.ViewModel.StatusBar = "引用风格时不能使用参考图目录批量，请先退出风格拍照。";
            return;
        }
        if (ViewModel.IsProductPhoto)
        {
            App.ViewModel.StatusBar = "商品图模式不支持参考图目录批量，请切回单人照模式。";
            return;
        }
        if (ViewModel.IsSubmitting) return;
        try
        {
            var directory = await FilePickerHelpers.PickFolderAsync(WindowHandle);
            if (directory == null) return;
            // Scans flat and keeps only the first path of each unit, skipping blank ones.
            var units = await Task.Run(() => PhotoBatchDirectory.Scan(directory, true));
            var paths = units
                .Select(unit => unit.Paths.FirstOrDefault())
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .ToArray();
            if (paths.Length == 0) throw new InvalidOperationException("目录中没有图片。");
            ViewModel.SetReferenceBatch(paths);
            App.ViewModel.StatusBar = $"已选择 {paths.Length} 张参考图，进入参考图批量模式。";
        }
        catch (Exception exception)
        {
            App.ViewModel.StatusBar = "参考图目录选择失败：" + exception.Message;
        }
    }

    private void OnClearReferenceBatch(object sender, RoutedEventArgs args) => ViewModel.ClearReferenceBatch();

    private void OnSelectAllReferenceBatch(object sender, RoutedEventArgs args) => ViewModel.SelectAllReferenceBatch(true);

    private void OnClearReferenceBatchSelection(object sender, RoutedEventArgs args) => ViewModel.SelectAllReferenceBatch(false);

    private void OnReferenceBatchItemToggled(object sender, RoutedEventArgs args)
    {
        if (sender is not CheckBox box || box.Tag is not ReferenceBatchItem item) return;
        if (ViewModel.IsSubmitting)
        {
            // While submitting, the checkbox is reverted to the item's state, so the selection
            // cannot change mid-submit.
            box.IsChecked = item.IsSelected;
            return;
        }
        item.IsSelected = box.IsChecked == true;
    }

    private void OnReferenceBatchVariationsLostFocus(object sender, RoutedEventArgs args)
    {
        // On losing focus the text is replaced with the view model's current value, so input not
        // taken into ReferenceBatchVariations is reverted.
        if (sender is TextBox box)
            box.Text = ViewModel.ReferenceBatchVariations.ToString();
    }

    private void OnSelectAllPhotoBatch(object sender, RoutedEventArgs args) => ViewModel.SelectAllPhotoBatch(true);

    private void OnClearPhotoBatchSelection(object sender, RoutedEventArgs args) => ViewModel.SelectAllPhotoBatch(false);

    private void OnExitPhotoBatch(object sender, RoutedEventArgs args) => ViewModel.ClearPhotoBatch();

    private void OnRestartPhotoBatch(object sender, RoutedEventArgs args) => ViewModel.RestartPhotoBatch();
}
