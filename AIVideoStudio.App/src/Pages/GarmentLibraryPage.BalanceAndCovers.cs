using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.System;
using WinRT.Interop;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class GarmentLibraryPage : Page, IComponentConnector
    {
#if false // uncalled lesser copy of ProductGroupChanged (.GroupActions.cs), which the xaml hooks
        private async void OnListFilterChanged(object sender, RoutedEventArgs e)
        {
            var groupId = (ProductGroupFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            // Demo mode and the empty "all groups" tag filter the loaded list locally without
            // fetching a group.
            if (_demo || string.IsNullOrEmpty(groupId))
            {
                ApplyFiltersAndPaint();
                return;
            }

            await RunMaterialActionAsync(() => LoadProductGroupAsync(groupId, true)).ConfigureAwait(true);
        }
#endif

        // 余额不足时提示差额，不提交任务。
        private async Task<bool> EnsureBoardBalanceAsync(int feeCent, CancellationToken cancellationToken)
        {
            int? cents = await TryReadBalanceCentAsync(cancellationToken);
            // An unreadable balance (null) lets generation proceed; only a known balance below the
            // fee blocks it. Example: fee 350, balance 120 gives a shortfall of 230 cents, shown
            // as ¥2.30.
            if (!cents.HasValue || cents.Value >= feeCent)
            {
                return true;
            }
            int shortCent = feeCent - cents.Value;
            var content = new StackPanel { Spacing = 8 };
            content.Children.Add(new TextBlock
            {
                Text = "本次生成需要 " + feeCent
                    + " 分（¥" + (feeCent / 100m).ToString("0.00") + "），"
                    + "当前余额 " + cents.Value
                    + " 分（¥" + (cents.Value / 100m).ToString("0.00") + "），"
                    + "还差 " + shortCent + " 分（¥" + (shortCent / 100m).ToString("0.00") + "）。",
                TextWrapping = TextWrapping.Wrap
            });
            content.Children.Add(new TextBlock
            {
                Text = "请先充值后再生成；本次没有提交任务，也没有扣费。",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Opacity = .75
            });
            await new ContentDialog
            {
                Title = "余额不足",
                Content = content,
                CloseButtonText = "知道了",
                CloseButtonStyle = (Style)Application.Current.Resources["PrimaryActionButtonStyle"],
                DefaultButton = ContentDialogButton.Close,
                RequestedTheme = ElementTheme.Dark,
                XamlRoot = XamlRoot
            }.ShowAsync();
            return false;
        }

        // 模特图缩略预览共享图库门禁；每步之后确认卡片仍有效才写入。
        private async Task LoadModelPhotoPreviewAsync(string garment, JsonElement asset, Image image, int revision)
        {
            if (_demo || _client == null || _modelPhotoPreviewLife == null)
            {
                return;
            }

            var client = _client;
            var scope = _scope;
            var ct = _modelPhotoPreviewLife.Token;

            // The card is current only while the preview lifetime is live, the image is still
            // loaded, the client and scope captured at entry are unchanged, and the revision still
            // matches; any await can invalidate it.
            bool IsCurrent() =>
                !ct.IsCancellationRequested
                && image.IsLoaded
                && ReferenceEquals(_client, client)
                && _scope == scope
                && revision == _modelPhotoRevision;

            // An image that already has a source is left alone, so repeated load requests for the
            // same card do nothing.
            if (!IsCurrent() || image.Source != null)
            {
                return;
            }

            try
            {
                // The shared gallery gate bounds how many thumbnails are fetched and decoded at
                // once; the release in finally keeps a permit from leaking on an early return or
                // throw.
                await _galleryImageGate.WaitAsync(ct);
                try
                {
                    // Waiting on the gate can take long enough for the page to move on, so
                    // validity is checked again before any work.
                    if (!IsCurrent())
                    {
                        return;
                    }

                    // The key pairs the asset id with its payload sha256, so a changed file under
                    // the same id is decoded again rather than served from the cache.
                    string key = Id(asset) + "|" + Text(Payload(asset), "sha256");
                    if (!_modelPhotoPreviews.TryGetValue(key, out var bitmap))
                    {
                        string path = await CachedThumbnailFileAsync(client, scope, garment, asset, ct);
                        if (!IsCurrent())
                        {
                            return;
                        }

                        bitmap = new BitmapImage { DecodePixelWidth = 400 };
                        using (var file = File.OpenRead(path))
                        using (var stream = file.AsRandomAccessStream())
                        {
                            await bitmap.SetSourceAsync(stream);
                            // The bitmap is cached only after a successful decode by a
                            // still-current load; a stale result is discarded, not stored.
                            if (!IsCurrent())
                            {
                                return;
                            }
                            _modelPhotoPreviews[key] = bitmap;
                        }
                    }

                    if (IsCurrent())
                    {
                        image.Source = bitmap;
                    }
                }
                finally
                {
                    _galleryImageGate.Release();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Services.Logger.Write("模特图缩略预览失败：" + ex.Message);
                // Only the first failure per warning flag raises the banner; later failures are
                // logged only, so one bad batch does not stack messages.
                if (IsCurrent() && !_modelPhotoPreviewWarning)
                {
                    _modelPhotoPreviewWarning = true;
                    Message("部分缩略图加载失败，可刷新重试或点击打开原图。", InfoBarSeverity.Warning);
                }
            }
        }

        // 商品卡封面：先用缓存，再读本地原图，最后退回缓存缩略图。
        private async Task LoadProductCoverAsync(string garmentId, List<JsonElement> records, Image cover, TextBlock placeholder, TextBlock counts, CancellationToken ct)
        {
            var scope = _scope;
            if (ct.IsCancellationRequested || !cover.IsLoaded)
            {
                return;
            }
            CheckIdentity();

            // Counts and the cover choice skip assets whose source is deleted, so removed items
            // are neither counted nor picked as cover.
            var assets = records.Where(x => Text(x, "kind") == "ASSET" && !IsSourceDeleted(x)).ToList();
            int CountOf(string type) => assets.Count(x => Text(x, "asset_type") == type);

            counts.Text = $"搭配 {CountOf("LOOK_BOARD")}  ·  模特图 {CountOf("MODEL_PHOTO")}  ·  视频 {CountOf("VIDEO")}";

            var coverAsset = GarmentDisplayCover.Select(assets);
            // No selectable cover asset clears any earlier image and shows the placeholder
            // instead.
            if (coverAsset.ValueKind != JsonValueKind.Object)
            {
                cover.Source = null;
                placeholder.Visibility = Visibility.Visible;
                placeholder.Text = "待添加商品图片";
                return;
            }

            var coverId = Id(coverAsset);
            // A cached cover bitmap is reused first; demo mode only reads the in-memory image set
            // and never touches files or the client.
            if (_productCoverImages.TryGetValue(coverId, out var cached))
            {
                cover.Source = cached;
            }
            else if (_demo && _images.TryGetValue(coverId, out var demoImage))
            {
                cover.Source = demoImage;
            }
            else if (!_demo)
            {
                var path = LocalOriginalPath(coverAsset, scope, false);
                if (path != null)
                {
                    try
                    {
                        using (var file = File.OpenRead(path))
                        using (var stream = file.AsRandomAccessStream())
                        {
                            var bitmap = new BitmapImage { DecodePixelWidth = 560 };
                            await bitmap.SetSourceAsync(stream);
                            // Decoding yields, so cancellation, unload and a scope change are
                            // checked before the bitmap is cached or shown.
                            if (ct.IsCancellationRequested || !cover.IsLoaded || _scope != scope)
                            {
                                return;
                            }
                            CheckIdentity();
                            _productCoverImages[coverId] = bitmap;
                            cover.Source = bitmap;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch
                    {
                    }
                }

                // This thumbnail fallback runs when no local original exists or the original
                // failed to load.
                if (cover.Source == null)
                {
                    var thumbnail = await CachedThumbnailFileAsync(_client, scope, garmentId, coverAsset, ct);
                    if (ct.IsCancellationRequested || !cover.IsLoaded || _scope != scope)
                    {
                        return;
                    }
                    CheckIdentity();
                    var bitmap = new BitmapImage(new Uri(thumbnail)) { DecodePixelWidth = 400 };
                    if (ct.IsCancellationRequested || !cover.IsLoaded || _scope != scope)
                    {
                        return;
                    }
                    CheckIdentity();
                    _productCoverImages[coverId] = bitmap;
                    cover.Source = bitmap;
                }
            }

            // The placeholder is hidden only once a source is set; when every path fails it keeps
            // its current state.
            if (cover.Source != null)
            {
                placeholder.Visibility = Visibility.Collapsed;
            }
        }
    }
}
