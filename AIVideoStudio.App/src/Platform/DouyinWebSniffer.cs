/*
 * Turns a WebView2 control into an in-app browser where the user signs in as usual. Meanwhile,
 * every request URL, the page's video element source and URLs scraped from page state objects are
 * fed to a shared DouyinMediaSniffer. InitializeAsync has to run before anything else: Navigate,
 * the script readers, header building and Detach return early (nothing, null, 0 or a Referer-only
 * header set) while _wired is false. All instances share one CoreWebView2Environment, held in a
 * static field and created under a semaphore. BuildDownloadHeadersAsync turns the browser's user
 * agent and cookies into headers for the downloader.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace AIVideoStudio.App.Platform;

/// 内置浏览器：用户在其中照常登录，同时从网络请求、页面状态与 video 元素里嗅探视频地址，
/// 并组装交给下载器的请求头。
internal sealed class DouyinWebSniffer
{
    /// <summary>
    /// Created on first demand and reused by every instance, so all controls share the user data
    /// folder under AppPaths.WebView2Directory.
    /// </summary>
    private static CoreWebView2Environment? _environment;

    /// <summary>
    /// Makes sure concurrent first callers create only one environment; once _environment is set,
    /// the fast path skips the gate.
    /// </summary>
    private static readonly System.Threading.SemaphoreSlim EnvironmentGate = new(1, 1);

    private readonly WebView2 _view;
    private readonly Action<string>? _log;
    /// <summary>
    /// True only after InitializeAsync finishes wiring. It gates every public operation, and Detach
    /// clears it.
    /// </summary>
    private bool _wired;
    /// <summary>
    /// Limits logging to the first sniffed hit per navigation; Navigate clears it.
    /// </summary>
    private bool _loggedFirst;
    private readonly DouyinMediaSniffer _sniffer = new();

    public DouyinWebSniffer(WebView2 view, Action<string>? log = null)
    {
        _view = view;
        _log = log;
    }

    public DouyinMediaSniffer Sniffer => _sniffer;

    /// <summary>
    /// Concatenates three page state sources and turns escaped slashes into plain ones. It then
    /// regex-matches URLs whose host contains one of the listed fragments. It returns up to 20
    /// matches joined by newlines, with the loop capped at 5000 iterations, and returns an empty
    /// string on any script error.
    /// </summary>
    private const string ExtractStateScript = """
(function(){try{var s='';try{if(window._ROUTER_DATA){s+=JSON.stringify(window._ROUTER_DATA);}}catch(e){}try{var el=document.getElementById('RENDER_DATA');if(el&&el.textContent){s+=decodeURIComponent(el.textContent);}}catch(e){}try{var u=document.getElementById('__UNIVERSAL_DATA_FOR_REHYDRATION__');if(u&&u.textContent){s+=u.textContent;}}catch(e){}if(!s){return '';}s=s.replace(/\\u002F/gi,'/').replace(/\\\//g,'/');var re=/https?:\/\/[^"'\s\\]*?(?:douyinvod|zjcdn|bytecdn|pstatp|douyincdn|volccdn|webapp-prime|tiktokcdn-us|tiktokcdn\.com|tiktokv\.com)[^"'\s\\]*/g;var out=[],m,guard=0;while((m=re.exec(s))&&out.length<20&&guard++<5000){out.push(m[0]);}return out.join('\n');}catch(e){return '';}})()
""";

    /// <summary>
    /// Holds the message from the last failed InitializeAsync.
    /// </summary>
    public string? LastError { get; private set; }

    /// 幂等：WebView2 就绪后耗时操作不抛，只记 LastError。
    public async Task<bool> InitializeAsync()
    {
        try
        {
            // Repeated calls after a successful wiring return at once, without subscribing the
            // handlers a second time.
            if (_wired)
            {
                return true;
            }
            // Reuses a CoreWebView2 the control already has; otherwise creates one through the
            // shared environment.
            var core = _view.CoreWebView2 ?? await GetCoreWebView2Async();
            core.Settings.AreDefaultContextMenusEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            core.Settings.AreDevToolsEnabled = false;
            core.Settings.IsZoomControlEnabled = false;
            core.IsMuted = true;
            // The "*" filter over all contexts routes every request through
            // OnWebResourceRequested, which is how network sniffing sees media URLs.
            core.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += OnWebResourceRequested;
            core.LaunchingExternalUriScheme += OnLaunchingExternalUriScheme;  // 必须订阅，且 args.Cancel = true
            core.NavigationStarting += OnNavigationStarting;
            _log?.Invoke($"抖音下载：内置浏览器已就绪（WebView2 {core.Environment.BrowserVersionString}）");
            // Set last, so an exception above leaves it false, records LastError and returns
            // false.
            _wired = true;
            return true;
        }
        catch (Exception ex)
        {
            LastError = "内置浏览器启动失败：" + ex.Message;
            _log?.Invoke("抖音下载：" + LastError);
            return false;
        }
    }

    private async Task<CoreWebView2> GetCoreWebView2Async()
    {
        var environment = await GetOrCreateEnvironmentAsync();
        try
        {
            // If this throws but the control has a CoreWebView2 anyway (for example, one created
            // in another environment), the catch below keeps that instance instead of failing.
            await _view.EnsureCoreWebView2Async(environment);
        }
        // 并发/幂等调用可能在我们 await 期间完成初始化；控件已有实例则沿用
        catch (Exception ex) when (_view.CoreWebView2 is not null)
        {
            _log?.Invoke("抖音下载：控件已由另一个 WebView2 环境初始化（" + ex.Message.Trim() + "），沿用现有环境");
            return _view.CoreWebView2;
        }
        // Throwing here is caught by InitializeAsync and turned into LastError.
        return _view.CoreWebView2 ?? throw new InvalidOperationException("WebView2 控件没有给出 CoreWebView2。");
    }

    private static async Task<CoreWebView2Environment> GetOrCreateEnvironmentAsync()
    {
        if (_environment is { } cached)
        {
            return cached;
        }

        await EnvironmentGate.WaitAsync();
        try
        {
            // Checked again inside the gate, because another caller may have finished creating the
            // environment while this one waited. If creation throws, the field stays null and the
            // next call tries again.
            if (_environment is null)
            {
                // Passing null as the browser folder uses the installed runtime, with the user
                // data kept in the app's own directory.
                _environment = await CoreWebView2Environment.CreateWithOptionsAsync(
                    null, AppPaths.WebView2Directory, null);
            }
            return _environment;
        }
        finally
        {
            EnvironmentGate.Release();
        }
    }

    private void OnLaunchingExternalUriScheme(CoreWebView2 sender, CoreWebView2LaunchingExternalUriSchemeEventArgs args)
    {
        // Cancelling keeps Windows from being asked which app should open a custom-protocol link.
        args.Cancel = true;
        _log?.Invoke("抖音下载：已拦下外部协议跳转（不交给 Windows，免得弹「获取打开此'xxx'链接的应用」）：" + args.Uri);
    }

    private void OnNavigationStarting(CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // An empty URI is let through untouched.
        if (string.IsNullOrEmpty(args.Uri))
        {
            return;
        }
        if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri))
        {
            args.Cancel = true;
            _log?.Invoke("抖音下载：已拦下无法解析的导航 " + args.Uri);
            return;
        }
        // Only web-style schemes pass. For example, "mailto:x" parses with scheme mailto and is
        // cancelled.
        switch (uri.Scheme)
        {
            case "http":
            case "https":
            case "about":
            case "data":
            case "blob":
                return;
            default:
                args.Cancel = true;
                _log?.Invoke($"抖音下载：已拦下非网页协议导航（{uri.Scheme}）" + args.Uri);
                return;
        }
    }

    private void OnWebResourceRequested(CoreWebView2 sender, CoreWebView2WebResourceRequestedEventArgs args)
    {
        // Observe returns true when the sniffer accepts the URL as video. This runs for every
        // request, and Request may be null.
        var hit = _sniffer.Observe(args.Request?.Uri);
        if (hit && !_loggedFirst)
        {
            _loggedFirst = true;
            _log?.Invoke("抖音下载：嗅到视频请求 " + args.Request?.Uri);
        }
    }

    public void Navigate(string url, VideoSite site)
    {
        if (!_wired)
        {
            return;
        }
        // Site is set before Reset, and the log flag is cleared, so hits and logging belong to the
        // new page only.
        _sniffer.Site = site;
        _sniffer.Reset();
        _loggedFirst = false;
        _view.CoreWebView2.Navigate(url);
    }

    /// 页面内联 JS 读 video.currentSrc 做兜底（任何发送失败仅回空，非致命）
    public async Task<string?> TryReadVideoElementAsync()
    {
        if (!_wired)
        {
            return null;
        }
        // Prefers currentSrc, the source the element actually chose, then falls back to src, and
        // returns '' when the page has no video.
        const string script = "(function(){var v=document.querySelector('video');if(!v){return '';}return v.currentSrc||v.src||'';})()";
        try
        {
            var raw = await _view.CoreWebView2.ExecuteScriptAsync(script);
            // ExecuteScriptAsync returns JSON, so a string comes back quoted and must be
            // deserialized. An undefined result comes back as "null".
            if (string.IsNullOrWhiteSpace(raw) || raw == "null")
            {
                return null;
            }
            var src = JsonSerializer.Deserialize<string>(raw);
            if (string.IsNullOrWhiteSpace(src))
            {
                return null;
            }
            // blob: 是页面本地对象 URL，cdn 取不到；宁可没有也不要误导
            if (src.StartsWith("blob:", StringComparison.OrdinalIgnoreCase))
            {
                _log?.Invoke("抖音下载：页面用的是 blob 地址（取不到真实视频地址）");
                return null;
            }
            // video.src 同样喂嗅探器
            _sniffer.Observe(src);
            return src;
        }
        catch (Exception ex)
        {
            _log?.Invoke("抖音下载：读页面 video 元素失败（" + ex.Message + "）");
            return null;
        }
    }

    public async Task<string?> ReadPageTitleAsync()
    {
        if (!_wired)
        {
            return null;
        }
        try
        {
            var raw = await _view.CoreWebView2.ExecuteScriptAsync("document.title");
            if (string.IsNullOrWhiteSpace(raw) || raw == "null")
            {
                return null;
            }
            var title = JsonSerializer.Deserialize<string>(raw);
            if (string.IsNullOrWhiteSpace(title))
            {
                return null;
            }
            // 去掉站点附加在标题末尾的后缀
            foreach (var suffix in VideoSites.TitleSuffixes(_sniffer.Site))
            {
                if (title.EndsWith(suffix, StringComparison.Ordinal))
                {
                    title = title.Substring(0, title.Length - suffix.Length).Trim();
                    break;
                }
            }
            return string.IsNullOrWhiteSpace(title) ? null : title;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null until InitializeAsync has wired the control.
    /// </summary>
    public string? CurrentPageUrl => _wired ? _view.CoreWebView2.Source : null;

    /// 从内置浏览器取 Cookie，组装成交给 yt-dlp 的 Referer 与 Cookie。
    public async Task<Dictionary<string, string>> BuildDownloadHeadersAsync(string mediaUrl)
    {
        // Keys ignore case. The Referer is present even when the browser is not wired.
        Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Referer"] = VideoSites.Referer(_sniffer.Site, CurrentPageUrl),
        };
        if (!_wired)
        {
            return headers;
        }
        try
        {
            // Sends the browser's own user agent along with the cookies it issued.
            headers["User-Agent"] = _view.CoreWebView2.Settings.UserAgent;

            // 视频地址、页面地址与各站域名分别查，按 cookie 名去重：同名只保留首个登录态。
            Dictionary<string, string> cookies = new(StringComparer.Ordinal);
            // Scopes come in order: media URL, page URL, site home. The first value seen for a
            // name wins, so if a cookie name exists on both the media host and the home page, the
            // media host's value is kept.
            foreach (var scope in CookieScopes(mediaUrl))
            {
                var list = await _view.CoreWebView2.CookieManager.GetCookiesAsync(scope);
                foreach (var c in list)
                {
                    if (!cookies.ContainsKey(c.Name))
                    {
                        cookies[c.Name] = c.Value;
                    }
                }
            }
            if (cookies.Count > 0)
            {
                // Produces "a=1; b=2". The Cookie header is left out when no cookies were found.
                headers["Cookie"] = string.Join("; ", cookies.Select(p => p.Key + "=" + p.Value));
            }
        }
        catch (Exception ex)
        {
            // On failure, the headers keep the Referer and whatever was added before the
            // exception.
            _log?.Invoke("抖音下载：取 Cookie/UA 失败（" + ex.Message + "），仍按裸请求尝试");
        }
        return headers;
    }

    private IEnumerable<string> CookieScopes(string mediaUrl)
    {
        // mediaUrl is added even if it is blank; the final Where drops blanks.
        List<string> hosts = new() { mediaUrl };
        var pageUrl = CurrentPageUrl;
        if (!string.IsNullOrWhiteSpace(pageUrl))
        {
            hosts.Add(pageUrl);
        }
        hosts.Add(_sniffer.Site == VideoSite.TikTok ? "https://www.tiktok.com/" : "https://www.douyin.com/");
        // Case-insensitive Distinct removes a page URL that is identical to the home URL.
        return hosts.Where(h => !string.IsNullOrWhiteSpace(h)).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// 各事件退订失败无意义——WebView2 可能已处于销毁中。
    public void Detach()
    {
        if (!_wired)
        {
            return;
        }
        try
        {
            _view.CoreWebView2.WebResourceRequested -= OnWebResourceRequested;
            _view.CoreWebView2.LaunchingExternalUriScheme -= OnLaunchingExternalUriScheme;
            _view.CoreWebView2.NavigationStarting -= OnNavigationStarting;
            _view.CoreWebView2.RemoveWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            _view.CoreWebView2.IsMuted = true;
        }
        catch
        {
        }
        // Cleared even if unsubscribing threw, so a later InitializeAsync rewires the existing
        // CoreWebView2.
        _wired = false;
    }

    /// 从页面状态对象（_ROUTER_DATA、RENDER_DATA、__UNIVERSAL_DATA_FOR_REHYDRATION__）里挖视频地址，
    /// 逐条交给嗅探器，返回新收下的条数；任何异常只记日志并返回 0。
    public async Task<int> TryExtractFromPageStateAsync()
    {
        if (!_wired)
        {
            return 0;
        }
        try
        {
            var raw = await _view.CoreWebView2.ExecuteScriptAsync(ExtractStateScript);
            if (string.IsNullOrWhiteSpace(raw) || raw == "null")
            {
                return 0;
            }
            var block = JsonSerializer.Deserialize<string>(raw);
            if (string.IsNullOrWhiteSpace(block))
            {
                return 0;
            }
            var added = 0;
            // Splits on the same '\n' the script joins with. Each line counts only if the sniffer
            // accepts it, so duplicates it already holds may not be counted.
            foreach (var candidate in block.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                if (_sniffer.Observe(candidate.Trim()))
                {
                    added++;
                }
            }
            if (added > 0)
            {
                _log?.Invoke($"下载：从页面状态里挖到 {added} 条视频地址（嗅不到网络请求时靠它）");
            }
            return added;
        }
        catch (Exception ex)
        {
            _log?.Invoke("下载：读页面状态失败（" + ex.Message + "）");
            return 0;
        }
    }
}
