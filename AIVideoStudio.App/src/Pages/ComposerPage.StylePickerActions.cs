using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.Core.Services;
namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage : Page
{
    private sealed partial class StylePickerState
    {
        internal async Task ApplyChoiceAsync(int index)
        {
            // Each call cancels the previous selection's token, so an older ApplyChoiceAsync still
            // awaiting will see ct cancelled and stop writing to the shared controls. The new
            // source is linked to the page lifetime, so leaving the page also cancels it.
            previews?.Cancel(); previews?.Dispose(); previews = CancellationTokenSource.CreateLinkedTokenSource(owner.lifetime.Token);
            var ct = previews.Token;
            var choice = choices[index];
            publicSelected = choice.IsPublic;
            picked.Clear(); SetCanApplyStyle(false);
            UpdateApplySummary();
            styleSummaryScroll.Visibility = Visibility.Visible;
            photoGrid.Children.Clear(); photoGrid.RowDefinitions.Clear(); photoHost.ChangeView(null, 0, null);
            if (choice.IsPublic)
            {
                currentPrivateStyle = null;
                currentPublicStyle = null;
                selectedBackgrounds.Clear();
                backgroundMediaStyleId = null;
                backgroundPanel!.Visibility = Visibility.Collapsed;
                var publicText = choice.Public?.Background;
                bool publicHasBackground = !string.IsNullOrEmpty(publicText?.Sha256);
                styleTitle.Text = choice.Name + " · 公共风格";
                ShowSourceStyleName(choice.SourceStyleName);
                styleSummary.Text = string.IsNullOrWhiteSpace(choice.Public?.Summary)
                    ? "公共风格展示封面；下方可选择本次拍摄背景，应用后本次随机引用一张隐藏风格参考。"
                    : choice.Public!.Summary!.Trim();
                photoHost.Visibility = Visibility.Collapsed;
                publicInfo.Visibility = Visibility.Visible;
                if (publicInfo.Child is TextBlock publicTip) publicTip.Text = "这里展示风格封面；下方选择本次拍摄背景，纯色棚拍只显示类型标签，不放大空背景。";
                publicCoverHint.Text = "双击封面放大";
                publicCoverPanel.Visibility = Visibility.Visible; publicCoverFrame.Visibility = Visibility.Visible; publicCoverHint.Visibility = Visibility.Visible;
                publicCoverImage.Source = null; publicCoverPath = null;
                try
                {
                    var backgroundCover = await LoadChoiceCoverAsync(choice);
                    if (!ct.IsCancellationRequested && !string.IsNullOrWhiteSpace(backgroundCover))
                    {
                        publicCoverImage.Source = await LocalBitmap.LoadAsync(backgroundCover, decodeWidth: 600, ct);
                    }
                }
                catch (OperationCanceledException) { }
                catch { }
                try
                {
                    var backgrounds = await client.PublicBackgroundsAsync(choice.Public!, ct);
                    if (backgrounds.Count > 0)
                    {
                        ShowBackgroundPickerInner(choice.Public!.PublicId, choice.Name, backgrounds, choice.Public, ct);
                        if (publicInfo.Child is TextBlock visibleTip)
                            visibleTip.Text = "这里列出这个公共风格的全部已抽取背景；可多选，系统按点选顺序轮换，环境型背景可点「查看背景」放大。";
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception exception)
                {
                    Logger.Write($"公共风格背景列表读取失败（{choice.Name}）：{exception.Message}");
                }
                if (ct.IsCancellationRequested) return;
                // Reached when the background list was empty or failed, and the
                // style has no single background hash either. The panel is then shown with an
                // explanatory message instead of an empty list.
                if (selectedBackgrounds.Count == 0 && !publicHasBackground)
                {
                    backgroundRows.Clear(); backgroundList!.Children.Clear();
                    backgroundPanel!.Visibility = Visibility.Visible;
                    backgroundScroll!.Visibility = Visibility.Collapsed;
                    backgroundHint!.Text = "没有可拍摄背景。请先去风格库给这个风格提取背景，再回来拍摄。";
                }
                // Applying is allowed when at least one background is selected or the public style
                // carries its own background hash.
                SetCanApplyStyle(selectedBackgrounds.Count > 0 || publicHasBackground);
                UpdateApplySummary();
                try
                {
                    publicCoverPath = await client.PublicCoverAsync(choice.Public!, backgroundOnly: false, ct);
                    // The cover download may finish after the user picked another style; checking
                    // here keeps a stale image from replacing the newer choice.
                    if (ct.IsCancellationRequested) return;
                    publicCoverImage.Source = await LocalBitmap.LoadAsync(publicCoverPath, decodeWidth: 600, ct);
                }
                catch (OperationCanceledException) { }
                catch
                {
                    // On the fallback path a cover already shown from the earlier background load
                    // is kept. The background fetch runs only when nothing is displayed yet and
                    // the style actually has a background hash.
                    if (publicCoverImage.Source is not null) return;
                    if (!publicHasBackground) return;
                    try
                    {
                        publicCoverPath = await client.PublicBackgroundAsync(choice.Public!, false, ct);
                        // The hint is set before the cancellation check, so a cancelled fallback
                        // can still change this text even though the image is left alone.
                        publicCoverHint.Text = "封面读取失败 · 显示当前背景";
                        if (ct.IsCancellationRequested) return;
                        publicCoverImage.Source = await LocalBitmap.LoadAsync(publicCoverPath, decodeWidth: 600, ct);
                    }
                    catch (OperationCanceledException) { }
                    catch
                    {
                        if (publicCoverImage.Source is null) publicCoverHint.Text = "背景/封面读取失败";
                    }
                }
                // The public branch ends here; everything below handles private styles only.
                return;
            }
            // If the refresh fails, the style cached in the choice is used as it is. Only
            // cancellation stops the method, through the check on the next line.
            var style = choice.Private!; try { style = await client.GetAsync(style.StyleId, ct); } catch (OperationCanceledException) { } catch (Exception exception) { Logger.Write($"拍照片页刷新风格背景失败（{style.Name}）：{exception.Message}"); }
            if (ct.IsCancellationRequested) return;
            currentPrivateStyle = style;
            publicCoverPanel.Visibility = Visibility.Visible; publicCoverFrame.Visibility = Visibility.Visible; publicCoverHint.Visibility = Visibility.Visible;
            publicCoverImage.Source = null; publicCoverPath = null;
            try
            {
                var backgroundCover = await LoadChoiceCoverAsync(choice);
                if (!ct.IsCancellationRequested && !string.IsNullOrWhiteSpace(backgroundCover))
                {
                    publicCoverImage.Source = await LocalBitmap.LoadAsync(backgroundCover, decodeWidth: 600, ct);
                }
            }
            catch (OperationCanceledException) { }
            catch { }
            if (ct.IsCancellationRequested) return;
            photoHost.Visibility = Visibility.Collapsed;
            publicInfo.Visibility = Visibility.Visible;
            if (publicInfo.Child is TextBlock privateTip) privateTip.Text = "这里展示风格封面；下方选择本次拍摄背景，纯色棚拍只显示类型标签，不放大空背景。应用后本次随机引用一张风格参考，同一任务共用。";
            styleTitle.Text = style.Name + " · 按风格拍摄";
            ShowSourceStyleName(null);
            styleSummary.Text = string.IsNullOrWhiteSpace(style.Summary) ? "应用后按风格分析搭配、妆发和拍摄；本次随机引用一张风格照片，同一任务共用。":style.Summary.Trim();
            ShowBackgroundPickerInner(style.StyleId, style.Name, style.Backgrounds ?? Array.Empty<StyleBackground>(), null, ct);
            SetCanApplyStyle(selectedBackgrounds.Count > 0);
            UpdateApplySummary();
            publicCoverHint.Text = string.IsNullOrEmpty(style.Cover?.Sha256) ? "未设置封面 · 显示风格首图" : "双击封面放大";
            try
            {
                // The cover from LoadChoiceCoverAsync may already be shown at this point. It is replaced only when
                // ChooseStylePreviewImageAsync returns a non-blank path.
                var backgroundCover = await ChooseStylePreviewImageAsync(style, ct);
                if (!ct.IsCancellationRequested && !string.IsNullOrWhiteSpace(backgroundCover))
                {
                    publicCoverPath = backgroundCover;
                    publicCoverImage.Source = await LocalBitmap.LoadAsync(publicCoverPath, decodeWidth: 600, ct);
                }
                // A blank or missing path does not throw, so the failure hint is also set here,
                // not only in the catch.
                if (publicCoverImage.Source is null) publicCoverHint.Text = "背景/封面读取失败";
            }
            catch (OperationCanceledException) { }
            catch { if (publicCoverImage.Source is null) publicCoverHint.Text = "背景/封面读取失败"; }
        }

        internal void SelectPhotoStyle(int index)
        {
            selectedStyle = index;
            HighlightSelectedStyle();
            // Fire-and-forget call. Overlapping runs are kept apart by the per-call token that
            // ApplyChoiceAsync creates, not by awaiting here.
            _ = ApplyChoiceAsync(index);
        }
    }

#if false // second copy: RenderMoreStyleChoices (.StylePickerBackgrounds) hooks the row's click itself
    private sealed class StyleButtonClick
    {
        public int index;
        public StylePickerState session;

        internal void OnClick(object sender, RoutedEventArgs e) => session.SelectPhotoStyle(index);
    }
#endif

    private sealed class PreviewActions
    {
        public TextBlock hintText;
        public Grid overlay;
        public string path;
        public StylePickerState session;

        internal async Task FlashTextAsync(string message)
        {
            hintText.Text = message;
            await Task.Delay(2400);
            // The hint is restored only if no newer message replaced it during the 2.4 s delay and
            // this overlay is still the open preview. Otherwise the reset would overwrite a later
            // flash or touch a closed preview.
            if (hintText.Text == message && session.previewOverlay == overlay) hintText.Text = "点击画面或 Esc 关闭";
        }

        internal async Task CopyAsync()
        {
            try
            {
                var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
                var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetBitmap(Windows.Storage.Streams.RandomAccessStreamReference.CreateFromFile(file));
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
                // Flush keeps the clipboard content available after the app exits.
                Windows.ApplicationModel.DataTransfer.Clipboard.Flush();
                await FlashTextAsync("已复制到剪贴板");
            }
            catch (Exception exception)
            {
                Logger.Write($"预览复制失败：{exception.Message}");
                await FlashTextAsync($"复制失败：{exception.Message}");
            }
        }

        internal async Task SaveAsAsync()
        {
            try
            {
                var destination = await FilePickerHelpers.PickSaveImageAsync(App.MainWindowHandle, Path.GetFileNameWithoutExtension(path), Path.GetExtension(path));
                if (destination is not null)
                {
                    bool copiedToDestination = false;
                    // A plain file copy is tried first. The StorageFile copy is the fallback when
                    // the picked location can't be written through a normal path.
                    try { File.Copy(path, destination.Path, overwrite: true); copiedToDestination = true; } catch { }
                    if (!copiedToDestination)
                    {
                        var source = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
                        await source.CopyAndReplaceAsync(destination);
                    }
                    await FlashTextAsync($"已另存为：{destination.Name}");
                }
            }
            catch (Exception exception)
            {
                Logger.Write($"预览另存为失败：{exception.Message}");
                await FlashTextAsync($"另存为失败：{exception.Message}");
            }
        }

        internal async void OnCopyButtonClick(object sender, RoutedEventArgs e) => await CopyAsync();

        internal async void OnSaveAsButtonClick(object sender, RoutedEventArgs e) => await SaveAsAsync();

        internal async void OnCopyMenuClick(object sender, RoutedEventArgs e) => await CopyAsync();

        internal async void OnSaveAsMenuClick(object sender, RoutedEventArgs e) => await SaveAsAsync();

        internal async void OnCopyAccelerator(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs e)
        {
            // Marking the event handled first stops the accelerator from also reaching other
            // handlers while the copy is awaited.
            e.Handled = true;
            await CopyAsync();
        }

        internal void ClosePreview()
        {
            // The method does nothing when another preview has replaced this one, so a late tap or
            // Esc on an old overlay cannot close the new preview.
            if (session.previewOverlay != overlay || session.dialogRoot is null) return;
            session.previewOverlay = null;
            session.dialogRoot.Children.Remove(overlay);
        }

        internal void OnOverlayTapped(object sender, TappedRoutedEventArgs e) => ClosePreview();

        internal void OnOverlayKeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key != Windows.System.VirtualKey.Escape) return;
            e.Handled = true; ClosePreview();
        }

        internal void OnCloseClick(object sender, RoutedEventArgs e) => ClosePreview();
    }

#if false // second copies: ShowBackgroundPickerInner's row handlers and RenderCoverBatchAsync (.StylePickerBackgrounds) are built
    private sealed class BackgroundRowContext
    {
        public string key;
        public string styleName;
        public CancellationToken ct;
        public StylePickerState session;
    }

    private sealed class BackgroundRowActions
    {
        public StyleBackground background;
        public BackgroundRowContext row;

        internal async void OnSelectClick(object sender, RoutedEventArgs e)
        {
            await row.session.ToggleBackgroundAsync(row.key, row.styleName, background, row.ct);
        }

        internal async void OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            // Double-clicking an unselected row selects it first, so the preview path below
            // belongs to this background. An already selected row is not toggled off.
            if (!row.session.selectedBackgrounds.Any(item => string.Equals(item.BackgroundId, background.BackgroundId, StringComparison.Ordinal)))
                await row.session.ToggleBackgroundAsync(row.key, row.styleName, background, row.ct);
            if (!string.IsNullOrWhiteSpace(row.session.selectedBackgroundPreviewPath))
                await row.session.ShowPreviewOverlayAsync(row.session.selectedBackgroundPreviewPath);
        }
    }

    private sealed class CoverThumbnailLoader
    {
        public SemaphoreSlim gate;
        public StylePickerState session;

        internal async Task LoadAsync((Image image, PhotoStyleChoice choice) item)
        {
            // The shared semaphore limits how many thumbnails load at once. Waiting on it ends
            // with no retry if the page lifetime is cancelled.
            try { await gate.WaitAsync(session.owner.lifetime.Token); }
            catch (OperationCanceledException) { return; }
            try
            {
                Exception? last = null;
                // There are two attempts in total, with a 250 ms pause after the first failure
                // only. Cancellation is rethrown right away and never retried.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    try
                    {
                        var path = await session.LoadChoiceCoverAsync(item.choice);
                        item.image.Source = await LocalBitmap.LoadAsync(path, decodeWidth: 120, session.owner.lifetime.Token);
                        return;
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception exception)
                    {
                        last = exception;
                        if (attempt == 0) await Task.Delay(250, session.owner.lifetime.Token);
                    }
                }
                // The failure is logged only after both attempts fail. A success returns earlier,
                // and the finally block still releases the gate.
                Logger.Write("风格封面读取失败：" + item.choice.Name + "：" + last?.Message);
            }
            catch (OperationCanceledException) { }
            catch { }
            finally { gate.Release(); }
        }
    }
#endif

    private sealed partial class AccountScope
    {
        public CancellationTokenSource lifetime;
        public string token;
        public string baseUrl;
        public SemaphoreSlim gate;
        public CancellationTokenSource previews;
        public bool video;
        public CancellationTokenSource selection;

        internal void EnsureSameAccount()
        {
            lifetime.Token.ThrowIfCancellationRequested();
            // Here the base URL comes from the environment variable first, then the settings
            // value, then the built-in default. Any change to the token or the URL since this
            // scope was made counts as an account switch.
            if (token != Services.Settings.CloudAccountToken
                || baseUrl != (Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl ?? "https://cloud.example:18444/cloud"))
                throw new OperationCanceledException("账号已切换，请重新选择。");
        }

        internal void OnCancelClick(object sender, RoutedEventArgs e) => lifetime.Cancel();

        /// <summary>
        /// Closing the dialog cancels only the preview loads. The scope lifetime itself is
        /// cancelled only by the cancel button.
        /// </summary>
        internal void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => previews.Cancel();
    }

    private sealed partial class GarmentAssetPickerState
    {
        public string root;
        public CloudGarmentClient client;
        public ListView products;
        public List<JsonElement> allProducts;
        public TextBox search;
        public Grid layout;
        public CancellationTokenSource productRequest;
        public int productVersion;
        public bool loading;
        public int offset;
        public TextBlock title;
        public TextBlock status;
        public Button moreProducts;
        public ComboBox groupPicker;
        public List<JsonElement> records;
        public int assetCount;
        public GridView assets;
        public string garment;
        public Button moreAssets;
        public ContentDialog dialog;
        public string gidSelected;
        public string id;
        public AccountScope scope;
    }
}
