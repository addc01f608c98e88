/*
 * Builds the style detail page's analysis panels and runs the batch job that extracts a background
 * from each source photo of a style. RunBackgroundJobAsync works through a BackgroundJobState item
 * by item: it generates an image, prepares it as a plate, uploads it and deletes the local files.
 * It reports progress only through NotifyBackgroundJobChanged, which raises BackgroundJobChanged
 * on the dispatcher queue. ShowBackgroundManagementAsync subscribes a repaint to that event and
 * polls until the job yields an updated style or its viewer is cancelled. RetrySaveBackgroundAsync
 * re-uploads an item whose image was generated but never saved. The Batch* helpers read JSON
 * values and build the colours, labels and prices for the batch views.
 */
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Services;
using Windows.UI;
using StoragePickers = Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    /// <summary>
    /// Appends up to two Expanders to _detailResults: the full style analysis and, unless
    /// includeCurrentPhoto is false, the current photo's own summary and traits. The first Expander
    /// is always added, even when Analysis is not a JSON object, in which case its panel is empty.
    /// </summary>
    private void AddCompleteAnalysis(
        StyleLibraryStyle style,
        StyleLibraryPhoto photo,
        string heading = "完整22维分析与来源原文",
        bool includeCurrentPhoto = true)
    {
        if (_detailResults is null) return;

        var panel = new StackPanel
        {
            Spacing = 10
        };

        if (style.Analysis.ValueKind == JsonValueKind.Object)
        {
            if (style.Analysis.TryGetProperty("summary", out var summary) &&
                summary.ValueKind == JsonValueKind.String)
            {
                panel.Children.Add(Text(summary.GetString() ?? "", 14));
            }

            // Traits are grouped by the text before the first full-width bar, so "A｜B" falls under
            // heading "A". Traits without a bar share one fixed default heading. GroupBy keeps
            // groups in the order their keys first appear.
            if (style.Analysis.TryGetProperty("traits", out var traits) &&
                traits.ValueKind == JsonValueKind.Array)
            {
                var grouped = traits.EnumerateArray()
                    .Select(trait => trait.ToString())
                    .GroupBy(trait => trait.Contains('｜')
                        ? trait[..trait.IndexOf('｜')]
                        : "风格细节");
                foreach (var group in grouped)
                {
                    panel.Children.Add(OverviewText(group.Key, 15, strong: true));
                    foreach (var trait in group)
                        panel.Children.Add(Text(
                            StyleAnalysisV4Presentation.Trait(style.Analysis, trait, style.Photos),
                            13));
                }
            }

            // Sections come after the traits. Each section gets a bold title followed by its lines
            // at the smaller size.
            foreach (var section in StyleAnalysisV4Presentation.Sections(
                         style.Analysis,
                         style.Photos))
            {
                panel.Children.Add(OverviewText(section.Title, 15, strong: true));
                foreach (var line in section.Lines)
                    panel.Children.Add(Text(line, 13));
            }
        }

        _detailResults.Children.Add(new Expander
        {
            Header = heading,
            Content = panel,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        });

        // With includeCurrentPhoto false, only the analysis Expander is shown.
        if (!includeCurrentPhoto)
            return;

        var source = new StackPanel { Spacing = 8 };
        source.Children.Add(Text(photo.Summary, 13));
        if (photo.Traits.ValueKind == JsonValueKind.Array)
            foreach (var trait in photo.Traits.EnumerateArray())
                source.Children.Add(Text(trait.ToString(), 13));
        // The style-wide summary is appended under its own heading only when it has non-blank
        // text.
        if (!string.IsNullOrWhiteSpace(style.Summary))
        {
            source.Children.Add(OverviewText("整组补充描述", 14, strong: true));
            source.Children.Add(Text(style.Summary, 13));
        }

        _detailResults.Children.Add(new Expander
        {
            Header = "当前照片细节",
            Content = source,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        });
    }

    /// <summary>
    /// Raised only on the UI thread, through NotifyBackgroundJobChanged. Each open background
    /// viewer adds its Repaint while it waits and removes it in finally.
    /// </summary>
    private event Action? BackgroundJobChanged;

    /// <summary>
    /// Shows the background manager for one style and waits until the job sets state.Updated, the
    /// viewer is cancelled or the page lifetime ends. If an updated style arrived, it then switches
    /// to that style's detail view.
    /// </summary>
    private async Task ShowBackgroundManagementAsync(StyleLibraryStyle style)
    {
        if (_lifetime.IsCancellationRequested || _detailResults is null)
            return;

        CloseModal();
        var state = new BackgroundJobState(style.StyleId);
        // Captured by the Repaint closure, so every repaint receives the same prompt value.
        var nextPrompt = state.Prompt;
        // Linked to the page lifetime so that ending the page also cancels this viewer. Disposal
        // happens when the method returns, after the finally block has unsubscribed.
        using var viewerCancellation = CancellationTokenSource
            .CreateLinkedTokenSource(_lifetime.Token);

        // Repaint is the handler for BackgroundJobChanged. It skips drawing once the page lifetime
        // has ended.
        void Repaint()
        {
            if (!_lifetime.IsCancellationRequested)
                ShowBackgroundManagement(
                    style,
                    state,
                    nextPrompt,
                    viewerCancellation.Token);
        }

        Repaint();

        // Closing the manager's dialog (or another view hiding it) cancels this viewer, which
        // ends the wait below; reopening the manager starts a new viewer. The handler is removed
        // in finally, before the token source is disposed.
        var viewerDialog = _backgroundDialog;
        void CloseViewer(ContentDialog sender, ContentDialogClosedEventArgs args) => viewerCancellation.Cancel();
        if (viewerDialog is not null) viewerDialog.Closed += CloseViewer;
        BackgroundJobChanged += Repaint;
        try
        {
            // Polls once a second. The ContinueWith swallows the TaskCanceledException from
            // Task.Delay, so cancelling the viewer ends the loop through its condition rather than
            // by throwing.
            while (state.Updated is null &&
                   !viewerCancellation.IsCancellationRequested &&
                   !_lifetime.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(1), viewerCancellation.Token)
                    .ContinueWith(_ => { }, TaskScheduler.Default);
            }
        }
        finally
        {
            BackgroundJobChanged -= Repaint;
            if (viewerDialog is not null) viewerDialog.Closed -= CloseViewer;
            // Only a style update that arrives while the page is alive leads to ShowStyleDetail. A
            // plain close leaves the current view unchanged.
            if (state.Updated is not null && !_lifetime.IsCancellationRequested)
                ShowStyleDetail(state.Updated);
        }
    }

    /// <summary>
    /// Fetches the photo's cached thumbnail through the client and shows it in image, passing 160
    /// as the size argument to LocalBitmap.LoadAsync. Cancellation is silent and other failures are
    /// only logged, so a broken thumbnail never stops the caller.
    /// </summary>
    private async Task LoadBackgroundSourceThumbnailAsync(
        Image image,
        string styleId,
        StyleLibraryPhoto photo,
        CancellationToken cancellationToken)
    {
        // _client is copied to a local first, so one non-null client is used for the whole call.
        var client = _client;
        if (client is null) return;
        try
        {
            var cacheFile = await client.ThumbnailAsync(
                styleId,
                photo,
                cancellationToken);
            // The token is checked again after the download, so no bitmap is decoded for a view
            // that has already been cancelled.
            if (cancellationToken.IsCancellationRequested) return;
            image.Source = await LocalBitmap.LoadAsync(
                cacheFile,
                160,
                cancellationToken);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Services.Logger.Write(
                "背景管理：来源缩略图读取失败：" + exception.Message);
        }
    }

    /// <summary>
    /// Returns an extra sentence, starting with a space so it can be appended to another message,
    /// telling the user to update the public style. It only does so when an admin is signed in and
    /// some entry in _publicStyles has this style as its SourceStyleId. Otherwise it returns "".
    /// </summary>
    private string PublicBackgroundSyncHint(string styleId)
    {
        if (!CloudAdmin.IsSignedInAsAdmin(Services.Settings))
            return "";
        var hasPublicVersion = _publicStyles.Any(style =>
            style.SourceStyleId == styleId);
        return hasPublicVersion ? " 公共风格需点「更新公共风格」后同步。" : "";
    }

    /// <summary>
    /// Releases the server-side claims on the given background ids. It uses CancellationToken.None,
    /// so the release still runs after the job was cancelled. Failures are logged and not rethrown,
    /// so the caller's finally block always completes.
    /// </summary>
    private static async Task ReleaseBackgroundClaimsAsync(
        CloudStyleLibraryClient client,
        string styleId,
        IReadOnlyList<string> backgroundIds)
    {
        if (backgroundIds.Count == 0) return;
        try
        {
            await client.ReleaseBackgroundClaimsAsync(
                styleId,
                backgroundIds,
                CancellationToken.None);
        }
        catch (Exception exception)
        {
            Services.Logger.Write("背景预留释放失败：" + exception.Message);
        }
    }

    /// <summary>
    /// Re-uploads an item's already generated file and makes it the current background. It does
    /// nothing when GeneratedPath is null or the file no longer exists.
    /// </summary>
    private async Task RetrySaveBackgroundAsync(
        BackgroundJobState job,
        BackgroundJobItem item,
        CloudStyleLibraryClient client,
        CancellationToken ct)
    {
        var generatedPath = item.GeneratedPath;
        if (generatedPath is null ||
            !File.Exists(generatedPath))
        {
            return;
        }

        try
        {
            job.Running = true;
            item.Running = true;
            item.Error = null;
            item.Status = "正在重新保存…";
            // Status changes are made before the await and followed by a notification, so the
            // viewer shows the retry in progress.
            job.Status = $"正在重新保存照片 {item.PhotoIndex}…";
            NotifyBackgroundJobChanged();

            var saved = await client.UploadBackgroundAsync(
                job.StyleId,
                item.BackgroundId,
                item.PhotoId,
                item.SourceSha256,
                generatedPath,
                makeCurrent: true,
                ct);
            item.Updated = saved;
            item.Status = "已保存";

            job.Updated = saved;
            // The counts come from job.SuccessCount and job.FailureCount, evaluated after
            // item.Updated is set, so the newly saved item is included.
            job.Status =
                $"批量完成：成功 {job.SuccessCount}/{job.Items.Count}，失败 {job.FailureCount} 张。";
            // The local file is deleted only after a successful upload. A failed retry keeps it
            // for another try.
            try { File.Delete(generatedPath); }
            catch { }

            // The style cache and the selection are updated on the UI thread. _selected is
            // replaced only when it still points at the same style.
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                if (_lifetime.IsCancellationRequested)
                    return;
                if (_selected?.StyleId == saved.StyleId)
                    _selected = saved;
                UpdateStyle(saved);
                UpdateLibraryCounts();
            });
        }
        catch (OperationCanceledException)
        {
            item.Status = "已停止保存。";
        }
        catch (Exception exception)
        {
            item.Error = exception.Message;
            item.Status = "保存失败：" + exception.Message;
            // job.Error is cleared on a per-item failure, so a single failed retry does not mark
            // the whole batch as failed.
            job.Error = null;
        }
        finally
        {
            item.Running = false;
            // The job stays Running while any other item is still running, so overlapping retries
            // do not clear each other's flag.
            job.Running = job.Items.Any(value => value.Running);
            NotifyBackgroundJobChanged();
        }
    }

    /// <summary>
    /// Processes job.Items in order on whatever thread runs it, sharing state with the UI only
    /// through item and job fields plus NotifyBackgroundJobChanged. Per-item errors are recorded on
    /// the item and the batch continues unless IsBatchFatal matches.
    /// </summary>
    private async Task RunBackgroundJobAsync(
        BackgroundJobState job,
        CloudStyleLibraryClient client)
    {
        try
        {
            // The progress callback has no item id, so it updates the first item marked Running.
            // Messages are classed as submitted, generated or anything else, and each class gets a
            // fixed status.
            var generator = new FirstFrameGenerator(
                Services.HttpClient,
                new CloudBillingClient(
                    Services.HttpClient,
                    () => Services.Settings,
                    Services.Logger.Write),
                message =>
                {
                    Services.Logger.Write("背景抽取：" + message);
                    var current = job.Items.FirstOrDefault(item => item.Running);
                    if (current is not null)
                    {
                        current.Status = message.Contains("已提交", StringComparison.Ordinal)
                            ? "已提交，等待云端出图…"
                            : message.Contains("已生成", StringComparison.Ordinal)
                                ? "正在保存背景…"
                                : "正在抽取背景…";
                        NotifyBackgroundJobChanged();
                    }
                })
            {
                Resolution = "2K",
                ProviderId = "aiimage-shot",
                ModelId = "image-2.5-sunburst",
                PhotoLineSet = "A"
            };

            for (var index = 0; index < job.Items.Count; index++)
            {
                var item = job.Items[index];
                // After cancellation, every remaining item is still visited so each one shows the
                // stopped status.
                if (job.Cancellation.IsCancellationRequested)
                {
                    item.Status = "已停止";
                    continue;
                }
                item.Running = true;
                item.Status = "正在抽取背景…";
                job.Status = $"正在抽取 {index + 1}/{job.Items.Count}（照片 {item.PhotoIndex}）…";
                NotifyBackgroundJobChanged();

                try
                {
                    // Each item is generated from its single source photo, with a 3:4 aspect ratio
                    // and a name that includes its BackgroundId.
                    var sourceImages = new List<string> { item.SourcePath };
                    var generated = await generator.GenerateAsync(
                        job.Prompt,
                        sourceImages,
                        item.Output,
                        "3:4",
                        "style-background-" + item.BackgroundId,
                        job.Cancellation.Token,
                        transparent: false);
                    // GeneratedPath is set before uploading. An item that was generated but failed
                    // to save therefore keeps its claim in finally and can be retried from this
                    // file.
                    item.GeneratedPath = generated;
                    item.Status = "正在保存背景…";
                    job.Status = $"正在保存 {index + 1}/{job.Items.Count}（照片 {item.PhotoIndex}）…";
                    NotifyBackgroundJobChanged();
                    // The upload file is written next to the generated one, or under
                    // AppPaths.RootDirectory when the path has no directory. It may be the same
                    // path as the generated file, which the delete below checks for.
                    var uploadPath = ImageCompressor.PrepareBackgroundPlate(
                        generated,
                        Path.Combine(
                            Path.GetDirectoryName(generated) ?? AppPaths.RootDirectory,
                            "background-2k-" + item.BackgroundId),
                        2048,
                        message =>
                        {
                            Services.Logger.Write("背景抽取：" + message);
                        });
                    var saved = await client.UploadBackgroundAsync(
                        job.StyleId,
                        item.BackgroundId,
                        item.PhotoId,
                        item.SourceSha256,
                        uploadPath,
                        makeCurrent: true,
                        job.Cancellation.Token);
                    item.Updated = saved;
                    item.Status = "已保存，已设为当前背景";
                    job.Updated = saved;
                    try { File.Delete(generated); }
                    catch { }
                    // The prepared plate is deleted only when it is a separate file, compared
                    // without regard to case, so the same path is never deleted twice.
                    if (!string.Equals(uploadPath, generated,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        try { File.Delete(uploadPath); }
                        catch { }
                    }
                    _ = DispatcherQueue.TryEnqueue(() =>
                    {
                        if (_lifetime.IsCancellationRequested)
                            return;
                        if (_selected?.StyleId == saved.StyleId)
                            _selected = saved;
                        UpdateStyle(saved);
                        UpdateLibraryCounts();
                        if (App.ViewModel is { } vm)
                        {
                            vm.StatusBar =
                                $"风格背景已保存（{job.SuccessCount}/{job.Items.Count}）。" +
                                PublicBackgroundSyncHint(job.StyleId);
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                    item.Status = "已停止";
                    break;
                }
                catch (Exception itemException)
                {
                    item.Error = itemException.Message;
                    item.Status = "失败：" + itemException.Message;
                    Services.Logger.Write(
                        $"背景抽取失败（照片 {item.PhotoIndex}）：{itemException}");
                    // Errors that look like balance, quota, authorization or sign-in problems
                    // would repeat for every photo, so they stop the batch and set job.Error.
                    if (IsBatchFatal(itemException))
                    {
                        job.Error = itemException.Message;
                        job.Status = "批量抽取已停止：" + itemException.Message;
                        break;
                    }
                }
                finally
                {
                    item.Running = false;
                    NotifyBackgroundJobChanged();
                }
            }

            // The summary status is written only when no fatal error set job.Error, so a fatal
            // message stays visible. The sync hint is added only if at least one background was
            // saved.
            if (job.Error is null)
            {
                job.Status = job.FailureCount > 0
                    ? $"批量抽取完成：成功 {job.SuccessCount}/{job.Items.Count}，失败 {job.FailureCount} 张。"
                    : $"批量抽取完成：成功 {job.SuccessCount}/{job.Items.Count} 张。";
                if (job.SuccessCount > 0)
                    job.Status += PublicBackgroundSyncHint(job.StyleId);
            }
            // The counts are copied before enqueueing, so the status bar shows the totals from
            // this moment rather than values read later on the UI thread.
            var success = job.SuccessCount;
            var total = job.Items.Count;
            var failed = job.FailureCount;
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                if (_lifetime.IsCancellationRequested)
                    return;
                if (App.ViewModel is { } viewModel)
                {
                    viewModel.StatusBar = failed > 0
                        ? $"风格背景完成：成功 {success}/{total}，失败 {failed} 张。"
                        : $"风格背景已生成并保存 {success} 张。" +
                          PublicBackgroundSyncHint(job.StyleId);
                }
            });
        }
        catch (OperationCanceledException)
        {
            job.Status = "已停止等待背景生成。";
        }
        catch (Exception exception)
        {
            job.Error = exception.Message;
            job.Status = "背景抽取失败：" + exception.Message;
            Services.Logger.Write("背景抽取失败：" + exception);
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                if (_lifetime.IsCancellationRequested)
                    return;
                if (App.ViewModel is { } vm)
                    vm.StatusBar = "背景抽取失败：" + exception.Message;
            });
        }
        finally
        {
            // Cleanup order: clear Running, dispose the cancellation source, release the claims of
            // items that never produced a generated image, and notify last so the final repaint
            // sees everything settled.
            job.Running = false;
            job.Cancellation.Dispose();
            await ReleaseBackgroundClaimsAsync(
                client,
                job.StyleId,
                job.Items.Where(item => item.GeneratedPath is null)
                    .Select(item => item.BackgroundId)
                    .ToArray());
            NotifyBackgroundJobChanged();
        }
    }

    /// <summary>
    /// Classifies an error as fatal for the whole batch by substring match on its message. The
    /// Chinese terms are matched ordinally and "insufficient" and "billing" without regard to case.
    /// Example: a message containing "Billing" matches.
    /// </summary>
    private static bool IsBatchFatal(Exception exception)
    {
        var message = exception.Message;
        return message.Contains("余额", StringComparison.Ordinal) ||
               message.Contains("额度", StringComparison.Ordinal) ||
               message.Contains("授权", StringComparison.Ordinal) ||
               message.Contains("不足", StringComparison.Ordinal) ||
               message.Contains("未登录", StringComparison.Ordinal) ||
               message.Contains("insufficient", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("billing", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Background work calls this from any thread. The event is raised on the dispatcher queue, and
    /// handler exceptions are logged so a failing repaint does not escape into the queue.
    /// </summary>
    private void NotifyBackgroundJobChanged()
    {
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            try { BackgroundJobChanged?.Invoke(); }
            catch (Exception exception)
            {
                Services.Logger.Write(
                    "背景进度刷新失败：" + exception.Message);
            }
        });
    }

    /// <summary>
    /// Returns "" when value is not an object, the key is missing or the property is not a string.
    /// </summary>
    private static string BatchText(
        JsonElement value,
        string key)
    {
        return value.ValueKind == JsonValueKind.Object &&
               value.TryGetProperty(key, out var v) &&
               v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? ""
            : "";
    }

    /// <summary>
    /// Returns 0 when the key is missing or its value cannot be read as an Int32, so callers treat
    /// absent counts as zero.
    /// </summary>
    private static int BatchNumber(
        JsonElement value,
        string key)
    {
        return value.TryGetProperty(key, out var v) &&
               v.TryGetInt32(out var i)
            ? i
            : 0;
    }

    /// <summary>
    /// A new journal object is built on each access. Its directory is per session:
    /// RootDirectory/style-library-cache/&lt;_session&gt;/batch-confirmations.
    /// </summary>
    private GroupStyleBatchJournal BatchJournal =>
        new(System.IO.Path.Combine(
            AppPaths.RootDirectory,
            "style-library-cache",
            _session,
            "batch-confirmations"));

    /// <summary>
    /// Maps batch skip and stop reason codes to display text. An unknown code is shown unchanged.
    /// </summary>
    private static string BatchReason(string reason) => reason switch
    {
        "USER_STOPPED" => "已停止（排队／待放行项）",
        "NEEDS_REVIEW" => "商品范围待核对或不在所选范围内，不能生成",
        "EXISTING" => "此色已有该风格成图",
        "IN_PROGRESS" => "此色正在生成或结果待确认",
        "MISSING_DATA" => "此色缺少正面图",
        "SOURCE_CHANGED" => "商品资料已变化，请重新预览生成",
        "ARCHIVED" => "商品已归档",
        "MOVED" => "商品已移出分组",
        "USER_SKIPPED" => "未勾选",
        _ => reason
    };

    /// <summary>
    /// Parses six hex digits, with or without a leading '#', into an opaque colour. For example
    /// "#A087F0" gives R=160, G=135, B=240 with alpha 255.
    /// </summary>
    private static Windows.UI.Color BatchHex(string hex)
    {
        var value = Convert.ToUInt32(hex.TrimStart('#'), 16);
        return Windows.UI.Color.FromArgb(
            255,
            (byte)((value >> 16) & 0xFF),
            (byte)((value >> 8) & 0xFF),
            (byte)(value & 0xFF));
    }

    /// <summary>
    /// Maps a colour name to a swatch colour. Any name not listed gets the fallback swatch.
    /// </summary>
    private static Windows.UI.Color BatchColor(string color) => color switch
    {
        "黑色" => BatchHex("#242424"),
        "白色" => BatchHex("#E8E8E8"),
        "米色" => BatchHex("#D8C4A5"),
        "灰色" => BatchHex("#8A8A8A"),
        "深灰色" => BatchHex("#555555"),
        "棕色" => BatchHex("#7A4A2A"),
        "蓝色" => BatchHex("#3D7EDB"),
        "藏青" => BatchHex("#263B61"),
        "红色" => BatchHex("#C74747"),
        "绿色" => BatchHex("#4B9B68"),
        "粉色" => BatchHex("#D98AA8"),
        "紫色" => BatchHex("#8B5FC7"),
        "黄色" => BatchHex("#D6B84A"),
        "橙色" => BatchHex("#D78343"),
        _ => BatchHex("#A087F0")
    };

    /// <summary>
    /// Draws a pill using one colour at three strengths: alpha 30 for the fill, 105 for the border
    /// and full opacity for the text.
    /// </summary>
    private static Border BatchStatusPill(
        string text,
        Windows.UI.Color color)
    {
        return new Border
        {
            Padding = new Thickness(6, 2, 6, 2),
            CornerRadius = new CornerRadius(9),
            VerticalAlignment = VerticalAlignment.Center,
            Background = new SolidColorBrush(
                Windows.UI.Color.FromArgb(30, color.R, color.G, color.B)),
            BorderBrush = new SolidColorBrush(
                Windows.UI.Color.FromArgb(105, color.R, color.G, color.B)),
            BorderThickness = new Thickness(1),
            Child = new TextBlock
            {
                Text = text,
                FontSize = 11,
                Foreground = new SolidColorBrush(color)
            }
        };
    }

    /// <summary>
    /// Computes the per-item price in cents with integer division. Example: cost_cent 250 and
    /// generate_count 3 give 83. When the count is zero or missing it falls back to 50.
    /// </summary>
    private static int BatchUnitPrice(JsonElement preview)
    {
        var count = BatchNumber(preview, "generate_count");
        return count <= 0 ? 50 : BatchNumber(preview, "cost_cent") / count;
    }
}
