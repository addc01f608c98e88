using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    private sealed partial class CoverDialogSession
    {
        public async void OnUploadCoverClick(object sender, RoutedEventArgs e)
        {
            upload.IsEnabled = false;
            try
            {
                PickedFiles picked = await FilePickerHelpers.PickImagesCheckedAsync(App.MainWindowHandle, true);
                lifetime.Token.ThrowIfCancellationRequested();
                page.CheckSession();
                if (picked.Paths.Count == 0)
                {
                    status.Text = picked.Problems.FirstOrDefault() ?? "没有选择封面图片。";
                    return;
                }
                StyleLibraryStyle updated = await client.UploadCoverAsync(
                    current.StyleId,
                    picked.Paths[0],
                    lifetime.Token);
                await ApplyUpdatedStyleAsync(updated, "");
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { status.Text = "上传封面失败：" + ex.Message; }
            finally { upload.IsEnabled = true; }
        }
#if false // second copy of CoverDialogSession.MatchesCurrentStyle: the page builds the one in StyleLibraryPage.CoverDialogState.cs
        public bool MatchesCurrentStyle(AIVideoStudio.Core.Services.PublicStyle item)
        {
            return string.Equals(item.SourceStyleId, current.StyleId, StringComparison.Ordinal);
        }
#endif
        public void OnDialogClosed(ContentDialog a, ContentDialogClosedEventArgs b)
        {
            if (closingForPicker)
            {
                closingForPicker = false;
                return;
            }
            lifetime.Cancel();
            elapsedTimer.Stop();
            page.CoverJobChanged -= RefreshJob;
        }
        public void RequestModelPicker()
        {
            if (pickModelRequested) return;
            pickModelRequested = true;
            closingForPicker = true;
            dialog.Hide();
        }
        public void OnPickModelClick(object sender, RoutedEventArgs e) => RequestModelPicker();
        public void OnPickModelTapped(object sender, TappedRoutedEventArgs e) => RequestModelPicker();
        public async void OnGenerateCoverClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (page._coverJobs.TryGetValue(current.StyleId, out CoverJobState existing) && existing.Running)
                {
                    status.Text = "这个风格的封面正在生成，请等它完成。";
                    return;
                }
                generate.IsEnabled = false;
                StyleLibraryPhoto photo = StyleLibraryPage.RepresentativePhoto(current);
                if (photo is null)
                {
                    status.Text = "这个风格还没有可用照片，不能生成封面。";
                    return;
                }
                StyleLightweightPayload lightweight = StyleLightweightPresentation.Current(current);
                Services.Logger.Write(
                    $"封面参考图：photo={photo.PhotoId} sha={photo.Sha256} reps=" +
                    string.Join(",", lightweight?.Analysis.RepresentativePhotos
                        ?.Select(x => x.Photo) ?? Array.Empty<string>()));
                LibraryModel model = selectedModel;
                if (model is null)
                {
                    status.Text = "请先选择封面人物；公用模特库为空时只能手动上传封面。";
                    return;
                }
                string identityReference = selectedIdentityPath;
                if (string.IsNullOrWhiteSpace(identityReference) || !File.Exists(identityReference))
                    identityReference = await page.ResolvePublicIdentityAsync(model, lifetime.Token);
                page.CheckSession();
                if (identityReference is null)
                {
                    status.Text = "读取公用模特失败，请重试或换一位模特。";
                    return;
                }
                string generated = await client.PhotoAsync(
                    current.StyleId,
                    photo,
                    false,
                    lifetime.Token);
                page.CheckSession();
                string upper = AIVideoStudio.Core.Services.HeadCrop.OutfitOnly(
                    generated, AIVideoStudio.Core.Services.HeadCrop.DirectoryFor(generated),
                    message => Services.Logger.Write(message), null, 0.12) ?? generated;
                string cover = Path.Combine(
                    AppPaths.RootDirectory,
                    "style-covers",
                    Guid.NewGuid().ToString("N") + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(cover)!);
                CoverJobState job = new(current, model, identityReference, upper, cover);
                page._coverJobs[current.StyleId] = job;
                RefreshJob();
                _ = page.RunCoverGenerationAsync(job, client);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Services.Logger.Write("生成封面失败：" + ex);
                status.Text = "生成封面失败：" + ex.Message;
            }
            finally
            {
                RefreshButtons();
            }
        }
        public async void OnUnpublishClick(object sender, RoutedEventArgs e)
        {
            unpublishButton.IsEnabled = false;
            try
            {
                await client.UnpublishAsync(current.StyleId, lifetime.Token);
                published = null;
                page._publicStyles.RemoveAll(MatchesCurrentStyle);
                page.UpdateLibraryCounts();
                RefreshButtons();
                status.Text = "已取消发布；客户工作台不再显示这个风格。";
                ShowNotice(
                    InfoBarSeverity.Success,
                    "已取消发布",
                    "客户工作台不再显示这个风格。");
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                status.Text = "取消发布失败：" + ex.Message;
                ShowNotice(InfoBarSeverity.Error, "取消发布失败", ex.Message);
            }
            finally
            {
                unpublishButton.IsEnabled = true;
            }
        }
        public async Task ApplyUpdatedStyleAsync(
            AIVideoStudio.Core.Services.StyleLibraryStyle updated,
            string message)
        {
            page.CheckSession();
            current = updated;
            page.UpdateStyle(updated);
            page._selected = updated;
            await LoadCoverPreviewAsync();
            RefreshButtons();
            status.Text = message;
        }
        public async Task LoadModelPreviewAsync(string path)
        {
            try
            {
                BitmapImage image = await LocalBitmap.LoadAsync(path, 160, lifetime.Token);
                page.CheckSession();
                modelImage.Source = image;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Services.Logger.Write("封面：模特预览读取失败：" + ex.Message);
            }
        }
        public async Task LoadCoverPreviewAsync()
        {
            try
            {
                string url = current.Cover is null ? null :
                    await client.CoverThumbnailAsync(current.StyleId, current.Cover, lifetime.Token);
                page.CheckSession();
                BitmapImage bitmap = url is null ? null :
                    await LocalBitmap.LoadAsync(url, 440, lifetime.Token);
                preview.Source = bitmap;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                status.Text = "封面预览失败：" + ex.Message;
            }
        }
    }

    private sealed class PublicStyleCoverState
    {
        public StyleLibraryPage me;
        public AIVideoStudio.Core.Services.PublicStyle style;
        public AIVideoStudio.Core.Services.CloudStyleLibraryClient client;
        public CancellationTokenSource lifetime;
        public string coverPath;
        public string previewLabel;
        public Image cover;
        public TextBlock coverLoading;
        public void OnCoverDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            if (coverPath != null) AIVideoStudio.App.Controls.ImageViewer.ShowAsync(me.XamlRoot, coverPath, $"{style.DisplayTitle} · {previewLabel}");
        }
        public async Task LoadCoverAsync()
        {
            try
            {
                string path = await client.PublicCoverAsync(style, false, lifetime.Token);
                BitmapImage bitmap = await LocalBitmap.LoadAsync(path, 600, lifetime.Token);
                if (lifetime.IsCancellationRequested) return;
                coverPath = path;
                previewLabel = "封面";
                cover.Source = bitmap;
                coverLoading.Visibility = Visibility.Collapsed;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Services.Logger.Write("公共风格封面读取失败，尝试背景：" + ex.Message);
                try
                {
                    string path = style.Background != null
                        ? await client.PublicBackgroundAsync(style, false, lifetime.Token)
                        : await client.PublicReferenceAsync(style, false, lifetime.Token);
                    BitmapImage bitmap = await LocalBitmap.LoadAsync(path, 600, lifetime.Token);
                    if (lifetime.IsCancellationRequested) return;
                    coverPath = path;
                    previewLabel = style.Background != null ? "当前背景" : "参考图";
                    cover.Source = bitmap;
                    coverLoading.Visibility = Visibility.Collapsed;
                }
                catch (OperationCanceledException) { }
                catch (Exception fallbackError)
                {
                    Services.Logger.Write("公共风格封面回退失败：" + fallbackError.Message);
                    coverLoading.Text = "封面暂不可用";
                }
            }
        }
    }

    private sealed class BatchJournalState
    {
        public StylingBatchConfirmation prepared;
        public StylingBatchJournal journal;
        public void SaveJournal()
        {
            journal.Save(prepared);
        }
        public void AcknowledgeJournal()
        {
            journal.Acknowledge(prepared.BatchId, prepared.Request().EffectiveWorkflowVersion);
        }
    }

#if false // second copy of the background manager's photo list (with StyleLibraryPage.16/.18.xaml.cs): the page builds ShowBackgroundManagementAsync (StyleLibraryPage.BackgroundManagement.cs), whose list RefreshSourcePhotos (StyleLibraryPage.BackgroundPanel.cs) fills
    private sealed partial class BackgroundManagerState
    {
        public StyleLibraryPage me;
        public AIVideoStudio.Core.Services.CloudStyleLibraryClient client;
        public CancellationTokenSource lifetime;
        public HashSet<string> extractedPhotoIds;
        public AIVideoStudio.Core.Services.StyleLibraryStyle current;
        public HashSet<string> selectedPhotoIds;
        public string primaryPhotoId;
        public int sourceVersion;
        public Image sourcePreview;
        public TextBlock sourceCaption;
        public TextBlock status;
        public TextBlock sourceTitle;
        public StackPanel sourceStrip;
        public bool confirmArmed;
        public StackPanel activeHost;
        public StackPanel backgroundsHost;
        public StackPanel batchHost;
        public ProgressBar progress;
        public bool preparing;
        public Button extractButton;
        public bool IsCurrentUnextracted(AIVideoStudio.Core.Services.StyleLibraryPhoto p) =>
            p.PhotoId == me._photoId && !extractedPhotoIds.Contains(p.PhotoId);
        public bool IsUnextracted(AIVideoStudio.Core.Services.StyleLibraryPhoto p) =>
            !extractedPhotoIds.Contains(p.PhotoId);
    }
#endif
}
