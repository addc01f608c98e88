using System.Text.RegularExpressions;
using AIVideoStudio.Core.Services;
using CloudStandIn;

namespace AIVideoStudio.Tests.Douyin;

public sealed class DouyinDownloadTests
{
    private static readonly HttpClient Http = new();

    [Fact]
    public async Task AShareLinkOpensItsPageOnTheStandInAndTheSniffedVideoIsDownloaded()
    {
        await using var standIn = await StandIn.StartAsync();
        Environment.SetEnvironmentVariable(DouyinLink.BaseUrlVariable, standIn.BaseUrl + "douyin/");
        var folder = Path.Combine(Path.GetTempPath(), "aivideo-douyin-tests", Guid.NewGuid().ToString("N"));
        try
        {
            Assert.True(DouyinLink.TryNormalize("3.89 复制打开抖音，看看【穿搭】 https://v.douyin.com/iAbCdEf/ 夏天就这么穿", out var url, out _, out var site));
            Assert.Equal(VideoSite.Douyin, site);
            Assert.StartsWith(standIn.BaseUrl, url);

            // What the built-in browser does: follow the share link to its page and watch the page's requests.
            using var page = await Http.GetAsync(url);
            var pageUrl = page.RequestMessage!.RequestUri!;
            var html = await page.Content.ReadAsStringAsync();
            var sniffer = new DouyinMediaSniffer { Site = site };
            // The cover image is not taken as a video. The page's video src, with &amp; unescaped
            // and resolved against the page URL, is.
            Assert.False(sniffer.Observe(new Uri(pageUrl, "/douyin/cover.jpg").AbsoluteUri));
            Assert.True(sniffer.Observe(new Uri(pageUrl, Regex.Match(html, "<video src=\"([^\"]+)\"").Groups[1].Value.Replace("&amp;", "&")).AbsoluteUri));
            var candidate = sniffer.Best!;

            var progress = new List<double>();
            // The Referer is built from the page URL. The ':' and '/' in the title become '_' in
            // the file name, as the next assertion shows.
            var path = await new DouyinDownloader(Http, null).DownloadAsync(candidate.Url, folder,
                "穿搭: 夏天/就这么穿", new Dictionary<string, string> { ["Referer"] = VideoSites.Referer(site, pageUrl.AbsoluteUri) },
                new SyncProgress(progress.Add), CancellationToken.None);
            Assert.Equal("穿搭_ 夏天_就这么穿.mp4", Path.GetFileName(path));
            // Bytes 4 to 7 reading "ftyp" show an MP4 container, and the last progress report is
            // 1.
            Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 4, 4));
            Assert.Equal(1, progress[^1]);
            // The extracted id is the page URL's last path segment.
            Assert.Equal(pageUrl.Segments[^1], DouyinLink.ExtractAwemeId(pageUrl.AbsoluteUri));
        }
        finally
        {
            Environment.SetEnvironmentVariable(DouyinLink.BaseUrlVariable, null);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void OtherSitesAreRefusedAndTheCleanestLargestVideoWins()
    {
        // A host outside the supported sites is refused, with an error that names the host.
        Assert.False(DouyinLink.TryNormalize("看看 https://www.example.com/video/123", out _, out var error));
        Assert.Contains("www.example.com", error);
        Assert.True(DouyinLink.TryNormalize("https://vm.tiktok.com/ZM123/", out _, out _, out var site));
        Assert.Equal(VideoSite.TikTok, site);

        var sniffer = new DouyinMediaSniffer();
        // Both the watermarked playwm URL and the video/tos URL are accepted, and observing the
        // same URL twice returns false. Best is the non-watermarked 720p URL, not the 1080p playwm
        // one.
        Assert.True(sniffer.Observe("https://v3-web.douyinvod.com/a/playwm/?video_id=1&ratio=1080p"));
        Assert.True(sniffer.Observe("https://v3-web.douyinvod.com/a/video/tos/cn/b.mp4?ratio=720p"));
        Assert.False(sniffer.Observe("https://v3-web.douyinvod.com/a/video/tos/cn/b.mp4?ratio=720p"));
        Assert.Equal("https://v3-web.douyinvod.com/a/video/tos/cn/b.mp4?ratio=720p", sniffer.Best!.Url);
        sniffer.Reset();
        Assert.Null(sniffer.Best);
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, reports run inline and are not posted to a synchronization
    /// context, so the list is complete when the download returns.
    /// </summary>
    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        public void Report(double value) => report(value);
    }
}
