using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage
{
#if false // second copy of ReportCoverLoader.LoadPreviewAsync: the page builds the one in StyleLibraryPage.ReportParts.cs
    private sealed partial class BatchCoverLoader
    {
        internal async Task LoadCoverAsync()
        {
            try
            {
                await page.LoadBatchProductCoverAsync(item, image, placeholder, counts, ct, gate);
            }
            finally
            {
                loading = false;
            }
        }
    }
#endif

    private sealed class NumberedSample
    {
        public StyleLibraryStyle sample;

        internal StyleLibraryStyle NumberedCopy(int i)
        {
            return sample with { Name = sample.Name + " · " + i };
        }
    }

    private sealed class BatchSelectionProbe
    {
        public CancellationToken ct;

        public StyleLibraryPage page;

        public ContentDialog dialog;

        public JsonElement preview;

        public HashSet<string> chosen;

        public string folder;

        public TaskCompletionSource completed;

        internal async void OnDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            try
            {
                try
                {
                    await Task.Delay(500, ct);
                    page.UpdateLayout();
                    Image[] images = StyleLibraryPage.FindBatchImages((DependencyObject)dialog.Content).ToArray();
                    for (int attempt = 0; attempt < 30 && images.Any(image => !StyleLibraryPage.IsImageLoaded(image)); attempt++)
                    {
                        await Task.Delay(250, ct);
                    }
                    int count = images.Length;
                    JsonElement items = preview.GetProperty("items");
                    if (count != items.EnumerateArray().Count(row => StyleLibraryPage.BatchText(row, "reason") != "ARCHIVED") || images.Any(image => !StyleLibraryPage.IsImageLoaded(image)))
                    {
                        throw new InvalidOperationException("Batch product thumbnails are missing");
                    }
                    CheckBox[] checks = StyleLibraryPage.FindBatchChecks((DependencyObject)dialog.Content).Where(x => x.IsEnabled).ToArray();
                    if (checks.Length == 0)
                    {
                        throw new InvalidOperationException("Batch fixture has no rendered eligible product choices");
                    }
                    foreach (CheckBox check in checks)
                    {
                        check.IsChecked = false;
                    }
                    if (chosen.Count != 0 || dialog.IsPrimaryButtonEnabled)
                    {
                        throw new InvalidOperationException("Empty batch selection was enabled");
                    }
                    checks[0].IsChecked = true;
                    if (chosen.Count != 1 || !dialog.IsPrimaryButtonEnabled || !dialog.PrimaryButtonText.Contains("0.50"))
                    {
                        throw new InvalidOperationException("Selected batch price did not update");
                    }
                    await Task.Delay(400, ct);
                    page.UpdateLayout();
                    RenderTargetBitmap bitmap = new RenderTargetBitmap();
                    await bitmap.RenderAsync(dialog);
                    IBuffer pixels = await bitmap.GetPixelsAsync();
                    using (FileStream stream = File.Create(Path.Combine(folder, "batch-selection.png")))
                    {
                        BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream.AsRandomAccessStream());
                        encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, 96.0, 96.0, pixels.ToArray());
                        await encoder.FlushAsync();
                        await File.WriteAllTextAsync(Path.Combine(folder, "native-evidence.json"), JsonSerializer.Serialize(new
                        {
                            thumbnails = true,
                            count = images.Count(image => image.Source != null),
                            selected = chosen.Count,
                            action = dialog.PrimaryButtonText,
                            live = true,
                            errors = 0
                        }));
                        completed.SetResult();
                    }
                }
                catch (Exception ex)
                {
                    completed.SetException(ex);
                }
            }
            finally
            {
                dialog.Hide();
            }
        }
    }

    private sealed partial class CoverDialogSession
    {
        public CancellationTokenSource lifetime;

        public StyleLibraryPage page;

        public CloudStyleLibraryClient client;

        public StyleLibraryStyle current;

        public Image modelImage;

        public LibraryModel selectedModel;

        public string selectedIdentityPath;

        public TextBlock modelTitle;

        public TextBlock modelName;

        public TextBlock modelGender;

        public CloudModelLibraryClient modelClient;

        public SemaphoreSlim thumbnailGate;

        public InfoBar notice;

        public Button publishButton;

        public PublicStyle published;

        public Button clearButton;

        public Button unpublishButton;

        public Image preview;

        public TextBlock coverCaption;

        public TextBlock previewHint;

        public Button generate;

        public Button upload;

        public ProgressBar progressBar;

        public TextBlock progressText;

        public TextBlock status;

        public DispatcherTimer elapsedTimer;

        public bool userSelectedModel;

        public bool closingForPicker;

        public bool pickModelRequested;

        public ContentDialog dialog;

        internal bool IsCurrentSource(PublicStyle p)
        {
            return p.SourceStyleId == current.StyleId;
        }

        internal void ShowModel(LibraryModel model, string identityPath = null)
        {
            selectedModel = model;
            selectedIdentityPath = identityPath;
            modelTitle.Text = ((model == null) ? "封面人物（公用模特库）" : ("封面人物（公用模特库） · 已选：" + model.Name));
            modelName.Text = model?.Name ?? "尚未选择";
            modelGender.Text = ((model == null) ? "" : ((model.Gender == "MALE") ? "男" : ((!(model.Gender == "FEMALE")) ? model.Gender : "女")));
            modelImage.Source = null;
            if (model != null)
            {
                if (!string.IsNullOrWhiteSpace(identityPath) && File.Exists(identityPath))
                {
                    _ = LoadModelPreviewAsync(identityPath);
                }
                else if (modelClient != null)
                {
                    StyleLibraryPage.LoadModelThumbnailAsync(modelClient, model, modelImage, thumbnailGate, lifetime.Token);
                }
            }
        }

        internal void ShowNotice(InfoBarSeverity severity, string title, string message)
        {
            notice.Severity = severity;
            notice.Title = title;
            notice.Message = message;
            notice.IsOpen = true;
        }

        internal void ReplacePublished(PublicStyle updated)
        {
            int index = page._publicStyles.FindIndex((PublicStyle item) => string.Equals(item.SourceStyleId, current.StyleId, StringComparison.Ordinal));
            if (index >= 0)
            {
                page._publicStyles[index] = updated;
            }
            else
            {
                page._publicStyles.Add(updated);
            }
            page.UpdateLibraryCounts();
        }

        internal bool MatchesCurrentStyle(PublicStyle item)
        {
            return string.Equals(item.SourceStyleId, current.StyleId, StringComparison.Ordinal);
        }

        internal void RefreshButtons()
        {
            bool hasCover = current.Cover != null;
            CoverJobState job = page._coverJobs.GetValueOrDefault(current.StyleId);
            bool running = job?.Running ?? false;
            publishButton.IsEnabled = hasCover && !running;
            publishButton.Content = ((published == null) ? "发布为公共风格" : "更新公共风格");
            ToolTipService.SetToolTip(publishButton, hasCover ? "发布后所有客户可在风格拍摄场选择这个风格。" : "请先设置封面，再发布公共风格。");
            clearButton.Visibility = ((!hasCover) ? Visibility.Collapsed : Visibility.Visible);
            unpublishButton.Visibility = ((published != null) ? Visibility.Visible : Visibility.Collapsed);
            preview.Visibility = ((!hasCover) ? Visibility.Collapsed : Visibility.Visible);
            coverCaption.Visibility = ((!hasCover) ? Visibility.Collapsed : Visibility.Visible);
            previewHint.Visibility = ((!hasCover) ? Visibility.Visible : Visibility.Collapsed);
            generate.IsEnabled = !running && current.Photos.Count > 0 && selectedModel != null;
            generate.Content = (running ? "生成中…" : (hasCover ? "重新生成封面" : "生成封面"));
            upload.IsEnabled = !running;
            clearButton.IsEnabled = !running;
            unpublishButton.IsEnabled = !running;
            progressBar.Visibility = ((!running) ? Visibility.Collapsed : Visibility.Visible);
            progressText.Visibility = ((job == null) ? Visibility.Collapsed : Visibility.Visible);
        }

        internal void RefreshJob()
        {
            CoverJobState job = page._coverJobs.GetValueOrDefault(current.StyleId);
            RefreshButtons();
            if (job == null)
            {
                elapsedTimer.Stop();
                progressText.Text = "";
            }
            else if (job.Running)
            {
                if (!elapsedTimer.IsEnabled)
                {
                    elapsedTimer.Start();
                }
                if (!userSelectedModel)
                {
                    ShowModel(job.Model, job.IdentityPath);
                }
                progressText.Text = $"{job.Status}（已用 {StyleLibraryPage.CoverJobElapsedSeconds(job)} 秒；关闭本窗口不会中断）";
            }
            else
            {
                elapsedTimer.Stop();
                StyleLibraryStyle updated = job.Updated;
                if (updated != null)
                {
                    current = updated;
                    page._selected = updated;
                    page.UpdateStyle(updated);
                    if (!userSelectedModel)
                    {
                        ShowModel(job.Model, job.IdentityPath);
                    }
                    RefreshButtons();
                    LoadCoverPreviewAsync();
                    progressText.Text = "封面已生成并保存。";
                }
                else
                {
                    progressText.Text = (string.IsNullOrWhiteSpace(job.Error) ? job.Status : ("生成失败：" + job.Error));
                }
            }
        }

        internal void OnElapsedTick(object sender, object args)
        {
            RefreshJob();
        }

        internal async void OnClearClick(object sender, RoutedEventArgs args)
        {
            try
            {
                clearButton.IsEnabled = false;
                StyleLibraryStyle updated = await client.ClearCoverAsync(current.StyleId, lifetime.Token);
                await ApplyUpdatedStyleAsync(updated, "");
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                status.Text = "清除封面失败：" + ex.Message;
            }
            finally
            {
                clearButton.IsEnabled = true;
            }
        }

        internal async void OnPublishClick(object sender, RoutedEventArgs args)
        {
            try
            {
                publishButton.IsEnabled = false;
                notice.IsOpen = false;
                if (current.Cover == null)
                {
                    status.Text = "请先设置封面，再发布公共风格。";
                    ShowNotice(InfoBarSeverity.Warning, "还没有封面", "请先上传或生成封面，再发布公共风格。");
                    return;
                }
                PublicStyle updated = await client.PublishAsync(current.StyleId, lifetime.Token);
                published = updated;
                ReplacePublished(updated);
                RefreshButtons();
                string text = "已更新公共风格「" + updated.DisplayTitle + "」。客户工作台现在显示新封面和风格标签。";
                status.Text = text;
                ShowNotice(InfoBarSeverity.Success, "公共风格已更新", text);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                status.Text = "发布失败：" + ex.Message;
                ShowNotice(InfoBarSeverity.Error, "更新公共风格失败", ex.Message);
            }
            finally
            {
                publishButton.IsEnabled = current.Cover != null;
            }
        }
    }
}
