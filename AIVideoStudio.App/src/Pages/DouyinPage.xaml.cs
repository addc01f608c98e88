/*
 * Downloads a video from a pasted Douyin or TikTok link into the local downloads directory, and
 * lists the videos already saved there. OnDownload checks the link, blocks overlapping runs with
 * _busy and calls RunAsync. RunAsync starts or reuses a web view sniffer, opens the page, waits
 * for a candidate media URL, then streams that URL to disk using request headers and a file name
 * taken from the page. The sniffer and the cancellation source are state shared across runs:
 * leaving the page cancels the download and drops the sniffer, so the next run builds a new one.
 * Any downloaded file, whether the latest result or a listed item, can be handed to the composer
 * as its reference video, which briefly swaps in this page's trim prompt callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel.DataTransfer;

namespace AIVideoStudio.App.Pages;

/// <summary>「下载」页：粘贴抖音 / TikTok 的分享链接或文案，用内置浏览器打开视频页、观察它实际发出的请求找出视频直链，
/// 再下到本机素材目录（AppPaths.DownloadsDirectory）。
/// 下好的视频会列在页面下方，可以直接「用作参考视频」填进「新建任务」。</summary>
public sealed partial class DouyinPage : Page
{
    public DouyinPage()
    {
        InitializeComponent();
        // Hooked here rather than in OnNavigatedTo so that every unload tears down the download
        // and the browser, however the page is left.
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Upper bound on how long WaitForCandidateAsync polls for a sniffed URL before it falls back
    /// to reading the page state and then the video element.
    /// </summary>
    private static readonly TimeSpan SniffTimeout = TimeSpan.FromSeconds(25);

    /// <summary>
    /// Created lazily by RunAsync and reused by later downloads until OnUnloaded clears it.
    /// </summary>
    private DouyinWebSniffer? _sniffer;
    private CancellationTokenSource? _downloadCts;
    /// <summary>
    /// Set only for the span of one OnDownload run. Because the handler is async void, a second
    /// click could otherwise start a parallel run on the same sniffer.
    /// </summary>
    private bool _busy;

    /// <summary>最近一次下载成功的文件路径，供「用作参考视频」用。</summary>
    private string? _lastPath;

    /// <summary>离开页面时取消正在进行的下载，并释放内置浏览器。</summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Cancelling makes the pending RunAsync throw OperationCanceledException, which OnDownload
        // reports as a cancellation. Nulling the sniffer makes the ??= in RunAsync build a fresh
        // one next time.
        _downloadCts?.Cancel();
        _sniffer?.Detach();
        _sniffer = null;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        RefreshList();
        // Fire-and-forget. The method catches its own failures, so a discarded task cannot surface
        // an unobserved error here.
        _ = TryPrefillFromClipboardAsync();
    }

    private void OnRefreshList(object sender, RoutedEventArgs e) => RefreshList();

    /// <summary>重新列出素材目录里已有的视频。每次进入页面重新列，能立刻反映别处刚存进来的文件。</summary>
    private void RefreshList()
    {
        var items = DownloadedAssetViewModel.LoadAll();
        FileList.ItemsSource = items;
        FileList.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        EmptyHint.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        EmptyHint.Text = "素材目录里还没有下载过视频（目录：" + AppPaths.DownloadsDirectory + "）。";
        // Not awaited, so the list shows at once and thumbnails appear as each extraction
        // finishes.
        _ = FillThumbnailsAsync(items);
    }

    /// <summary>逐个给素材抽缩略图，抽出来后写回 ThumbnailPath，界面通过属性变更通知刷新。顺序抽、不并发。</summary>
    private async Task FillThumbnailsAsync(IReadOnlyList<DownloadedAssetViewModel> items)
    {
        foreach (var item in items)
        {
            // Stays on the UI thread so the bound ThumbnailPath is set from the dispatcher. A null
            // result leaves the item without a thumbnail.
            var thumbnail = await VideoThumbnailCache.GetOrExtractAsync(item.Path).ConfigureAwait(true);
            if (thumbnail is not null)
            {
                item.ThumbnailPath = thumbnail;
            }
        }
    }

    /// <summary>对已经下过的一条，直接当参考视频用（不用再粘贴一遍链接）。</summary>
    private async void OnUseExistingAsReference(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: DownloadedAssetViewModel asset })
        {
            await UseAsReferenceAsync(asset.Path).ConfigureAwait(true);
        }
    }

    /// <summary>打开这条素材所在的文件夹，顺便把文件选中。</summary>
    private void OnOpenExistingFolder(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: DownloadedAssetViewModel asset })
        {
            RevealInExplorer(asset.Path);
        }
    }

    private async void OnUseAsReference(object sender, RoutedEventArgs e)
    {
        // _lastPath is only set after a successful download on this page instance. Before that,
        // the button does nothing.
        var path = _lastPath;
        if (path is null)
        {
            return;
        }

        await UseAsReferenceAsync(path).ConfigureAwait(true);
    }

    private void OnOpenResultFolder(object sender, RoutedEventArgs e)
    {
        var path = _lastPath;
        if (path is not null)
        {
            RevealInExplorer(path);
        }
    }

    /// <summary>把一个本机视频填进「新建任务」的参考视频位置。
    /// 填入后借用 ComposerPage 的截取框检查视频时长；检查期间临时换掉 Composer 的截取提示回调，结束后还原。
    /// 用户放弃截取时只在状态栏提示，不跳转；成功则跳到新建任务页。</summary>
    private async Task UseAsReferenceAsync(string path)
    {
        // The file may have been deleted outside the app since the list was built, so the list is
        // refreshed to drop it.
        if (!File.Exists(path))
        {
            ShowStatus("这个文件已经不在了：" + path, isError: true);
            RefreshList();
            return;
        }

        var main = App.ViewModel;
        if (main is null)
        {
            ShowStatus("主视图还没准备好，稍后再试。", isError: true);
            return;
        }

        // The path is set before the timestamp check, because CheckSelectedVideoTimestampAsync
        // works on the composer's selected video.
        main.Composer.SetVideoPath(path);

        // The composer's own prompt callback is saved and replaced with one bound to this page's
        // XamlRoot, so the trim dialog opens over this page.
        var previousPrompt = main.Composer.ReferenceVideoTrimPromptRequested;
        main.Composer.ReferenceVideoTrimPromptRequested = prompt => ComposerPage.ShowVideoTrimPromptAsync(XamlRoot, prompt);
        bool selected;
        try
        {
            selected = await main.Composer.CheckSelectedVideoTimestampAsync();
        }
        finally
        {
            // Restored in finally, so the composer keeps its own callback even if the check
            // throws.
            main.Composer.ReferenceVideoTrimPromptRequested = previousPrompt;
        }

        if (!selected)
        {
            // A null Video.Path after the check is reported as a cancelled selection. Otherwise
            // the composer's SubmitError is shown.
            main.StatusBar = main.Composer.Video.Path is null ? "未截取视频，已取消这次选入。" : main.Composer.SubmitError;
            return;
        }

        main.StatusBar = "已把「" + Path.GetFileName(path) + "」填进参考视频。";
        main.RequestNavigation("composer");
    }

    /// <summary>在资源管理器里定位这个文件（选中它）。</summary>
    private void RevealInExplorer(string path)
    {
        try
        {
            // explorer.exe /select,"path" opens the containing folder with the file highlighted.
            // The quotes keep paths with spaces intact.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"")
            {
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            Services.Logger.Write("打开素材所在文件夹失败：" + ex.Message);
            ShowStatus("打开文件夹失败：" + ex.Message, isError: true);
        }
    }

    /// <summary>双击一条已下载素材就用系统默认程序打开播放。</summary>
    private void OnPlayExisting(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: DownloadedAssetViewModel asset })
        {
            return;
        }

        try
        {
            // UseShellExecute lets the shell choose the program registered for the file type.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(asset.Path) { UseShellExecute = true });
            ShowStatus($"正在打开「{asset.FileName}」…", isError: false);
        }
        catch (Exception ex)
        {
            Services.Logger.Write($"播放下载素材失败：{ex.Message}");
            ShowStatus($"打不开这个文件：{ex.Message}", isError: true);
        }
    }

    /// <summary>「粘贴」按钮：从剪贴板读一段文字填进链接框；剪贴板里没有文字或读取失败时提示手动粘贴。</summary>
    private async void OnPasteFromClipboard(object sender, RoutedEventArgs e)
    {
        try
        {
            var content = Clipboard.GetContent();
            // A clipboard holding only non-text data gets the same message as empty text.
            if (!content.Contains(StandardDataFormats.Text))
            {
                ShowStatus("剪贴板里没有文字。请手动粘贴链接。", isError: true);
                return;
            }

            var text = await content.GetTextAsync();
            if (string.IsNullOrWhiteSpace(text))
            {
                ShowStatus("剪贴板里没有文字。请手动粘贴链接。", isError: true);
                return;
            }

            // Trimmed so stray whitespace or line breaks around the copied text don't reach
            // TryNormalize.
            LinkBox.Text = text.Trim();
        }
        catch (Exception ex)
        {
            ShowStatus($"读剪贴板失败：{ex.Message}。请手动粘贴链接。", isError: true);
        }
    }

    /// <summary>进入页面时，如果链接框还空着、剪贴板里又是一条能识别的链接，就预先填进去。
    /// 读不到就静默放弃，「粘贴」按钮兜底。</summary>
    private async Task TryPrefillFromClipboardAsync()
    {
        // Never overwrites text the user has already entered.
        if (!string.IsNullOrWhiteSpace(LinkBox.Text))
        {
            return;
        }

        try
        {
            var content = Clipboard.GetContent();
            if (!content.Contains(StandardDataFormats.Text))
            {
                return;
            }

            var text = await content.GetTextAsync();
            // Requires the text to be a recognisable link, so unrelated clipboard text is not
            // dropped into the box. The second empty check guards against typing that happened
            // while GetTextAsync was awaiting.
            if (!string.IsNullOrWhiteSpace(text)
                && DouyinLink.TryNormalize(text, out _, out _)
                && string.IsNullOrWhiteSpace(LinkBox.Text))
            {
                LinkBox.Text = text.Trim();
            }
        }
        catch
        {
            // 读不出来就算了，不弹窗打断用户；按钮还在那儿。
        }
    }

    private async void OnDownload(object sender, RoutedEventArgs e)
    {
        if (_busy)
        {
            return;
        }

        // TryNormalize turns the pasted text into a URL plus a site, or gives an error message. A
        // null message falls back to a generic one.
        if (!DouyinLink.TryNormalize(LinkBox.Text, out var url, out var error, out var site))
        {
            ShowStatus(error ?? "链接不对。", isError: true);
            return;
        }

        _busy = true;
        DownloadButton.IsEnabled = false;
        Progress.Visibility = Visibility.Visible;
        Progress.Value = 0;
        ResultCard.Visibility = Visibility.Collapsed;

        // The previous run's source is disposed before being replaced. Only the newest source is
        // reachable from OnUnloaded.
        _downloadCts?.Dispose();
        _downloadCts = new CancellationTokenSource();

        try
        {
            var path = await RunAsync(url, site, _downloadCts.Token).ConfigureAwait(true);
            // Only a non-null path updates the result card and _lastPath. The previous result card
            // stays hidden otherwise.
            if (path is not null)
            {
                _lastPath = path;
                var fileInfo = new FileInfo(path);
                // Size in MB to one decimal place: 5,242,880 bytes / 1024 / 1024 = 5.0 MB.
                ResultText.Text = $"已下载：{fileInfo.Name}（{fileInfo.Length / 1024d / 1024d:F1} MB，存在素材目录）。";
                ResultCard.Visibility = Visibility.Visible;
                ShowStatus("下载完成。可以点「用作参考视频」把它填进新建任务，也可以先去列表里留着。", isError: false);
                RefreshList();
            }
        }
        catch (VideoStudioException ex)
        {
            ShowStatus(ex.Message, isError: true);
        }
        catch (OperationCanceledException)
        {
            ShowStatus("已取消（离开这个页面会取消正在进行的下载）。", isError: true);
        }
        catch (Exception ex)
        {
            ShowStatus($"下载失败：{ex.Message}", isError: true);
        }
        finally
        {
            // Runs on success, error and cancellation alike, so the button is always re-enabled
            // for another attempt.
            _busy = false;
            DownloadButton.IsEnabled = true;
            Progress.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>主流程：建内置浏览器 → 导航到视频页 → 等它找到视频并观察实际用到的请求解析出直链 → 流式下到本机。
    /// 返回下载文件的路径。</summary>
    private async Task<string?> RunAsync(string url, VideoSite site, CancellationToken cancellationToken)
    {
        var platform = VideoSites.DisplayName(site);
        ShowStatus("正在启动内置浏览器…", isError: false);

        // Bound to the SnifferView control on this page, with log output sent to the shared
        // logger.
        _sniffer ??= new DouyinWebSniffer(SnifferView, Services.Logger.Write);
        // A failed start is turned into a VideoStudioException, which OnDownload shows as plain
        // text instead of a generic failure.
        if (!await _sniffer.InitializeAsync().ConfigureAwait(true))
        {
            throw new VideoStudioException(
                _sniffer.LastError + " 可能是这台机器没有 WebView2 Runtime（Windows 11 自带；Windows 10 可能需要装 Microsoft Edge WebView2 Runtime），也可能是内置浏览器这次没起来 —— 再点一次「开始下载」通常就好了。"
                + "不想折腾的话，可以先在别处把视频存成文件，再用「新建任务 → 选择视频」选进来。",
                "DouyinWebViewUnavailable");
        }

        ShowStatus($"正在打开{platform}页面并观察视频请求…（这一步可能要十几秒）", isError: false);
        _sniffer.Navigate(url, site);

        var candidate = await WaitForCandidateAsync(cancellationToken).ConfigureAwait(true);
        if (candidate is null)
        {
            // Item ③ about regional limits is added only for TikTok. The numbering skips it for
            // Douyin.
            throw new VideoStudioException(
                "没能从这条链接里找到视频。常见原因有几种："
                + "①这是图文作品（不是视频）；"
                + "②链接已失效，请重新复制；"
                + (site == VideoSite.TikTok ? "③该作品在你的网络/地区不可看（TikTok 有地区限制）；" : string.Empty)
                + $"④{platform}改版了，这个办法暂时取不到地址。可以先在别处把视频存成文件，再用「新建任务 → 选择视频」选进来。",
                "DouyinMediaNotFound");
        }

        Services.Logger.Write($"{platform}下载：选中 {candidate.Url}（{candidate.Reason}，得分 {candidate.Score}）");
        ShowStatus("正在下载视频…", isError: false);

        // Headers are built by the sniffer for this exact URL, so the download request matches
        // what the page itself sent.
        var headers = await _sniffer.BuildDownloadHeadersAsync(candidate.Url);
        var fileStem = await BuildFileStemAsync(candidate.Url, site);
        // Created on the UI thread, so progress reports are posted back to it and can set the bar
        // directly.
        var progress = new Progress<double>(value => Progress.Value = value);
        var downloader = new DouyinDownloader(Services.HttpClient, Services.Logger.Write);
        var path = await downloader.DownloadAsync(candidate.Url, AppPaths.DownloadsDirectory, fileStem, headers, progress, cancellationToken)
            .ConfigureAwait(true);

        // Sets the bar to its end value whatever the last reported progress was.
        Progress.Value = 1;
        Services.Logger.Write($"{platform}下载完成：{path}（{new FileInfo(path).Length / 1024d / 1024d:F1} MB）");
        return path;
    }

    /// <summary>在 SniffTimeout 内轮询，等嗅探到候选直链；超时后先从页面状态里找，再读页面里的 video 元素兜底。</summary>
    private async Task<DouyinMediaSniffer.Candidate?> WaitForCandidateAsync(CancellationToken cancellationToken)
    {
        // With a 25-second timeout and a 200 ms delay, the loop checks Best about 125 times before
        // falling back.
        var deadline = DateTime.UtcNow + SniffTimeout;
        while (DateTime.UtcNow < deadline)
        {
            // Cancellation can arrive here or inside Task.Delay. Either way it propagates as
            // OperationCanceledException to OnDownload.
            cancellationToken.ThrowIfCancellationRequested();
            var best = _sniffer!.Sniffer.Best;
            if (best is not null)
            {
                return best;
            }
            await Task.Delay(200, cancellationToken).ConfigureAwait(true);
        }

        // Runs only after the polling window has expired, and is then rechecked through the same
        // Best property.
        await _sniffer!.TryExtractFromPageStateAsync().ConfigureAwait(true);
        var fromState = _sniffer!.Sniffer.Best;
        if (fromState is not null)
        {
            return fromState;
        }

        // 最后兜底：读页面里 video 元素的地址。
        await _sniffer.TryReadVideoElementAsync().ConfigureAwait(true);
        // May still be null. RunAsync turns that into the not-found error.
        return _sniffer!.Sniffer.Best;
    }

    /// <summary>为下载文件取个好认的名字：优先用页面标题，取不到则用平台前缀加视频 ID；最后兜底时间戳，绝不为空。</summary>
    private async Task<string> BuildFileStemAsync(string mediaUrl, VideoSite site)
    {
        var title = await _sniffer!.ReadPageTitleAsync().ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(title))
        {
            return title!;
        }

        // The page URL is tried first, then the media URL, for an ID to name the file by.
        var awemeId = DouyinLink.ExtractAwemeId(_sniffer!.CurrentPageUrl) ?? DouyinLink.ExtractAwemeId(mediaUrl);
        var prefix = VideoSites.FileStemPrefix(site);
        // With no title, an ID gives "prefix-ID". With neither, the stem is the prefix plus local
        // time as yyyyMMdd-HHmmss, so it is never empty.
        return awemeId != null ? $"{prefix}-{awemeId}" : $"{prefix}-{DateTime.Now:yyyyMMdd-HHmmss}";
    }

    private void ShowStatus(string message, bool isError)
    {
        Status.Text = message;
        // The style is looked up by resource key in the application resources and cast to Style.
        Status.Style = (Style)Application.Current.Resources[isError ? "ErrorTextStyle" : "CaptionStyle"];
        Status.Visibility = Visibility.Visible;

        if (isError)
        {
            // Only errors are logged. Progress messages just update the status text.
            Services.Logger.Write("抖音下载：" + message);
        }
    }
}
