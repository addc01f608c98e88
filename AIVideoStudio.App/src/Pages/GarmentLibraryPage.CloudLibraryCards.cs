using AIVideoStudio.App.Platform;
using static AIVideoStudio.App.Services;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.System;

namespace AIVideoStudio.App.Pages;

/// <summary>云端服装库：预览 / 装载到试穿台 / 恢复 / 删除。</summary>
public sealed partial class GarmentLibraryPage : Page
{
    async void OnPreviewDoubleTapped(object sender, DoubleTappedRoutedEventArgs args)
    {
        args.Handled = true;
        await PreviewAsync(_menuAsset);
    }

    async void OnRestoreClick(object sender, RoutedEventArgs args)
    {
        await ChangeBoardTrashAsync(_menuAsset, "restore");
    }

    async void OnPurgeClick(object sender, RoutedEventArgs args)
    {
        await ChangeBoardTrashAsync(_menuAsset, "permanent-delete");
    }

    async void OnDeleteClick(object sender, RoutedEventArgs args)
    {
        // Logs both ids; the deletion acts on the menu's asset, not on the card selection.
        var id = _menuAsset;
        var selectedGarment = GarmentId();
        Logger.Write($"删除当前搭配：menuAsset={id}, cardSelected={selectedGarment}");
        await ChangeBoardTrashAsync(id, "delete");
    }

#if false // second copy: the style card's 查看搭配素材 (GroupStyleGallery, .StyleGallery.cs) opens the selected board's materials
    async void OpenMaterialsClick(object sender, RoutedEventArgs e)
    {
        await OpenMaterialsAsync(GarmentId());
    }
#endif

    async void ApplyPhotoClick(object sender, RoutedEventArgs e)
    {
        await OpenLookWorkspaceAsync(GarmentId(), _menuTitle, true);
    }

    async void ApplyVideoClick(object sender, RoutedEventArgs e)
    {
        await OpenLookWorkspaceAsync(GarmentId(), _menuTitle, false);
    }

#if false // second copy: OnDeleteClick deletes the board of the card it is pressed on
    async void RemoveLookClick(object sender, RoutedEventArgs e)
    {
        await ChangeBoardTrashAsync(_menuAsset, "delete");
    }
#endif

    /// <summary>视频卡：按 16:9 撑高画框，点击播放后下载原视频并就地播放；返回封面加载任务。</summary>
    Func<Task> LoadVideoPreview(string id, Grid videoFrame, Image poster, TextBlock loading, MediaPlayerElement player, Button play)
    {
        // The garment is captured at setup so a playback started after the user switches garments
        // is ignored instead of attaching media from the old list.
        var garment = _garment;
        videoFrame.SizeChanged += (_, e) => SetGalleryAspectHeight(videoFrame, e.NewSize.Width, 16.0 / 9.0);
        play.Click += async (_, _) =>
        {
            await RunPreviewAsync(async () =>
            {
                var path = await OriginalImageFileAsync(id);
                CheckIdentity();
                if (_garment == garment)
                {
                    // One player per id is kept and reused, so pressing play again does not open a
                    // second source for the same video.
                    if (!_videoPlayers.TryGetValue(id, out var mediaPlayer))
                    {
                        mediaPlayer = new MediaPlayer();
                        mediaPlayer.MediaFailed += MediaFailed;
                        mediaPlayer.Source = MediaSource.CreateFromUri(new Uri(path));
                        _videoPlayers[id] = mediaPlayer;
                    }
                    player.SetMediaPlayer(mediaPlayer);
                    player.Visibility = Visibility.Visible;
                    play.Visibility = Visibility.Collapsed;
                    mediaPlayer.Play();
                }
            });
        };
        // The poster load is returned rather than started here, letting the caller decide when
        // covers load.
        return () => FillVideoPosterAsync(poster, loading, id, garment);
    }


    /// <summary>把云端搭配板送进穿搭照片页的拍摄搭配，等待者选择照片/视频参考后生成。</summary>
    Task OpenLookWorkspaceAsync(string board, string title, bool photo)
    {
        return RunAsync(async () =>
        {
            var service = App.ViewModel ?? throw new InvalidOperationException("拍摄页面尚未就绪，请稍后再试。");
            // The product's own record must still be readable; its target scope goes on with the board.
            var product = _demo ? default : await _client!.GetGarmentAsync(_garment!);
            if (!_demo && Text(product, "garment_id") != _garment) throw new InvalidOperationException("这件商品的原始档案暂时不可用，请刷新后重试。");
            // In demo mode a board whose preview already comes from a local file is used directly;
            // otherwise the original is downloaded.
            var path = _demo && _images.TryGetValue(board, out var image) && image.UriSource is { IsFile: true }
                ? image.UriSource.LocalPath
                : await OriginalImageFileAsync(board);
            // Both awaits can outlive the page or a garment switch, so cancellation and identity
            // are checked again before the workspace is changed.
            _lifetime.Token.ThrowIfCancellationRequested();
            CheckIdentity();
            // Loading a 176-pixel preview first makes an unreadable file fail here, before the
            // board is imported.
            await ImagePreviewFactory.LoadAsync(path, 176, _lifetime.Token);
            _lifetime.Token.ThrowIfCancellationRequested();
            CheckIdentity();
            service.Composer.ImportLookBoard(path, photo);
            // With no colour selected an empty string is passed on.
            var color = (ProductColorChoice.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
            // The catalog source needs a real cloud account, so demo mode imports the board
            // without one.
            if (!_demo)
            {
                // The environment variable overrides the configured cloud base URL, and the
                // account scope is derived from that URL and the token.
                var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL") ?? Services.Settings.CloudBaseUrl;
                service.Composer.SetCatalogSource(
                    new CatalogGenerationSource(_garment, board, color, CatalogMediaSync.AccountScope(baseUrl, Services.Settings.CloudAccountToken)) { TargetScope = Text(product, "target_scope") },
                    path, false);
            }
            service.StatusBar = $"已将「{title}」带入穿搭照片，请选择拍摄参考后生成。";
            service.RequestNavigation(photo ? "shoot-photo" : "shoot-video");
        });
    }

    void MediaFailed(MediaPlayer _, MediaPlayerFailedEventArgs args)
    {
        // Media failures can arrive off the UI thread, so the message is marshalled through the
        // dispatcher.
        DispatcherQueue.TryEnqueue(() => Message("视频播放失败：" + args.ErrorMessage, InfoBarSeverity.Error));
    }

#if false // second copy: GarmentLibraryPage.PreviewAndProducts.cs builds OriginalImageFileAsync
    async Task<string> OriginalImageFileAsync(string id)
    {
        try
        {
            var selectedGarment = _garment;
            var selectedScope = _scope;
            var selectedClient = _client;
            var token = _lifetime.Token;

            void EnsureCurrent()
            {
                token.ThrowIfCancellationRequested();
                CheckIdentity();
                // Any change of garment, scope or client since the call began means the download
                // belongs to a stale view, so it is abandoned as a cancellation rather than
                // reported as an error.
                if (_garment != selectedGarment || _scope != selectedScope || !ReferenceEquals(_client, selectedClient))
                {
                    throw new OperationCanceledException();
                }
            }

            EnsureCurrent();
            var item = _items.FirstOrDefault(value => Id(value) == id);
            // An id not in the loaded items has no profile to key on, so the bare id serves as the
            // cache key.
            if (item.ValueKind == JsonValueKind.Undefined)
            {
                return await ImagePreviewService.DownloadOriginalAsync(_imageCache, id, token,
                    ct => selectedClient.DownloadAsync(selectedGarment, id, ct));
            }

            // Items without an object-valued viewMediaProfile fall back to a fixed
            // original-renderer profile, so every listed item yields a scoped preview key.
            var profile = item.TryGetProperty("viewMediaProfile", out var configured)
                && configured.ValueKind is JsonValueKind.Object
                ? configured.Clone()
                : JsonDocument.Parse("{\"id\":\"original-preview\",\"schema\":\"view-media/v1\",\"renderer\":\"original\",\"backends\":[{\"id\":\"original\"}]}").RootElement.Clone();
            // The key folds in scope and garment, so the same id under another account or garment
            // never reuses a cached file.
            var key = ViewMediaCache.PreviewKey(id, selectedScope, selectedGarment, profile);
            return await ImagePreviewService.DownloadOriginalAsync(_imageCache, key, token,
                ct => selectedClient.DownloadAsync(selectedGarment, id, ct));
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown unchanged so callers can tell a dropped stale request from
            // a failure; all other errors are logged in full and surfaced only as a generic
            // message.
            throw;
        }
        catch (Exception error)
        {
            Logger.Write($"云端预览失败：{error}");
            throw new InvalidOperationException("云端请求失败");
        }
    }
#endif

#if false // uncalled, with the image preparation only it uses; calls ApplyTransparentPreview, which no file declares or describes
    async Task LoadProductImageAsync(string id, Image image, TextBlock loading, string garment, GarmentProductViewLoading.Request? request)
    {
        // Without a request there is no token, so loading and retries cannot be cancelled.
        var ct = request?.CancellationToken ?? CancellationToken.None;
        await GarmentProductViewLoading.ApplyAsync(
            image,
            loading,
            id,
            path => PrepareProductImage(path, ct),
            value =>
            {
                image.Source = value is CachedImagePreview preview
                    ? ImagePreviewFactory.Create(preview)
                    : new BitmapImage(new Uri((string)value));
                ApplyTransparentPreview();
            },
            retryCancellationToken: ct,
            shouldApply: () =>
                _garment == garment && image.IsLoaded
                && (request == null || _productViews.IsCurrent(request)));
    }

    Task<object> PrepareProductImage(string path, CancellationToken ct)
    {
        return ImagePreviewFactory.PrepareDescriptorTransformedAsync(
            path,
            ct,
            _ => VideoThumbnailCache.GetOrExtractAsync(path, ct));
    }
#endif
}
