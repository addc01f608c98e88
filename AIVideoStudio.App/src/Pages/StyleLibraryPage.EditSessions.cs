using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
#if false // second copy of the style edit dialog's save and photo removal: the page builds Create in StyleLibraryPage.EditDialog.cs
    private sealed partial class EditSession
    {
        internal async void OnSaveClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Keep the dialog open by default; only a fully successful save clears this and lets
            // it close.
            args.Cancel = true;
            // The deferral holds the close decision until the awaits below finish; finally always
            // completes it.
            var deferral = args.GetDeferral();
            saving = true;
            dialog.IsPrimaryButtonEnabled = choose.IsEnabled = name.IsEnabled = false;
            foreach (var button in removeButtons)
                button.IsEnabled = false;
            try
            {
                ct.ThrowIfCancellationRequested();
                page.CheckSession();
                if (string.IsNullOrWhiteSpace(name.Text))
                    throw new InvalidOperationException("请填写风格名称。");
                if (current is null && chosen.Count == 0)
                    throw new InvalidOperationException("请选择至少一张穿搭照片。");
                message.Text = "正在保存名称与照片…";
                if (!created)
                {
                    // The first name sent to create is kept, so a retry after a failed create
                    // reuses it and the patch below applies the current text.
                    if (submittedName.Length == 0)
                        submittedName = name.Text.Trim();
                    ApplyStyle(await client.CreateAsync(id, submittedName, ct));
                    created = true;
                }
                // Runs on every save, including right after create, so a name edited between
                // attempts still ends up on the server.
                ApplyStyle(await client.PatchAsync(id, name.Text.Trim(), null, ct));
                // Photos already deleted in an earlier failed attempt are skipped, so a retry does
                // not delete twice.
                foreach (var photoId in removed.Where(photoId => !removedOnServer.Contains(photoId)))
                {
                    ApplyStyle(await client.DeletePhotoAsync(id, photoId, ct));
                    // Recorded right after each delete succeeds, so a later failure in this loop
                    // keeps that progress.
                    removedOnServer.Add(photoId);
                    photoRemoveButtons[photoId].Content = "已移除";
                }
                foreach (var photo in chosen)
                    ApplyStyle(await client.UploadPhotoAsync(id, photo.Item1, photo.Item2, ct));
                // Re-reading the style gives the page the server's final photo list instead of the
                // last partial response.
                var saved = await client.GetAsync(id, ct);
                ct.ThrowIfCancellationRequested();
                // Checked again after the awaits, because the session may have ended while the
                // requests ran.
                page.CheckSession();
                page.UpdateStyle(saved);
                page._selected = saved;
                // Only fills the selected photo when none is set, so an existing choice is kept.
                page._photoId ??= saved.Photos.FirstOrDefault()?.PhotoId;
                success = true;
                args.Cancel = false;
            }
            catch (OperationCanceledException)
            {
                message.Text = "保存已停止，请刷新确认云端已保存的照片。";
            }
            catch (Exception error)
            {
                message.Text = error.Message + " 已成功保存的照片会保留，重试不会重复添加。";
            }
            finally
            {
                saving = false;
                dialog.IsPrimaryButtonEnabled = choose.IsEnabled = name.IsEnabled = true;
                // Remove buttons come back only for photos not yet deleted on the server.
                foreach (var (photoId, button) in photoRemoveButtons)
                    button.IsEnabled = !removedOnServer.Contains(photoId);
                deferral.Complete();
            }
        }

        internal async Task LoadManagedPhotoPreviewAsync(StyleLibraryPhoto managedPhoto, Image image)
        {
            var entered = false;
            try
            {
                // Limits how many previews load at once; cancelling the lifetime token stops
                // waiting ones.
                await previewGate.WaitAsync(previewLifetime.Token);
                entered = true;
                // Load and decode failures leave the image empty rather than surfacing an error
                // for a preview.
                var path = await client.PhotoAsync(id, managedPhoto, true, previewLifetime.Token);
                var previewSource = await LocalBitmap.LoadAsync(path, 240, previewLifetime.Token);
                previewLifetime.Token.ThrowIfCancellationRequested();
                page.CheckSession();
                image.Source = previewSource;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Release only after a successful wait; releasing without entering would raise the
                // gate's count.
                if (entered)
                    previewGate.Release();
            }
        }
    }

    private sealed class PhotoCard
    {
        public StyleLibraryPhoto photo;
        public Image image;
        public Button remove;
        public EditSession session;

        internal void ToggleManagedPhoto(object sender, RoutedEventArgs args)
        {
            // Remove returns false when the id was not marked, so one handler both marks and
            // unmarks.
            if (session.removed.Remove(photo.PhotoId))
            {
                image.Opacity = 1;
                remove.Content = "移除此图";
            }
            else
            {
                session.removed.Add(photo.PhotoId);
                image.Opacity = .3;
                remove.Content = "撤销移除";
            }
            // Ids already deleted on the server are left out, so the count shows only removals
            // still pending.
            session.message.Text = $"待移除 {session.removed.Count(id => !session.removedOnServer.Contains(id))} 张；点击保存后生效。已生成图片和历史任务保留。";
        }
    }
#endif

#if false // second copy of the edit dialog's duplicate check: Create (StyleLibraryPage.EditDialog.cs) skips a photo picked twice by its hash
    private sealed class PathMatch
    {
        public string path;

        /// <summary>
        /// Matches on the second tuple item only, so two entries with the same path count as the
        /// same.
        /// </summary>
        internal bool Matches((string, string) candidate) => candidate.Item2 == path;
    }
#endif

#if false // second copy of the extraction dialog's state: ExtractAsync (StyleLibraryPage.ExtractDialog.cs) holds it, with its recover button, fee line and ExtractionSubmitState
    private sealed partial class ExtractionSession
    {
        public CancellationToken ct;
        public StyleLibraryPage page;
        public CloudStyleLibraryClient client;
        public bool analysis;
        public Button recoverButton;
        public string[] recoverJobs;
        public StyleLibraryStyle style;
        public TextBlock message;
        public List<(CheckBox Check, StyleLibraryPhoto Photo)> options;
        public TextBlock fee;
        public int analysisPrice;
        public bool legacy;
        public ContentDialog dialog;
        public int maxPhotos;
        public StyleExtractionSubmission pending;
        public bool submitting;
        public ProgressBar batchProgress;
        public StyleExtractionJournal journal;
        public int depthVersion;
        public string retryFromJobId;
        public bool forceRefresh;
        public bool quoteChanged;
        public bool submitted;

        internal async void OnRecoverClick(object sender, RoutedEventArgs args)
        {
            recoverButton.IsEnabled = false;
            try
            {
                foreach (var jobId in recoverJobs)
                {
                    ct.ThrowIfCancellationRequested();
                    page.CheckSession();
                    // Jobs are recovered one at a time; if one fails, the rest are not requested
                    // and the button is re-enabled for a retry.
                    await client.RecoverAsync(style.StyleId, jobId, ct);
                }
                message.Text = "已请求免费恢复；正在后台处理原结果，不会重新提交或扣费。";
                page.StartTracking();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception error)
            {
                message.Text = "免费恢复失败：" + error.Message;
                recoverButton.IsEnabled = true;
            }
        }

        internal void RefreshQuote()
        {
            var selectedCount = options.Count(o => o.Check.IsChecked == true);
            // In analysis mode the price is one flat amount for any non-zero selection, e.g. 3
            // photos at 150 cents show 150分（¥1.50）.
            fee.Text = analysis
                ? $"已选 {selectedCount} 张 · 合计 {(selectedCount > 0 ? analysisPrice : 0)}分（¥{(selectedCount > 0 ? (decimal)analysisPrice / 100m : 0m):0.00}）"
                : $"已选 {selectedCount} 张 · {(legacy ? $"每张 ¥0.50 × {selectedCount}" : $"整组 {selectedCount} 张一次提取 · 1张候选板")} · 合计 ¥{(decimal)(legacy ? selectedCount * 50 : selectedCount == 0 ? 0 : AccessoryExtractionQuote.PriceCent(selectedCount)) / 100m:0.00}";
            // Analysis stays blocked while a photo is still being analysed unless a submission is
            // already pending.
            dialog.IsPrimaryButtonEnabled = selectedCount > 0 && selectedCount <= maxPhotos && (!analysis || pending != null || !style.Photos.Any(StyleLibraryPage.AnalysisPending));
            message.Text = selectedCount <= maxPhotos
                ? ""
                : analysis ? "每个风格最多20张参考照片。" : $"每次最多提取{maxPhotos}张，请分批选择。";
        }

        internal void Selection_Checked(object sender, RoutedEventArgs args) => RefreshQuote();

        internal void Selection_Unchecked(object sender, RoutedEventArgs args) => RefreshQuote();

        internal void Dialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            // The dialog cannot close mid-submission unless the session has been cancelled.
            args.Cancel = submitting && !ct.IsCancellationRequested;
        }
    }
#endif
}
