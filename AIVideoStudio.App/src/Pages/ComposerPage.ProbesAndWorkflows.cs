/*
 * Runs test-only UI probes on the composer page and handles its video workflow buttons. The
 * identity probe drives the view model through three rounds: single keep, single cancel and batch
 * keep. For each round it finds the identity dialog among open popups, records its texts and a
 * PNG, and presses its link through UI automation, then writes everything to an evidence file. The
 * scene probe applies a sample scene edit, snapshots the dialog and footer, then clears the edit
 * and records the badge state and images. The workflow handlers share the `_videoWorkflowOpen`
 * flag to refuse re-entry, and they consume `_releaseFeatureMode` once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SkiaSharp;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
    /// <summary>
    /// Returns at once unless `VideoIdentityProbeEnabled`. Once past that gate, `evidence.json` is
    /// written after the try/catch, so a failed round still leaves a file, with the exception text
    /// under "error".
    /// </summary>
    private async Task CaptureVideoIdentityProbeAsync()
    {
        if (!VideoIdentityProbeEnabled)
        {
            return;
        }
        Services.Logger.Write("出镜人物弹窗探针：页面已触发。");
        var directory = Path.Combine(AppPaths.RootDirectory, "video-identity-probe");
        Directory.CreateDirectory(directory);
        // Collects one entry per round. "detector" holds the runtime type name of
        // `HeadCrop.Faces`, or "none" when it is null.
        var evidence = new Dictionary<string, object>
        {
            ["test_only"] = true,
            ["detector"] = HeadCrop.Faces?.GetType().Name ?? "none",
        };
        try
        {
            Services.Logger.Write("出镜人物弹窗探针：开始。");
            // 启动阶段可能已有其他弹窗，先把它们关掉。
            await Task.Delay(1500);
            await CloseOtherVideoIdentityProbeDialogsAsync();
            // Each round starts from video mode with presentation and identity index 0.
            ViewModel.IsImageMode = false;
            ViewModel.VideoPresentationIndex = 0;
            ViewModel.VideoIdentityIndex = 0;
            var flat = Path.Combine(directory, "flat-lay.png");
            // Writes a 900x1200 solid-colour PNG and uses it as the image input, so the probe
            // needs no real photo. The bitmap and encoded data are disposed before the path
            // reaches the view model.
            using (var bitmap = new SKBitmap(900, 1200, false))
            {
                bitmap.Erase(new SKColor(214, 205, 196));
                using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                File.WriteAllBytes(flat, png.ToArray());
            }
            ViewModel.SetImagePath(flat);

            // ---- 单条：保留 ----
            var single = ViewModel.EnsureVideoIdentityForSubmitAsync();
            var dialog = await WaitVideoIdentityDialogAsync(single);
            if (dialog is null)
            {
                throw new InvalidOperationException("单条的弹窗没有弹出来：" + ViewModel.SubmitError);
            }
            evidence["single_texts"] = DialogTexts(dialog);
            await SaveElementPngAsync(dialog, Path.Combine(directory, "single.png"));
            // Presses the dialog's first hyperlink, then waits up to 10 s for the task. If it has
            // not completed, `WaitAsync` throws `TimeoutException`, which falls through to the
            // catch.
            InvokeVideoIdentityProbe(FirstDescendant<HyperlinkButton>(dialog));
            evidence["single_keep"] = new
            {
                cleaned = await single.WaitAsync(TimeSpan.FromSeconds(10)),
                index = ViewModel.VideoIdentityIndex,
            };
            // Resets the index, since the keep round may have changed it, so the cancel round
            // starts from 0.
            ViewModel.VideoIdentityIndex = 0;

            // ---- 单条：取消 ----
            single = ViewModel.EnsureVideoIdentityForSubmitAsync();
            dialog = await WaitVideoIdentityDialogAsync(single);
            if (dialog is null)
            {
                throw new InvalidOperationException("取消这一轮的弹窗没有弹出来：" + ViewModel.SubmitError);
            }
            // `Hide` closes the dialog without pressing any button; the recorded notice and index
            // show how the view model handles that.
            dialog.Hide();
            evidence["single_cancel"] = new
            {
                cleaned = await single.WaitAsync(TimeSpan.FromSeconds(10)),
                notice = ViewModel.SubmitNotice,
                index = ViewModel.VideoIdentityIndex,
            };

            // ---- 批量：保留 ----
            var plan = SingleVideoBatchPlanner.Create(new[]
            {
                new PhotoBatchUnit("米白针织套装", new[] { flat }),
                new PhotoBatchUnit("黑色阔腿裤", new[] { flat }),
            }, new[] { "a.mp4", "b.mp4" });
            // The plan holds two units sharing the same flat image, plus two video names. The
            // evidence checks `KeepsVideoPerson` and `AppearanceFor` separately for `plan[0]` and
            // `plan[1]`.
            var batch = ViewModel.ResolveVideoBatchIdentityAsync(plan);
            dialog = await WaitVideoIdentityDialogAsync(batch);
            if (dialog is null)
            {
                throw new InvalidOperationException("批量的弹窗没有弹出来：" + ViewModel.SubmitError);
            }
            evidence["batch_texts"] = DialogTexts(dialog);
            await SaveElementPngAsync(dialog, Path.Combine(directory, "batch.png"));
            InvokeVideoIdentityProbe(FirstDescendant<HyperlinkButton>(dialog));
            // The resolved identity is disposable and is disposed right after it is read. A null
            // result is recorded as the string "null".
            using (var identity = await batch.WaitAsync(TimeSpan.FromSeconds(10)))
            {
                evidence["batch_keep"] = identity is null
                    ? "null"
                    : new
                    {
                        first = identity.KeepsVideoPerson(plan[0]),
                        second = identity.KeepsVideoPerson(plan[1]),
                        first_appearance = identity.AppearanceFor(plan[0]),
                        second_appearance = identity.AppearanceFor(plan[1]),
                    };
            }
            Services.Logger.Write("出镜人物弹窗探针：完成。");
        }
        catch (Exception exception)
        {
            evidence["error"] = exception.ToString();
            Services.Logger.Write("出镜人物弹窗探针失败：" + exception);
        }
        await File.WriteAllTextAsync(
            Path.Combine(directory, "evidence.json"),
            JsonSerializer.Serialize(evidence));
    }

    private IEnumerable<ContentDialog> OpenVideoIdentityProbeDialogs()
    {
        // Gathers dialogs from every popup open under this page's `XamlRoot`. A popup whose child
        // is itself a `ContentDialog` yields just that dialog; otherwise the child's subtree is
        // searched, and a popup with no child yields nothing. The result is lazy, so each
        // enumeration reads the current popups.
        return VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot).SelectMany(
            popup => popup.Child is ContentDialog direct
                ? new[] { direct }
                : popup.Child is { } child
                    ? Descendants<ContentDialog>(child)
                    : Enumerable.Empty<ContentDialog>());
    }

    private async Task CloseOtherVideoIdentityProbeDialogsAsync()
    {
        // Makes up to 20 sweeps 500 ms apart, each hiding every dialog whose `Title`, read as a
        // string, differs from `VideoIdentityDialogTitle`. A non-string title reads as null and so
        // is hidden too. The method returns as soon as a sweep finds nothing, and after the last
        // attempt it returns silently even if dialogs remain.
        for (var attempt = 0; attempt < 20; attempt++)
        {
            var dialogs = OpenVideoIdentityProbeDialogs()
                .Where(dialog => dialog.Title as string != VideoIdentityDialogTitle)
                .ToArray();
            if (dialogs.Length == 0)
            {
                return;
            }
            foreach (var dialog in dialogs)
            {
                dialog.Hide();
            }
            await Task.Delay(500);
        }
    }

    private async Task<ContentDialog?> WaitVideoIdentityDialogAsync(Task pending)
    {
        // Polls every 100 ms for up to 150 attempts. The open dialog is checked before
        // `pending.IsCompleted`, so a dialog still showing when the task finishes is returned
        // rather than null.
        for (var attempt = 0; attempt < 150; attempt++)
        {
            var open = OpenVideoIdentityProbeDialogs().FirstOrDefault(
                dialog => dialog.Title as string == VideoIdentityDialogTitle);
            if (open is not null)
            {
                // 等入场动画结束后的稳态
                await Task.Delay(600);
                return open;
            }
            if (pending.IsCompleted)
            {
                return null;
            }
            await Task.Delay(100);
        }
        // Reached only after every attempt passes with no dialog while the task is still running.
        return null;
    }

    /// <summary>
    /// The `TextBlock` texts are joined with newlines, and a null `Text` becomes "" so it still
    /// takes its own line.
    /// </summary>
    private static object DialogTexts(ContentDialog dialog) => new
    {
        title = dialog.Title,
        primary = dialog.PrimaryButtonText,
        secondary = dialog.SecondaryButtonText,
        close = dialog.CloseButtonText,
        link = FirstDescendant<HyperlinkButton>(dialog)?.Content?.ToString(),
        texts = string.Join(
            "\n",
            Descendants<TextBlock>(dialog).Select(text => text.Text ?? "")),
    };

    /// <summary>
    /// Goes through the automation peer, so the button raises its click as a user press would,
    /// without pointer input.
    /// </summary>
    private static void InvokeVideoIdentityProbe(HyperlinkButton link)
    {
        ((IInvokeProvider)new HyperlinkButtonAutomationPeer(link)).Invoke();
    }

    private static T? FirstDescendant<T>(DependencyObject root) where T : DependencyObject =>
        Descendants<T>(root).FirstOrDefault();

    /// <summary>
    /// Walks the tree lazily and depth-first, visiting each node before its children, and excludes
    /// the root. A match is still searched inside, so nested matches are also yielded.
    /// </summary>
    private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
    {
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);
            if (child is T match)
            {
                yield return match;
            }
            foreach (var descendant in Descendants<T>(child))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// Returns "" for a non-object or a missing key. Otherwise `JsonElement.ToString` gives the
    /// plain value of a JSON string and the raw JSON text for any other kind.
    /// </summary>
    private static string WorkflowText(JsonElement value, string key)
    {
        if (value.ValueKind != JsonValueKind.Object || !value.TryGetProperty(key, out var field))
        {
            return "";
        }
        return field.ToString();
    }

    /// <summary>
    /// On failure it returns `default`, whose `ValueKind` is Undefined, so chained lookups stay
    /// safe. For example, `WorkflowText(WorkflowField(x, "a"), "b")` yields "" when "a" is absent.
    /// </summary>
    private static JsonElement WorkflowField(JsonElement value, string key)
    {
        if (value.ValueKind != JsonValueKind.Object || !value.TryGetProperty(key, out var field))
        {
            return default;
        }
        return field;
    }

    /// <summary>
    /// Maps state codes to display labels, with several codes sharing one label. An unknown code is
    /// shown unchanged.
    /// </summary>
    private static string WorkflowState(string state) => state switch
    {
        "draft" => "准备素材",
        "preview" or "approved" => "建议已就绪",
        "pending" => "等待结果",
        "running" or "analyzing" => "正在分析素材",
        "not_started" => "未开始",
        "submitting" => "正在提交",
        "polling" or "pending_video" => "视频制作中",
        "result_unknown" => "正在核对提交结果",
        "analysis_unknown" => "分析结果需要核对",
        "audio_pending" => "正在准备讲解音频",
        "blocked" => "暂不可用",
        "succeeded" or "video_succeeded" => "已完成",
        "analysis_failed" or "failed" or "video_failed" => "未完成",
        "cancelled" => "已取消",
        "adjustment_required" => "旁白需要调整",
        _ => state,
    };

    /// <summary>
    /// The flag rejects a second click while the window is opening or open, and the finally block
    /// clears it again. Errors go to `SubmitNotice` and the log, so nothing escapes this async void
    /// handler.
    /// </summary>
    private async void OnTalkingWorkflow(object sender, RoutedEventArgs e)
    {
        if (_videoWorkflowOpen)
        {
            return;
        }
        _videoWorkflowOpen = true;
        try
        {
            ViewModel.EnsureSingleVideoConfigurationAllowed();
            if (_releaseFeatureTip is not null)
            {
                _releaseFeatureTip.IsOpen = false;
            }
            // Any pending release-feature mode is discarded here, because this path does not use
            // it.
            _releaseFeatureMode = null;
            await GenerateTalkingReplica();
        }
        catch (Exception ex)
        {
            ViewModel.SubmitNotice = ex.Message;
            Services.Logger.Write($"复刻讲解窗口打开失败：{ex}");
        }
        finally
        {
            _videoWorkflowOpen = false;
        }
    }

    private async void OnVideoWorkflow(object sender, RoutedEventArgs e)
    {
        if (_videoWorkflowOpen)
        {
            return;
        }
        _videoWorkflowOpen = true;
        try
        {
            ViewModel.EnsureSingleVideoConfigurationAllowed();
            // Without a valid reference video it sets a notice and opens the picker. If the video
            // is still invalid afterwards, it returns, and the finally block clears the flag.
            if (!ViewModel.Video.IsValid)
            {
                ViewModel.SubmitNotice = "请先选择参考视频，再打开「原创拍新片」。";
                await PickSingleReferenceVideoAsync();
                if (!ViewModel.Video.IsValid)
                {
                    return;
                }
            }
            if (_releaseFeatureTip is not null)
            {
                _releaseFeatureTip.IsOpen = false;
            }
            // A pending release-feature mode takes precedence over `VideoRerunWorkflowMode` and is
            // cleared, so it applies to this opening only.
            var initialMode = _releaseFeatureMode ?? ViewModel.VideoRerunWorkflowMode;
            _releaseFeatureMode = null;
            await ShowVideoSceneOptionsAsync(initialMode);
        }
        catch (Exception ex)
        {
            ViewModel.SubmitNotice = ex.Message;
            Services.Logger.Write($"原创拍新片窗口打开失败：{ex}");
        }
        finally
        {
            _videoWorkflowOpen = false;
        }
    }

    /// <summary>
    /// Requires both the probe flag set to exactly "1" and a non-blank data root.
    /// </summary>
    private static bool OriginalWorkflowProbeEnabled =>
        Environment.GetEnvironmentVariable("AIVIDEO_ORIGINAL_WORKFLOW_PROBE") == "1"
        && !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_DATA_ROOT"));

    /// <summary>
    /// Like `Descendants`, but yields every element of any type in the same order, root excluded.
    /// </summary>
    private static IEnumerable<DependencyObject> WorkflowElements(DependencyObject root)
    {
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);
            yield return child;
            foreach (var descendant in WorkflowElements(child))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// Runs only when both the original-workflow probe and the scene probe variable are on.
    /// Whatever happens, the dialog is hidden in the finally block. A failure writes `error.txt` in
    /// place of the evidence file.
    /// </summary>
    private async Task CaptureSceneReadOnlyProbeAsync(ContentDialog dialog, FrameworkElement surface)
    {
        if (!OriginalWorkflowProbeEnabled
            || Environment.GetEnvironmentVariable("AIVIDEO_SCENE_READONLY_PROBE") != "1")
        {
            return;
        }
        var directory = Path.Combine(AppPaths.RootDirectory, "scene-readonly-probe");
        Directory.CreateDirectory(directory);
        try
        {
            await Task.Delay(700);
            ViewModel.TaskKind = JobTaskKind.Video;
            // The badge is read before the sample edit is applied, so the evidence can compare the
            // states before, after confirming and after clearing.
            var badgeBefore = ViewModel.HasOriginalBadge;
            if (ViewModel.Video.IsValid)
            {
                // The sample edit is applied only when a valid video is loaded, since its hash is
                // computed from `Video.Path`.
                ViewModel.ApplySceneEdit(new VideoSceneEdit
                {
                    Mode = "background",
                    Title = "商场中庭（离线界面样例）",
                    OriginalScene = "地铁扶梯",
                    TargetScene = "商场中庭",
                    Adaptation = "保留扶梯坡度、扶手与原片接触关系，匹配商场光线。",
                    VideoHash = VideoSceneEdit.Hash(ViewModel.Video.Path),
                });
            }
            // Forces layout and waits briefly so the captured PNGs reflect the applied edit.
            surface.UpdateLayout();
            await Task.Delay(300);
            await SaveAsync(surface, "dialog.png");
            await SaveAsync(VideoFooterActions, "confirmed-footer.png");
            var badgeConfirmed = ViewModel.HasOriginalBadge;
            var badgeText = ViewModel.OriginalBadgeText;
            // Keeps the captions of buttons whose text contains either of the two edit words.
            // Buttons with non-string content map to "" and are dropped.
            var editButtons = WorkflowElements(surface)
                .OfType<Button>()
                .Select(button => button.Content as string ?? "")
                .Where(text => text.Contains("添加") || text.Contains("更换"))
                .ToArray();
            // The edit is cleared before serializing, so `badge_after_clear` reads the cleared
            // state.
            ViewModel.ClearSceneEdit();
            await File.WriteAllTextAsync(
                Path.Combine(directory, "evidence.json"),
                JsonSerializer.Serialize(new
                {
                    test_only = true,
                    offline = true,
                    badge_before = badgeBefore,
                    badge_confirmed = badgeConfirmed,
                    badge_text = badgeText,
                    badge_after_clear = ViewModel.HasOriginalBadge,
                    edit_buttons = editButtons,
                    image_count = ViewModel.AllImagePaths.Count,
                    video_valid = ViewModel.Video.IsValid,
                    width = surface.ActualWidth,
                    height = surface.ActualHeight,
                    images = WorkflowElements(surface)
                        .OfType<Image>()
                        .Select(image => new
                        {
                            name = image.Name,
                            loaded = image.IsLoaded,
                            has_source = image.Source is not null,
                            width = image.ActualWidth,
                            height = image.ActualHeight,
                            path = AsyncImage.GetPath(image),
                            max_edge = AsyncImage.GetMaxEdge(image),
                        })
                        .ToArray(),
                }));
        }
        catch (Exception exception)
        {
            await File.WriteAllTextAsync(Path.Combine(directory, "error.txt"), exception.ToString());
        }
        finally
        {
            dialog.Hide();
        }

        // Saves each capture into the probe's own directory.
        Task SaveAsync(FrameworkElement element, string name) =>
            SaveElementPngAsync(element, Path.Combine(directory, name));
    }

    private event Action? WhiteModelJobChanged;

    /// <summary>
    /// Each pick handler opens the white-model manager for slot 1, 2 or 3; the matching clear
    /// handler below clears that same slot.
    /// </summary>
    private async void OnPickFixedAction1(object sender, RoutedEventArgs e)
        => await ShowWhiteModelManagerAsync(1);

    private async void OnPickFixedAction2(object sender, RoutedEventArgs e)
        => await ShowWhiteModelManagerAsync(2);

    private async void OnPickFixedAction3(object sender, RoutedEventArgs e)
        => await ShowWhiteModelManagerAsync(3);

    private void OnClearFixedAction1(object sender, RoutedEventArgs e) => ViewModel.ClearImageFixedAction(1);
    private void OnClearFixedAction2(object sender, RoutedEventArgs e) => ViewModel.ClearImageFixedAction(2);
    private void OnClearFixedAction3(object sender, RoutedEventArgs e) => ViewModel.ClearImageFixedAction(3);
}
