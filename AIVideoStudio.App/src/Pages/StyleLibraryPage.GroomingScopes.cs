using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed class OpenGroomingScope
    {
        public AIVideoStudio.Core.Services.CloudStyleLibraryClient client;
        public AIVideoStudio.Core.Services.StyleLibraryStyle style;
        public AIVideoStudio.App.Pages.StyleLibraryPage page;
        public OpenGroomingScope()
        {
        }
        internal async global::System.Threading.Tasks.Task SyncMakeupAsync()
        {
            // The cloud refresh on opening is limited to 15 seconds; on failure or timeout the
            // local copy stays in use.
            var syncCts = new global::System.Threading.CancellationTokenSource(global::System.TimeSpan.FromSeconds(15));
            try
            {
                var fresh = await client.GetAsync(style.StyleId, syncCts.Token);
                await global::AIVideoStudio.App.Platform.StyleMakeupStore.SyncAsync(
                    client, fresh, Services.Logger.Write, syncCts.Token);
            }
            catch (global::System.Exception exception) when (exception is not global::System.OperationCanceledException)
            {
                Services.Logger.Write(
                    $"固定妆发：打开时同步云端失败（继续用本地）：{exception}");
            }
            finally
            {
                syncCts?.Dispose();
            }
        }
    }
    private sealed class GroomingDialogScope
    {
        public Microsoft.UI.Xaml.Controls.ProgressRing previewBusy;
        public ListView photoList;
        public AIVideoStudio.Core.Services.StyleLibraryPhoto selectedPhoto;
        public long selectionVersion;
        public string cropPath;
        public string selectedPhotoId;
        public TextBox description;
        public Image preview;
        public string cropPreviewPath;
        public string sourcePreviewPath;
        public string boardPreviewPath;
        public string boardCropPath;
        public TextBlock previewCaption;
        public TextBlock status;
        public global::System.Collections.Generic.Dictionary<string, (string Crop, string Body, string Board, string Description)> photoCache;
        public string previewPath;
        public global::System.Threading.CancellationToken ct;
        public Button extract;
        public AIVideoStudio.App.Platform.StyleMakeupAsset existing;
        public AIVideoStudio.App.Pages.StyleLibraryPage.OpenGroomingScope openScope;
        public Predicate<Core.Services.StyleLibraryPhoto> matchesSelectedPhoto;
        public Func<Core.Services.StyleLibraryPhoto, bool> matchesSelectedPhotoId;
        public GroomingDialogScope()
        {
        }
        internal void SetPreviewBusy(bool busy)
        {
            previewBusy.IsActive = busy;
            previewBusy.Visibility = busy ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }
        /// <summary>
        /// async void event handler: every exception must be caught here, because an escaping one
        /// cannot be observed by a caller.
        /// </summary>
        internal async void OnPhotoSelectionChanged(object a, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs b)
        {
            var selectedItem = (photoList.SelectedItem as ListViewItem)?.Tag as Core.Services.StyleLibraryPhoto;
            selectedPhoto = selectedItem;
            // Each selection bumps this counter; awaited work captures the value and drops its
            // result if the user has picked another photo since, so a slow download or crop can
            // never overwrite the preview of a newer selection.
            var version = ++selectionVersion;
            // Clear all per-photo state before any await so Save cannot pair a crop, board or
            // description left over from the previous photo with the new selection.
            cropPath = null;
            selectedPhotoId = null;
            description.Text = "";
            preview.Source = null;
            cropPreviewPath = null;
            sourcePreviewPath = null;
            boardPreviewPath = null;
            boardCropPath = null;
            if (selectedPhoto is null)
            {
                SetPreviewBusy(false);
                previewCaption.Text = "选择照片后预览头部裁图；抽取后发送色板+文字。";
                status.Text = "选一张能看清妆发和发型的风格参考图，然后点「抽取妆发」。";
                return;
            }
            var photos = openScope.style.Photos.ToList();
            // The lambda is cached on first use and reads the selectedPhoto field rather than a
            // captured copy, so later calls always match the current selection.
            var predicate = matchesSelectedPhoto ??= (Core.Services.StyleLibraryPhoto photo) =>
                photo.PhotoId == selectedPhoto.PhotoId;
            // FindIndex returns -1 when the photo is missing, so the shown number becomes 0 in
            // that case; otherwise it is 1-based, e.g. the third photo shows as 3.
            var index = photos.FindIndex(predicate) + 1;
            // A cache hit is used only while the crop file still exists on disk; a deleted temp
            // file falls through to a fresh download and crop.
            if (photoCache.TryGetValue(selectedPhoto.PhotoId, out var cached) && File.Exists(cached.Crop))
            {
                cropPath = cached.Crop;
                selectedPhotoId = selectedPhoto.PhotoId;
                cropPreviewPath = cached.Crop;
                boardPreviewPath = cached.Board;
                // The cache tuple stores the makeup-face crop in the Body slot, which maps back to
                // boardCropPath here.
                boardCropPath = cached.Body;
                preview.Source = new BitmapImage(new Uri(cached.Crop)) { DecodePixelWidth = 340 };
                previewPath = cached.Crop;
                description.Text = cached.Description;
                previewCaption.Text = "缓存的头部裁图（本地；模型收到色板+文字）。";
                status.Text = $"已选中照片 {index}；使用之前提取的裁图和描述，可直接保存。";
                SetPreviewBusy(false);
                return;
            }
            previewCaption.Text = "正在下载这张原图…";
            status.Text = $"已选中照片 {index}；正在下载这张原图…";
            SetPreviewBusy(true);
            try
            {
                var source = await openScope.client.PhotoAsync(
                    openScope.style.StyleId, selectedPhoto, false, ct);
                // Checked right after each await; a stale result must not touch the UI or the
                // shared paths.
                if (version != selectionVersion) return;
                if (!string.IsNullOrWhiteSpace(source) && File.Exists(source))
                {
                    sourcePreviewPath = source;
                    preview.Source = new BitmapImage(new Uri(source)) { DecodePixelWidth = 340 };
                    previewPath = source;
                    previewCaption.Text = "原图已下载，正在裁头…";
                    status.Text = $"已选中照片 {index}；原图已就绪，正在裁头…";
                    try
                    {
                        var temp = Path.Combine(
                            AppPaths.RootDirectory,
                            "style-library-cache",
                            "style-makeup-temp");
                        var crop = HeadCrop.DeriveGroomingHead(
                            source, temp, Services.Logger.Write);
                        if (version != selectionVersion) return;
                        if (!string.IsNullOrWhiteSpace(crop) && File.Exists(crop))
                        {
                            cropPreviewPath = crop;
                            preview.Source = new BitmapImage(new Uri(crop)) { DecodePixelWidth = 340 };
                            previewPath = crop;
                            previewCaption.Text = "头部裁图预览（本地）；点「抽取妆发」生成色板+文字。";
                            status.Text =
                                $"已选中照片 {index}；头部裁图已就绪，点「抽取妆发」生成色板并用 author 分析。";
                            return;
                        }
                        previewCaption.Text = "未检测到清晰人脸；原图预览（仅本地）。";
                        status.Text = $"已选中照片 {index}；没有检测到清晰人脸，抽取会失败，请换一张。";
                        return;
                    }
                    catch (Exception cropException)
                    {
                        Services.Logger.Write(
                            $"固定妆发：选中裁头失败 style={openScope.style.StyleId} photo={selectedPhoto.PhotoId}：{cropException}");
                        previewCaption.Text = "原图预览（裁头失败，仍可点「抽取妆发」重试）。";
                        status.Text = $"已选中照片 {index}；裁头失败，点「抽取妆发」重试。";
                        return;
                    }
                }
                previewCaption.Text = "原图下载失败；可以换一张或重试。";
                status.Text = $"已选中照片 {index}；原图下载失败，请重试。";
                return;
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                if (version != selectionVersion) return;
                previewCaption.Text = "原图下载失败；可以换一张或重试。";
                status.Text = "原图下载失败：" + exception.Message;
            }
            finally
            {
                // Only the current selection may hide the ring, otherwise an older request
                // finishing late would stop the spinner of a newer one.
                if (version == selectionVersion) SetPreviewBusy(false);
            }
        }
        internal void OnPhotoItemClick(object a, Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
        {
            if (e.ClickedItem is not ListViewItem { Tag: Core.Services.StyleLibraryPhoto photo })
            {
                return;
            }
            var index = openScope.style.Photos.ToList()
                .FindIndex(value => value.PhotoId == photo.PhotoId) + 1;
            status.Text = $"已选中照片 {index}；点「抽取妆发」生成色板并用 author 分析。";
        }
        /// <summary>
        /// Extraction reuses the already downloaded source and head crop when their files exist,
        /// and only downloads or crops again otherwise.
        /// </summary>
        internal async void OnExtractClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            if (selectedPhoto is null)
            {
                status.Text = "请先选择一张参考照片。";
                return;
            }
            // The version and photo are captured up front so results that arrive after the user
            // changes selection are discarded instead of being saved against the wrong photo.
            var version = selectionVersion;
            var photo = selectedPhoto;
            // The list and button stay disabled while extracting so a second extraction or a
            // selection change cannot start mid-flight; the finally block re-enables both.
            extract.IsEnabled = false;
            photoList.IsEnabled = false;
            status.Text = "正在读取参考图并裁脸…";
            SetPreviewBusy(true);
            try
            {
                var source = !string.IsNullOrWhiteSpace(sourcePreviewPath)
                    && File.Exists(sourcePreviewPath)
                    ? sourcePreviewPath
                    : await openScope.client.PhotoAsync(openScope.style.StyleId, photo, false, ct);
                if (version != selectionVersion) return;
                var temp = Path.Combine(
                    AppPaths.RootDirectory,
                    "style-library-cache",
                    "style-makeup-temp");
                // The head crop is what gets saved and described; the separate makeup-face crop
                // below only feeds the board.
                var prepared = !string.IsNullOrWhiteSpace(cropPreviewPath) && File.Exists(cropPreviewPath)
                    ? cropPreviewPath
                    : HeadCrop.DeriveGroomingHead(source, temp, Services.Logger.Write);
                if (string.IsNullOrWhiteSpace(prepared) || !File.Exists(prepared))
                {
                    cropPath = null;
                    selectedPhotoId = null;
                    SetPreviewBusy(false);
                    status.Text = "这张没有检测到清晰的人脸，请换一张。";
                    return;
                }
                cropPath = prepared;
                selectedPhotoId = photo.PhotoId;
                var boardCrop = HeadCrop.DeriveMakeupFace(source, temp, Services.Logger.Write);
                // When no makeup-face crop can be derived, the head crop is used for the board as
                // well, so boardCropPath is never left null after this point.
                boardCropPath = !string.IsNullOrWhiteSpace(boardCrop)
                    && File.Exists(boardCrop)
                    ? boardCrop
                    : prepared;
                var boardPath = Path.Combine(
                    temp,
                    "board-" + Path.GetFileNameWithoutExtension(prepared) + ".png");
                var board = StyleMakeupBoard.Render(
                    !string.IsNullOrWhiteSpace(boardCrop) && File.Exists(boardCrop)
                        ? boardCrop
                        : prepared,
                    boardPath,
                    Services.Logger.Write,
                    prepared);
                if (version != selectionVersion) return;
                if (board is null)
                {
                    cropPath = null;
                    selectedPhotoId = null;
                    SetPreviewBusy(false);
                    status.Text = "妆发色板生成失败，请换一张或重试。";
                    return;
                }
                cropPreviewPath = prepared;
                boardPreviewPath = board;
                preview.Source = new BitmapImage(new Uri(prepared)) { DecodePixelWidth = 340 };
                previewPath = prepared;
                previewCaption.Text = "头部裁图（本地预览）；模型收到色板+文字。";
                status.Text = "已生成妆发色板，正在用 author 分析妆面文字…";
                // The busy ring is hidden before the description request, since the board is
                // already ready and the user can see it while text is pending.
                SetPreviewBusy(false);
                try
                {
                    // The text description is requested only when billing goes through the cloud
                    // client; in any other case the user types the description by hand.
                    if (Services.Billing is CloudBillingClient cloudAuthor)
                    {
                        var text = await StyleGroomingAuthor.DescribeAsync(
                            Services.HttpClient,
                            cloudAuthor,
                            prepared,
                            Services.Logger.Write,
                            ct);
                        if (version != selectionVersion) return;
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            description.Text = text;
                            status.Text = "已提取妆发和英文文字描述。点「保存」固定到该风格，所有任务都会共用它。";
                        }
                        else
                        {
                            status.Text = "已提取妆发；自动文字描述为空，可手动填写英文后保存。";
                        }
                    }
                    else
                    {
                        status.Text = "已提取妆发；云端 author 未启用，可手动填写英文描述。";
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception describeException)
                {
                    Services.Logger.Write(
                        $"固定妆发：文字描述失败：{describeException}");
                    status.Text = "已提取妆发；自动文字描述失败，可手动填写英文后保存。";
                }
                // The cache is written only after a board exists, so a later reselection of this
                // photo can skip download, crop and render.
                photoCache[photo.PhotoId] = (
                    prepared,
                    boardCropPath ?? prepared,
                    board,
                    description.Text ?? "");
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                cropPath = null;
                selectedPhotoId = null;
                status.Text = "读取或裁脸失败：" + exception.Message;
                Services.Logger.Write(
                    $"固定妆发：读取/裁脸失败 style={openScope.style.StyleId} photo={photo.PhotoId}：{exception}");
            }
            finally
            {
                if (version == selectionVersion) SetPreviewBusy(false);
                photoList.IsEnabled = true;
                extract.IsEnabled = true;
            }
        }
        internal async void OnDeleteClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            // The cloud copy goes first; otherwise the next sync would bring the local one back.
            try { await openScope.client.DeleteGroomingAsync(openScope.style.StyleId, ct); }
            catch (Exception exception) { status.Text = "删除云端固定妆发失败：" + exception.Message; return; }
            AIVideoStudio.App.Platform.StyleMakeupStore.Remove(openScope.style.StyleId);
            preview.Source = null;
            previewPath = null;
            SetPreviewBusy(false);
            previewCaption.Text = "选择照片后在这里预览来源照片；抽取后切换为发送给模型的妆发色板。";
            description.Text = "";
            status.Text = "已删除该风格的固定妆发；下一次拍摄会回到作者文字 + 第 1 张锚点。";
            Services.Logger.Write(
                "固定妆发：已删除 style=" + openScope.style.StyleId);
        }
        internal void OnViewBoardClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            if (!string.IsNullOrWhiteSpace(boardPreviewPath) && File.Exists(boardPreviewPath))
            {
                Controls.ImageViewer.ShowAsync(openScope.page.XamlRoot, boardPreviewPath, "妆发色板");
            }
        }
        internal async void OnExportBoardClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            if (string.IsNullOrWhiteSpace(boardPreviewPath) || !File.Exists(boardPreviewPath))
            {
                status.Text = "还没有可导出的色板。";
                return;
            }
            try
            {
                var file = await AIVideoStudio.App.Platform.FilePickerHelpers.PickSaveImageAsync(
                    App.MainWindowHandle,
                    "style-grooming-" + openScope.style.Name,
                    ".png");
                if (file == null)
                {
                    return;
                }
                var bytes = await File.ReadAllBytesAsync(boardPreviewPath);
                await Windows.Storage.FileIO.WriteBytesAsync(file, bytes);
                status.Text = "色板已导出：" + file.Path;
            }
            catch (Exception ex)
            {
                status.Text = "导出色板失败：" + ex.Message;
            }
        }
        internal void OnViewPreviewClick(object a, Microsoft.UI.Xaml.RoutedEventArgs b)
        {
            if (!string.IsNullOrWhiteSpace(previewPath) && File.Exists(previewPath))
            {
                Controls.ImageViewer.ShowAsync(openScope.page.XamlRoot, previewPath, "固定妆发");
            }
        }
        internal void OnPreviewTapped(object a, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs args)
        {
            args.Handled = true;
            if (!string.IsNullOrWhiteSpace(previewPath) && File.Exists(previewPath))
            {
                _ = Controls.ImageViewer.ShowAsync(openScope.page.XamlRoot, previewPath, "固定妆发");
            }
        }
        internal async void OnSaveButtonClick(global::Microsoft.UI.Xaml.Controls.ContentDialog dialogSender, global::Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
        {
            var description = (this.description.Text ?? "").Trim();
            // Saving is refused when the text contains characters in the U+3400 to U+9FFF range;
            // args.Cancel keeps the dialog open so the text can be edited.
            if (Regex.IsMatch(description, @"[\u3400-\u9FFF]"))
            {
                args.Cancel = true;
                status.Text = "妆容文字描述必须是英文，不能包含中文。";
                return;
            }
            if (string.IsNullOrWhiteSpace(cropPath)
                || string.IsNullOrWhiteSpace(selectedPhotoId))
            {
                // With nothing newly extracted but a saved asset already present, the dialog
                // closes and leaves the existing asset unchanged.
                if (existing is not null) return;
                args.Cancel = true;
                status.Text = "请先选择一张参考图并点「抽取妆发」。";
                return;
            }
            try
            {
                var saved = StyleMakeupStore.Save(
                    openScope.style.StyleId,
                    selectedPhotoId,
                    cropPath,
                    description,
                    boardCropPath);
                Services.Logger.Write(
                    $"固定妆发：已保存 style={openScope.style.StyleId} photo={selectedPhotoId} board={Path.GetFileName(saved.Path)} desc={(string.IsNullOrWhiteSpace(description) ? "无" : "有")}");
                status.Text = "已固定该风格的妆发色板；发送给模型的是色板，不是原脸。";
                // The source hash is needed for cloud sync; only a 64-character value is sent,
                // which matches the length of a hex SHA-256 digest.
                var sourceSha = selectedPhoto?.Sha256 ?? openScope.style.Photos
                    .FirstOrDefault(matchesSelectedPhotoId ??= photo => photo.PhotoId == selectedPhotoId)?.Sha256;
                if (!string.IsNullOrWhiteSpace(sourceSha) && sourceSha.Length == 64)
                {
                    // Values are copied into locals before the background task starts, so later
                    // edits to the dialog fields cannot change what gets uploaded.
                    var styleId = openScope.style.StyleId;
                    var uploadPhotoId = selectedPhotoId;
                    var uploadDescription = description;
                    var uploadBoard = saved.Path;
                    // Fire-and-forget upload with a 20-second limit; the local save has already
                    // succeeded, so a failed upload is only logged.
                    _ = Task.Run(async () =>
                    {
                        var syncCts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
                        try
                        {
                            await openScope.client.SaveGroomingAsync(
                                styleId, uploadPhotoId, sourceSha,
                                uploadDescription, uploadBoard, syncCts.Token);
                            Services.Logger.Write("固定妆发：已同步到云端风格 style=" + styleId);
                        }
                        catch (Exception syncException) when (syncException is not OperationCanceledException)
                        {
                            Services.Logger.Write(
                                $"固定妆发：云端同步失败（本地已保存） style={styleId}：{syncException}");
                        }
                        finally
                        {
                            syncCts?.Dispose();
                        }
                    });
                    status.Text = "已保存在本地，正在后台同步到云端风格。";
                }
                else
                {
                    status.Text = "已保存在本地；缺少来源照片校验信息，未能同步云端。";
                }
            }
            catch (Exception exception)
            {
                // On a local save failure the dialog stays open so the user can retry.
                args.Cancel = true;
                status.Text = "保存妆发色板失败：" + exception.Message;
                Services.Logger.Write(
                    $"固定妆发：保存失败：{exception}");
            }
        }
    }
    private sealed class BatchScope
    {
        public AIVideoStudio.Core.Services.StyleLibraryStyle style;
        public AIVideoStudio.Core.Services.GroupStyleBatchJournal journal;
        public string batch;
        public BatchScope()
        {
        }
#if false // second copy: closures of a service-submitted shape of ApplyStyleGroupAsync (StyleLibraryPage.GroupApply.cs), which the page builds
        internal bool IsCurrentStyle(System.Text.Json.JsonElement row)
        {
            return AIVideoStudio.App.Pages.StyleLibraryPage.BatchText(row, "style_id") == style.StyleId;
        }
        /// <summary>
        /// The three acknowledge methods do the same thing, each marking the current batch as
        /// acknowledged in the journal.
        /// </summary>
        internal void AcknowledgeBatch1()
        {
            journal.Acknowledge(batch);
        }
        internal void AcknowledgeBatch2()
        {
            journal.Acknowledge(batch);
        }
        internal void AcknowledgeBatch3()
        {
            journal.Acknowledge(batch);
        }
#endif
    }
    private sealed class ReviewScope
    {
        public global::System.Text.Json.Nodes.JsonObject reviewed;
        public AIVideoStudio.App.Pages.StyleLibraryPage.BatchScope batchScope;
        public ReviewScope()
        {
        }
        internal void SaveReviewed()
        {
            // The reviewed JSON is stored as an element under the batch key, so the journal keeps
            // a snapshot that does not change with later edits to the node.
            batchScope.journal.Save(
                batchScope.batch,
                global::System.Text.Json.JsonSerializer.SerializeToElement(
                    this.reviewed));
        }
    }
    private sealed partial class QuoteDialogScope
    {
        public global::System.Text.Json.JsonElement preview;
        public global::System.Collections.Generic.HashSet<string> selected;
        public global::Microsoft.UI.Xaml.Controls.TextBlock total;
        public global::Microsoft.UI.Xaml.Controls.ContentDialog dialog;
        public global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Controls.CheckBox> checks;
        public global::AIVideoStudio.App.Pages.StyleLibraryPage page;
        public global::System.Threading.CancellationTokenSource coversLifetime;
        public global::System.Threading.SemaphoreSlim coversGate;
        public global::System.Collections.Generic.List<global::System.Threading.Tasks.Task> coverTasks;
        public global::System.Collections.Generic.List<global::System.Func<global::System.Threading.Tasks.Task>> coverStarts;
        public global::System.Action<global::System.Threading.Tasks.Task> disposeCovers;
        public QuoteDialogScope()
        {
        }
        internal void UpdateTotal()
        {
            var quote = AIVideoStudio.Core.Services.CloudStyleMatchClient.Quote(
                preview, selected);
            // Each fresh analysis is taken to cost 50 in cents, so a quote of 150 counts 3 fresh
            // styles and the rest as free reads; the total is shown in yuan, e.g. 150 shows as
            // ¥1.50.
            int freshCount = quote / 50;
            total.Text =
                $"选中 {selected.Count} 款 · 新分析 {freshCount} 款 · 免费读取 {selected.Count - freshCount} 款 · 总计 ¥{(decimal)quote / 100:0.00}";
            dialog.SecondaryButtonText = $"确认分析 · ¥{(decimal)quote / 100:0.00}";
            // The confirm button stays disabled with nothing selected, even when the quote is
            // zero.
            dialog.IsSecondaryButtonEnabled = selected.Count > 0;
        }
        internal void CheckAll()
        {
            foreach (var check in checks)
            {
                check.IsChecked = true;
            }
        }
        internal void UncheckAll()
        {
            foreach (var check in checks)
            {
                check.IsChecked = false;
            }
        }
        internal void OnDialogOpened(global::Microsoft.UI.Xaml.Controls.ContentDialog a, global::Microsoft.UI.Xaml.Controls.ContentDialogOpenedEventArgs b)
        {
            // Covers are started only once, so a dialog that opens again does not start loading a
            // second time.
            if (coverTasks.Count > 0) return;
            foreach (var start in coverStarts)
                coverTasks.Add(start());
        }
        internal void OnDialogClosed(global::Microsoft.UI.Xaml.Controls.ContentDialog a, global::Microsoft.UI.Xaml.Controls.ContentDialogClosedEventArgs b)
        {
            // Closing cancels the cover loads, but the token source and gate are disposed only
            // after every load has finished, so no running task touches a disposed object.
            coversLifetime.Cancel();
            global::System.Threading.Tasks.Task.WhenAll(coverTasks).ContinueWith(
                this.disposeCovers ?? (this.disposeCovers = this.DisposeCovers),
                global::System.Threading.CancellationToken.None,
                global::System.Threading.Tasks.TaskContinuationOptions.None,
                global::System.Threading.Tasks.TaskScheduler.Default);
        }
        internal void DisposeCovers(global::System.Threading.Tasks.Task a)
        {
            coversLifetime.Dispose();
            coversGate.Dispose();
        }
    }
}
