/*
 * Lets a user browse promoted products for the main account, pick product images and send them to
 * a photo or video workspace, and see the images and videos already generated from each product.
 * Products load into _allProducts, are filtered and sorted into _filtered, and are rendered ten
 * per page as rows. Row thumbnails download lazily through a single-run pump and a four-slot gate.
 * Selecting a product builds the right-hand detail and redraws the output grid. Job collection
 * changes and a three-second timer keep a per-product output index and that grid current. Copy
 * generation sends up to three images to a vision model between a billing hold and a settle or
 * void, and every async call takes the _lifetime token, which is cancelled on unload and replaced
 * on the next load.
 */
using AIVideoStudio.App.Controls;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.ViewModels;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Color = Windows.UI.Color;

namespace AIVideoStudio.App.Pages;

public sealed partial class QianchuanMaterialPage : Page
{
    // --- 文案 -------------------------------------------------------------
    private readonly Dictionary<string, QianchuanCopy> _copyCache = new(StringComparer.Ordinal);
    /// <summary>
    /// Allows one copy generation at a time; both the click handler and GenerateCopyAsync check it.
    /// It is cleared before the result dialog opens so that the dialog's regenerate button can pass
    /// the check.
    /// </summary>
    private bool _copyBusy;

    /// <summary>创建时带的「生成文案」按钮。
    /// 有结果就直接展示，没有就直接发起——按线路单价收的是实打实的分析费。</summary>
    private Button CreateCopyButton(QianchuanProduct product)
    {
        // The label is computed once, from the cache state at the moment the detail panel is
        // built.
        var button = new Button { Content = CopyButtonText(product) };
        button.Click += async (_, _) =>
        {
            // A click while a generation is running is ignored, not queued.
            if (_copyBusy)
            {
                return;
            }

            // Cached copy opens with regenerate set to null, so viewing it never starts a billed
            // call.
            var cached = TryLoadCachedCopy(product);
            if (cached is not null)
            {
                await ShowCopyAsync(product, cached, regenerate: null);
                return;
            }
            await GenerateCopyAsync(product, button);
        };
        return button;
    }

    /// <summary>
    /// With no cached copy the label carries the price, e.g. "生成文案（¥0.20）" for 20 cents, or the
    /// fallback text from CopyPrice while the price is unknown.
    /// </summary>
    private string CopyButtonText(QianchuanProduct product)
        => TryLoadCachedCopy(product) is null ? $"生成文案（{CopyPrice}）" : "查看文案";

    /// <summary>One copy's price on the analysis route it is charged to, read when the page loads; null until read.</summary>
    private int? _copyPriceCent;

    /// <summary>
    /// Cents become yuan with two decimals, so 150 gives "¥1.50". Until LoadCopyPriceAsync
    /// succeeds, or after it fails, the per-use fallback text is shown.
    /// </summary>
    private string CopyPrice => _copyPriceCent is { } cent ? $"¥{cent / 100m:F2}" : "按次计费";

    /// <summary>
    /// Resolves the analysis option, reads its unit price and keeps the cost of one unit. Any
    /// failure is only logged and leaves the price null.
    /// </summary>
    private async Task LoadCopyPriceAsync()
    {
        try
        {
            // The billing service and an option must both be present; if either is missing the
            // price stays null and nothing is logged.
            if (Services.Billing is { } billing && await Services.ResolveAnalysisOptionAsync(_lifetime.Token) is { } option)
                _copyPriceCent = (await billing.GetUnitPriceAsync(option.ProviderId, option.ModelId, _lifetime.Token, "")).CostFor(1);
        }
        catch (Exception failure)
        {
            Services.Logger.Write("千川文案报价读取失败：" + failure.Message);
        }
    }

    /// <summary>
    /// Runs one billed generation. It checks login, resolves an option, downloads images and places
    /// a billing hold. It then calls the model and parses the reply, settling and caching on
    /// success or voiding the hold on a model or parse failure. The finally block restores the busy
    /// flag and the buttons.
    /// </summary>
    private async Task GenerateCopyAsync(QianchuanProduct product, Button button)
    {
        // This second check is needed because the dialog's regenerate callback calls this method
        // directly, not through the button handler.
        if (_copyBusy)
        {
            return;
        }
        _copyBusy = true;
        button.IsEnabled = false;
        LoadProductsButton.IsEnabled = false;
        // Kept so that a cancellation can restore the status line shown before generation started.
        var previousStatus = StatusText.Text;
        try
        {
            var settings = Services.Settings;
            // Either a subaccount token or a main account token is enough; with neither, no option
            // lookup or billing call is made.
            if (string.IsNullOrWhiteSpace(settings.CloudSubaccountToken)
                && string.IsNullOrWhiteSpace(settings.CloudAccountToken))
            {
                StatusText.Text = "请先登录云端账号再生成文案。";
                return;
            }

            // A new billing client for each run; the settings lambda returns the settings object
            // read above.
            var billing = new CloudBillingClient(Services.HttpClient, () => settings,
                message => Services.Logger.Write(message));
            var options = await billing.GetAnalysisOptionsAsync(_lifetime.Token).ConfigureAwait(true);
            // Picks an option that is not cost sensitive, preferring the option id saved in
            // settings; null means the cloud list had nothing usable.
            var option = options.ResolveForUsage(costSensitive: false, settings.AnalysisOptionId);
            if (option is null)
            {
                StatusText.Text = "云端没有可用的文案分析模型。";
                return;
            }
            // An option without an API key stops the run before any image download or billing
            // hold.
            if (!option.HasApiKey)
            {
                StatusText.Text = "云端创意优化模型未就绪，请联系管理员。";
                return;
            }

            // Images are stored under a folder named by the sanitized StyleNo. The cached JSON
            // from CopyPath sits beside this folder, not inside it.
            var directory = Path.Combine(AIVideoStudio.Core.Services.AppPaths.RootDirectory, "qianchuan-copy", SafeFolder(product.StyleNo));
            Directory.CreateDirectory(directory);

            // Only the first three product images, at most, are sent to the model.
            var urls = product.ImageUrls().Take(3).ToArray();
            var media = new List<AnalysisMedia>();
            for (var index = 0; index < urls.Length; index++)
            {
                // Checked before each image, so an unload stops the loop between files.
                _lifetime.Token.ThrowIfCancellationRequested();
                StatusText.Text = $"正在下载商品图 {index + 1}/{urls.Length}…";
                // A null result means that download failed and is skipped. The 1-based index
                // passed in still follows the URL's position, even after an earlier failure.
                var file = await QianchuanImages.DownloadAsync(Services.HttpClient, directory, urls[index], index + 1, _lifetime.Token).ConfigureAwait(true);
                if (file is not null)
                {
                    media.Add(AnalysisMedia.Image(file.Path, $"product photo {index + 1}"));
                }
            }
            // Thrown before any billing call, so a run with no usable image places no hold; the
            // outer catch reports it as a failure.
            if (media.Count == 0)
            {
                throw new InvalidOperationException("商品图下载失败，请稍后重试。");
            }

            StatusText.Text = $"正在生成小红书/抖音标题与文案（{CopyPrice}）…";
            // Holds one unit before the model call. The random idempotency key makes each attempt,
            // each regeneration included, a separate authorization.
            var authorization = await billing.AuthorizeAsync(new BillingAuthorizeRequest(
                ProviderId: option.ProviderId, ModelId: option.ModelId, Count: 1,
                IdempotencyKey: "qianchuan-copy-" + Guid.NewGuid().ToString("N"),
                Mode: BillingMode.UserSubscription), _lifetime.Token).ConfigureAwait(true);

            string raw;
            try
            {
                // Key and base URL are null here; the endpoint and the provider key from the
                // authorization are passed per call in VisionModelOptions.
                var client = new VisionModelClient(Services.HttpClient, message => Services.Logger.Write(message), apiKey: null, baseUrl: null);
                // This request runs with output review off, zero connect retries and semantic
                // repair off (set below); a failed call therefore reaches the void path from its
                // first attempt.
                client.ReviewOutput = false;
                client.ConnectRetryCount = 0;
                client.MaxOutputTokens = 8000;
                // ToDictionary makes a new dictionary, so the temperature override below leaves
                // the option's own ExtraBody unchanged. With no ExtraBody an empty dictionary is
                // used.
                var extraBody = option.ExtraBody?.ToDictionary(pair => pair.Key, pair => pair.Value)
                    ?? new Dictionary<string, object>();
                extraBody["temperature"] = 0.8;
                // JsonObject requests a JSON object reply for QianchuanCopyWriter.Parse. The
                // payload carries the facts from FactsOf, and the downloaded images go as media.
                raw = await client.WritePromptAsync(new VisionModelOptions(option.BaseUrl, option.ModelId, authorization.ProviderApiKey, extraBody)
                    {
                        JsonObject = true,
                    },
                    instructions: QianchuanCopyWriter.Instructions,
                    payload: QianchuanCopyWriter.Data(FactsOf(product)),
                    media: media,
                    urlField: QianchuanCopyWriter.UrlField,
                    cancellationToken: _lifetime.Token,
                    semanticRepair: false).ConfigureAwait(true);
            }
            catch (Exception failure)
            {
                // Any exception from the model call, cancellation included, releases the hold and
                // is then rethrown wrapped with the same message.
                await VoidCopyAuthorizationAsync(billing, authorization.UsageId).ConfigureAwait(true);
                throw new InvalidOperationException(failure.Message, failure);
            }

            // Parsing has its own try block so that a reply which arrives but cannot be parsed is
            // also voided, not settled.
            QianchuanCopy copy;
            try
            {
                copy = QianchuanCopyWriter.Parse(raw);
            }
            catch (Exception parseFailure)
            {
                // 模型答不出合规文案只能算没写出来：这次分析费退掉。
                await VoidCopyAuthorizationAsync(billing, authorization.UsageId).ConfigureAwait(true);
                throw new InvalidOperationException(parseFailure.Message, parseFailure);
            }
            // Settles one unit with CancellationToken.None so the settlement still runs if the
            // page is unloading. The copy is saved only after this returns.
            await billing.SettleAsync(authorization.UsageId, 1, CancellationToken.None).ConfigureAwait(true);

            // Saved to memory and disk, so later label checks and clicks find it.
            SaveCopy(product, copy);
            // AmountCent is in cents. For example, 20 shows as ¥0.20: the amount this authorization held.
            StatusText.Text = $"文案已生成（本次 ¥{authorization.AmountCent / 100m:F2}）。";
            // Cleared before the dialog opens because the regenerate callback re-enters this
            // method, which would otherwise return at its busy check. The finally block clears it
            // again afterwards.
            _copyBusy = false;
            // Awaiting here keeps this run's finally block pending until the dialog closes and any
            // regeneration it started has finished.
            await ShowCopyAsync(product, copy, regenerate: () => GenerateCopyAsync(product, button)).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation of the lifetime token, which OnUnloaded triggers, is silent: the
            // earlier status text comes back and nothing is logged.
            StatusText.Text = previousStatus;
        }
        catch (Exception failure)
        {
            // A failure is logged with the StyleNo and also shown in the status line.
            Services.Logger.Write($"千川文案生成失败（{product.StyleNo}）：{failure.Message}");
            StatusText.Text = $"文案生成失败：{failure.Message}";
        }
        finally
        {
            // Runs on every path, the early returns for missing login or option included, so the
            // buttons come back enabled.
            _copyBusy = false;
            button.IsEnabled = true;
            LoadProductsButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Releases a hold with CancellationToken.None. Its own failure is only logged, so the caller's
    /// original exception is the one that is rethrown.
    /// </summary>
    private async Task VoidCopyAuthorizationAsync(CloudBillingClient billing, long usageId)
    {
        try
        {
            await billing.VoidAsync(usageId, CancellationToken.None).ConfigureAwait(true);
        }
        catch (Exception failure)
        {
            Services.Logger.Write($"千川文案预授权作废失败 usage={usageId}：{failure.Message}");
        }
    }

    /// <summary>
    /// Maps the product to the facts sent to the model; shop name, selling points, price and
    /// currency become null when their parent objects are null.
    /// </summary>
    private static QianchuanCopyFacts FactsOf(QianchuanProduct product)
        => new(
            Name: product.Name,
            Category: product.CategoryName,
            Shop: product.Shop?.Name,
            Tags: product.Tags,
            SellingPoints: product.Content?.SellingPoints,
            Price: product.Content?.Price,
            Currency: product.Content?.Currency);

    /// <summary>
    /// One JSON file per sanitized StyleNo, while the memory cache is keyed by product Id.
    /// </summary>
    private string CopyPath(QianchuanProduct product)
        => Path.Combine(AIVideoStudio.Core.Services.AppPaths.RootDirectory, "qianchuan-copy", SafeFolder(product.StyleNo) + ".json");

    /// <summary>
    /// Looks in memory first, then on disk, and moves a successful disk read into memory. A missing
    /// file, an IO error or malformed JSON all return null, which callers treat as "no copy yet".
    /// </summary>
    private QianchuanCopy? TryLoadCachedCopy(QianchuanProduct product)
    {
        if (_copyCache.TryGetValue(product.Id, out var memory))
        {
            return memory;
        }
        var path = CopyPath(product);
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            // A file holding JSON null deserializes to null and is not cached, so it is read again
            // on the next lookup.
            var copy = System.Text.Json.JsonSerializer.Deserialize<QianchuanCopy>(File.ReadAllText(path));
            if (copy is not null)
            {
                _copyCache[product.Id] = copy;
            }
            return copy;
        }
        catch (Exception failure) when (failure is IOException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Memory is updated first, so the copy stays usable this session even if the disk write fails.
    /// Only IO and access errors are caught, and they are logged.
    /// </summary>
    private void SaveCopy(QianchuanProduct product, QianchuanCopy copy)
    {
        _copyCache[product.Id] = copy;
        try
        {
            var path = CopyPath(product);
            // Creates the qianchuan-copy folder in case no download created it. A combined path
            // always has a parent, so the null-forgiving operator holds.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(copy));
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            Services.Logger.Write($"千川文案缓存写入失败（{product.StyleNo}）：" + failure.Message);
        }
    }

    /// <summary>
    /// Shows the copy in a two-column dialog, one column per platform. When regenerate is given, a
    /// secondary button offers a new paid run, which starts only after this dialog has closed.
    /// </summary>
    private async Task ShowCopyAsync(QianchuanProduct product, QianchuanCopy copy, Func<Task>? regenerate)
    {
        // The two star columns split the width evenly; MinWidth 860 relies on the raised dialog
        // width limits below.
        var panel = new Grid { ColumnSpacing = 20, MinWidth = 860 };
        panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var xhs = BuildCopyColumn("小红书", copy.Xiaohongshu);
        var douyin = BuildCopyColumn("抖音", copy.Douyin);
        Grid.SetColumn(douyin, 1);
        panel.Children.Add(xhs);
        panel.Children.Add(douyin);

        var title = new StackPanel { Spacing = 3 };
        title.Children.Add(new TextBlock { Text = product.Name, FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, MaxLines = 2, TextTrimming = TextTrimming.CharacterEllipsis });
        title.Children.Add(new TextBlock { Text = "小红书 / 抖音 投放文案", FontSize = 12, Opacity = 0.7 });

        // MaxHeight follows the window: a 900-high root gives 660, clamped to 620, and a 500-high
        // root gives 260, raised to 320. A null secondary text hides that button, so cached copy
        // shows only Close.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = new ScrollViewer
            {
                Content = panel,
                MaxHeight = Math.Clamp(XamlRoot.Size.Height - 240, 320, 620),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            },
            PrimaryButtonText = "关闭",
            SecondaryButtonText = regenerate is null ? null : $"重新生成（{CopyPrice}）",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
        };
        // Raises the dialog's width limits so that the 860-wide panel fits without being squeezed.
        dialog.Resources["ContentDialogMaxWidth"] = 980d;
        dialog.Resources["ContentDialogMinWidth"] = 720d;
        var result = await dialog.ShowAsync();
        // Only the secondary button regenerates; closing or dismissing the dialog ends here.
        if (regenerate is not null && result == ContentDialogResult.Secondary)
        {
            await regenerate();
        }
    }

    /// <summary>
    /// Builds one platform column. A header holds a copy-all button, each title is a numbered row
    /// with its own copy button, and the body sits in a selectable text block with its own copy
    /// button.
    /// </summary>
    private StackPanel BuildCopyColumn(string title, QianchuanCopyPlatform platform)
    {
        var column = new StackPanel { Spacing = 9 };
        var header = new Grid { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(new TextBlock { Text = title, FontSize = 15, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        var copyAll = CompactButton("复制全部");
        Grid.SetColumn(copyAll, 1);
        // The copy-all text is the numbered titles, a blank line, then the body: titles A and B
        // with body X give "1. A\n2. B\n\nX".
        copyAll.Click += (_, _) => CopyTextToClipboard(
            string.Join("\n", platform.Titles.Select((item, index) => $"{index + 1}. {item}")) + "\n\n" + platform.Body,
            copyAll);
        header.Children.Add(copyAll);
        column.Children.Add(header);

        // Numbering starts at 1 to match the copy-all text.
        var index = 0;
        foreach (var item in platform.Titles)
        {
            index++;
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(new TextBlock { Text = $"{index}. {item}", FontSize = 13, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true, VerticalAlignment = VerticalAlignment.Center });
            var copy = CompactButton("复制");
            ToolTipService.SetToolTip(copy, "复制这条标题");
            Grid.SetColumn(copy, 1);
            copy.VerticalAlignment = VerticalAlignment.Center;
            copy.Click += (_, _) => CopyTextToClipboard(item, copy);
            row.Children.Add(copy);
            column.Children.Add(row);
        }

        var bodyHeader = new Grid { ColumnSpacing = 8, Margin = new Thickness(0, 4, 0, 0) };
        bodyHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bodyHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bodyHeader.Children.Add(new TextBlock { Text = "正文", FontSize = 12, Opacity = 0.7, VerticalAlignment = VerticalAlignment.Center });
        var bodyCopy = CompactButton("复制正文");
        Grid.SetColumn(bodyCopy, 1);
        bodyCopy.Click += (_, _) => CopyTextToClipboard(platform.Body, bodyCopy);
        bodyHeader.Children.Add(bodyCopy);
        column.Children.Add(bodyHeader);
        column.Children.Add(new Border
        {
            Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 10, 12, 10),
            Child = new TextBlock { Text = platform.Body, FontSize = 13, LineHeight = 20, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true },
        });
        return column;
    }

    /// <summary>
    /// MinHeight and MinWidth of 0 remove the default minimum size, so these small buttons fit
    /// beside a line of text.
    /// </summary>
    private static Button CompactButton(string text)
        => new Button { Content = text, FontSize = 12, Padding = new Thickness(9, 2, 9, 2), MinHeight = 0, MinWidth = 0, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>
    /// Puts plain text on the system clipboard, switches the button label to a confirmation, and
    /// schedules the old label to come back.
    /// </summary>
    private static void CopyTextToClipboard(string text, Button button)
    {
        var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
        package.SetText(text);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        var original = button.Content;
        button.Content = "已复制";
        // Fire-and-forget: the click handler returns at once and the label is restored 1.2 seconds
        // later.
        _ = RestoreLabelAsync(button, original);
    }

    private static async Task RestoreLabelAsync(Button button, object original)
    {
        await Task.Delay(1200);
        // The change is posted to the button's dispatcher queue so it runs on the UI thread,
        // whichever thread the delay resumes on.
        button.DispatcherQueue.TryEnqueue(() => button.Content = original);
    }

    /// <summary>
    /// Cancelled on unload and replaced on the next load; downloads, billing calls and model calls
    /// on this page take its token.
    /// </summary>
    private CancellationTokenSource _lifetime = new();
    /// <summary>
    /// True while a PumpThumbnailsAsync run is active, so scroll events do not start overlapping
    /// pumps.
    /// </summary>
    private bool _thumbnailPump;
    /// <summary>
    /// Row thumbnails built but not yet requested. BuildRow adds to it, the pump drains it, and
    /// every rebuild of the list clears it.
    /// </summary>
    private readonly List<(Image Target, string Url)> _pendingThumbnails = new();
    /// <summary>
    /// At most four thumbnail downloads at once, for row thumbnails and image tiles alike.
    /// </summary>
    private readonly SemaphoreSlim _thumbnailGate = new(4);
    /// <summary>
    /// Every product from the last load, in the order returned; filtering and sorting leave it
    /// unchanged.
    /// </summary>
    private readonly List<QianchuanProduct> _allProducts = new();
    /// <summary>
    /// Shop id to display name from the shop list, used when a product carries only a shop id.
    /// </summary>
    private readonly Dictionary<string, string> _shopNames = new(StringComparer.Ordinal);
    /// <summary>
    /// Selected image URLs per product Id. Each set outlives product switches, so returning to a
    /// product restores its picks.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _selection = new(StringComparer.Ordinal);
    /// <summary>
    /// Rows on the current page by product Id, so the highlight can change without rebuilding rows.
    /// </summary>
    private readonly Dictionary<string, Border> _rows = new(StringComparer.Ordinal);
    /// <summary>
    /// The filtered and sorted list that paging reads.
    /// </summary>
    private List<QianchuanProduct> _filtered = new();
    /// <summary>
    /// Tracks whether OnJobsChanged is attached, so it is attached and detached once each.
    /// </summary>
    private bool _jobsHooked;
    /// <summary>
    /// Product shown on the right; null until one is selected, and reset on reload or when access
    /// is missing.
    /// </summary>
    private QianchuanProduct? _activeProduct;
    /// <summary>
    /// Card of the current detail; UpdateCountText reads its selected count.
    /// </summary>
    private ProductCard? _activeCard;
    /// <summary>
    /// Ticks every 3 seconds while loaded, so output changes that raise no collection event still
    /// reach the grid.
    /// </summary>
    private DispatcherTimer? _outputTimer;
    /// <summary>
    /// Zero-based page into _filtered; RenderPage clamps it.
    /// </summary>
    private int _pageIndex;
    /// <summary>
    /// Existing output counts per key (the job's ProductId, or its StyleNo when ProductId is
    /// empty), rebuilt by RebuildOutputIndex.
    /// </summary>
    private readonly Dictionary<string, (int Images, int Videos)> _outputCounts = new(StringComparer.Ordinal);
    /// <summary>
    /// Signature of the last drawn output grid, compared by RefreshOutputs to skip redrawing when
    /// nothing changed.
    /// </summary>
    private string _outputSignature = "";
    /// <summary>
    /// Page size: with ceiling division, 23 products give 3 pages.
    /// </summary>
    private const int ProductsPerPage = 10;

    /// <summary>
    /// Scrolling the product list starts a thumbnail pump, since rows that move into view may now
    /// qualify.
    /// </summary>
    public QianchuanMaterialPage()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        ProductScroll.ViewChanged += (_, _) => QueueVisibleThumbnails();
    }

    /// <summary>
    /// Order matters here. Access is checked before any product work, and the output index is
    /// rebuilt before RenderPage because each row reads its count from that index.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // After an earlier unload the token is already cancelled; without a new source every call
        // on this visit would cancel immediately.
        if (_lifetime.IsCancellationRequested)
        {
            _lifetime.Dispose();
            _lifetime = new CancellationTokenSource();
        }

        // Access is refreshed on each load, so a permission change applies the next time the page
        // appears.
        await QianchuanAccess.RefreshAsync();
        ApplyAccess();
        HookJobs();
        if (QianchuanAccess.Allowed)
        {
            // The price is read before products load because the first product gets selected
            // during that load, and its copy button label is built then.
            await LoadCopyPriceAsync();
            await LoadProductsAsync();
        }
        // These three run whether or not access was granted.
        RebuildOutputIndex();
        RenderPage();
        RefreshOutputs(force: true);
    }

    /// <summary>
    /// Cancels pending work, detaches from the job collection and drops the timer, so a page that
    /// is no longer shown stops reacting to jobs.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _lifetime.Cancel();
        if (_jobsHooked && App.ViewModel is { } main)
        {
            main.Jobs.CollectionChanged -= OnJobsChanged;
            _jobsHooked = false;
        }
        _outputTimer?.Stop();
        _outputTimer = null;
    }

    /// <summary>
    /// Attaches the job listener and starts the timer. It does nothing if already hooked or if the
    /// main view model does not exist yet.
    /// </summary>
    private void HookJobs()
    {
        if (_jobsHooked || App.ViewModel is not { } main)
        {
            return;
        }
        main.Jobs.CollectionChanged += OnJobsChanged;
        _jobsHooked = true;

        _outputTimer ??= new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        // Removing before adding keeps a reused timer from calling the handler twice.
        _outputTimer.Tick -= OnOutputTimerTick;
        _outputTimer.Tick += OnOutputTimerTick;
        _outputTimer.Start();
    }

    /// <summary>
    /// Job changes are posted to this page's dispatcher queue; there the index, the rows and a
    /// forced output redraw run in that order.
    /// </summary>
    private void OnJobsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            RebuildOutputIndex();
            RenderPage();
            RefreshOutputs(force: true);
        });
    }

    /// <summary>
    /// A tick redraws the grid only when its signature changed; left-hand rows are not rebuilt, so
    /// their counts update on the next render.
    /// </summary>
    private void OnOutputTimerTick(object? sender, object e)
    {
        RebuildOutputIndex();
        RefreshOutputs(force: false);
    }

    /// <summary>
    /// Shows or hides the access note and enables the controls. When access is missing it also
    /// clears every list, selection and detail, so nothing from an earlier identity stays visible.
    /// </summary>
    private void ApplyAccess()
    {
        var allowed = QianchuanAccess.Allowed;
        AccessText.Visibility = allowed ? Visibility.Collapsed : Visibility.Visible;
        AccessText.Text = "当前身份没有千川素材权限：主账号需要管理员在「账号权限」里开通；子账号还需要主账号在「子账号管理」里单独放行。";
        LoadProductsButton.IsEnabled = allowed;
        SearchBox.IsEnabled = allowed;
        SortBox.IsEnabled = allowed;
        if (!allowed)
        {
            ProductList.Children.Clear();
            _rows.Clear();
            _allProducts.Clear();
            _filtered = new List<QianchuanProduct>();
            _selection.Clear();
            _pendingThumbnails.Clear();
            _activeProduct = null;
            _activeCard = null;
            DetailHeader.Children.Clear();
            SourcePanel.Children.Clear();
            ActionPanel.Children.Clear();
            OutputGrid.Items.Clear();
            OutputNote.Visibility = Visibility.Visible;
            OutputNote.Text = "当前身份没有千川素材权限。";
            UpdatePager();
        }
    }

    /// <summary>
    /// Disables the button during the load and afterwards re-enables it according to current
    /// access.
    /// </summary>
    private async void OnLoadProducts(object sender, RoutedEventArgs e)
    {
        LoadProductsButton.IsEnabled = false;
        try
        {
            await LoadProductsAsync();
        }
        finally
        {
            LoadProductsButton.IsEnabled = QianchuanAccess.Allowed;
        }
    }

    /// <summary>
    /// Reloads everything for the main account. State is cleared first, then shops are read for
    /// their names and all products are fetched with progress. Products are then filtered onto page
    /// one and summarised in the status line; cancellation is silent, and API errors show their own
    /// message.
    /// </summary>
    private async Task LoadProductsAsync()
    {
        var ct = _lifetime.Token;
        var userId = MainAccountId();
        // Without a main account id no request is made.
        if (userId.Length == 0)
        {
            StatusText.Text = "读不到主账号 ID，请先用主账号登录一次客户端。";
            return;
        }

        try
        {
            StatusText.Text = "正在读取推广商品…";
            _allProducts.Clear();
            _shopNames.Clear();
            _selection.Clear();
            _filtered = new List<QianchuanProduct>();
            _pageIndex = 0;
            _activeProduct = null;
            _activeCard = null;
            ProductList.Children.Clear();
            _rows.Clear();
            _pendingThumbnails.Clear();

            var client = new QianchuanPromotionClient(Services.HttpClient);
            // Shops come first; with no shops the product fetch is skipped.
            var shops = await client.GetShopsAsync(userId, ct);
            if (shops.Count == 0)
            {
                StatusText.Text = "共享池里还没有已保存的推广商品。";
                RenderPage();
                return;
            }
            foreach (var shop in shops)
            {
                // Shops without an id are skipped, since the map is keyed by id.
                if (!string.IsNullOrWhiteSpace(shop.Id))
                {
                    _shopNames[shop.Id!] = shop.DisplayName;
                }
            }

            // Progress arrives through a callback and is posted to the dispatcher queue before it
            // touches the status text.
            var collection = await client.GetAllProductsAsync(userId, progress: (loaded, total) =>
                DispatcherQueue.TryEnqueue(() => StatusText.Text = $"正在读取推广商品… {loaded}/{total}"), ct: ct);
            _allProducts.AddRange(collection.Products);

            if (_allProducts.Count == 0)
            {
                StatusText.Text = "共享池里还没有已保存的推广商品。";
                RenderPage();
                return;
            }
            ApplyFilter(resetPage: true);
            // When Truncated is set the message shows both the total and the number actually
            // loaded.
            StatusText.Text = collection.Truncated
                ? $"共 {collection.Total} 款推广商品，已加载前 {collection.Products.Count} 款；左边选商品，右边看产出或开始制作。"
                : $"共 {collection.Total} 款推广商品 · {shops.Count} 个店铺；左边选商品，右边看产出或开始制作。";
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception failure)
        {
            StatusText.Text = failure is QianchuanApiException api ? api.Message : "读取推广商品失败：" + failure.Message;
        }
    }

    /// <summary>
    /// Search and sort refilter only once products exist, and both return to the first page.
    /// </summary>
    private void OnSearchChanged(object sender, TextChangedEventArgs e)
    {
        if (_allProducts.Count > 0)
        {
            ApplyFilter(resetPage: true);
        }
    }

    private void OnSortChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_allProducts.Count > 0)
        {
            ApplyFilter(resetPage: true);
        }
    }

    /// <summary>
    /// Goes back a page and scrolls to the top; ignored on the first page.
    /// </summary>
    private void OnPrevPage(object sender, RoutedEventArgs e)
    {
        if (_pageIndex <= 0)
        {
            return;
        }
        _pageIndex--;
        RenderPage();
        ProductScroll.ChangeView(null, 0, null);
    }

    private void OnNextPage(object sender, RoutedEventArgs e)
    {
        // Stops at the last page: with 20 products and index 1, (1+1)*10 = 20 is not below 20, so
        // there is no third page.
        if ((_pageIndex + 1) * ProductsPerPage >= _filtered.Count)
        {
            return;
        }
        _pageIndex++;
        RenderPage();
        ProductScroll.ChangeView(null, 0, null);
    }

    /// <summary>
    /// Matches the trimmed keyword case-insensitively against name, StyleNo, Id or ProductId. Sorts
    /// by the selected item's tag, stores the result in _filtered and re-renders.
    /// </summary>
    private void ApplyFilter(bool resetPage)
    {
        var keyword = SearchBox.Text.Trim();
        IEnumerable<QianchuanProduct> filtered = _allProducts;
        if (keyword.Length > 0)
        {
            filtered = filtered.Where(product =>
                product.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase) ||
                product.StyleNo.Contains(keyword, StringComparison.OrdinalIgnoreCase) ||
                product.Id.Contains(keyword, StringComparison.OrdinalIgnoreCase) ||
                (product.ProductId ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        // No selection or an unknown tag falls back to newest update first.
        var sort = (SortBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "updated";
        // Missing stock or sales count as -1, so they sort below zero, and ties go to the newest
        // update. In the default order a missing update time counts as earliest, so it goes last.
        filtered = sort switch
        {
            "stock" => filtered.OrderByDescending(product => product.StockNum ?? -1).ThenByDescending(product => product.UpdatedAtValue),
            "sales" => filtered.OrderByDescending(product => product.SellNum ?? -1).ThenByDescending(product => product.UpdatedAtValue),
            _ => filtered.OrderByDescending(product => product.UpdatedAtValue ?? DateTimeOffset.MinValue),
        };

        _filtered = filtered.ToList();
        if (resetPage)
        {
            _pageIndex = 0;
        }
        RenderPage();
    }

    // --- 渲染 -------------------------------------------------------------
    private void RenderPage()
    {
        // The list, the row map and the pending thumbnails are rebuilt from scratch on every
        // render.
        ProductList.Children.Clear();
        _rows.Clear();
        _pendingThumbnails.Clear();

        // Ceiling division with at least one page: 0 products give 1 page and 23 give 3. The clamp
        // keeps a shrunken list from pointing past its last page.
        var pageCount = Math.Max(1, (_filtered.Count + ProductsPerPage - 1) / ProductsPerPage);
        _pageIndex = Math.Clamp(_pageIndex, 0, pageCount - 1);
        var page = _filtered.Skip(_pageIndex * ProductsPerPage).Take(ProductsPerPage).ToArray();

        foreach (var product in page)
        {
            ProductList.Children.Add(BuildRow(product));
        }
        // The note goes into the same panel as the rows; its wording depends on whether a keyword
        // is active.
        if (_filtered.Count == 0)
        {
            AddNote(SearchBox.Text.Trim().Length > 0 ? "没有匹配的商品，换个名称或 ID 试试。" : "共享池里还没有已保存的推广商品。");
        }

        // 首次进入顺手选中第一款，右侧有内容可看，不是一片空白。
        if (_activeProduct is null && page.Length > 0)
        {
            // SelectProduct also highlights rows and builds the detail, so the else branch only
            // needs the highlight.
            SelectProduct(page[0]);
        }
        else
        {
            HighlightRows();
        }
        UpdatePager();
        // The rows are in the tree now, so the pump can measure them; it retries while layout has
        // not run yet.
        QueueVisibleThumbnails();
    }

    /// <summary>
    /// Uses the same page-count formula as RenderPage for the label and the enabled state of the
    /// buttons.
    /// </summary>
    private void UpdatePager()
    {
        var pageCount = Math.Max(1, (_filtered.Count + ProductsPerPage - 1) / ProductsPerPage);
        PageText.Text = $"第 {Math.Clamp(_pageIndex, 0, pageCount - 1) + 1} / {pageCount} 页";
        PrevButton.IsEnabled = _pageIndex > 0;
        NextButton.IsEnabled = _pageIndex + 1 < pageCount;
        UpdateCountText();
    }

    /// <summary>
    /// Shows the total, or filtered over total while a keyword is set, plus the active card's
    /// selected count when it is above zero.
    /// </summary>
    private void UpdateCountText()
    {
        var prefix = SearchBox.Text.Trim().Length == 0 ? $"共 {_allProducts.Count} 款" : $"筛选出 {_filtered.Count} / {_allProducts.Count} 款";
        var picked = _activeCard?.Selected.Count ?? 0;
        CountText.Text = picked == 0 ? prefix : $"{prefix} · 已选 {picked} 张";
    }

    /// <summary>进入可视区的缩略图才真正下载，滚到哪下到哪。
    /// 调度整个可视区内的待下载项，让已进入可视区的图不会被后续滚动反复排到队尾。</summary>
    private void QueueVisibleThumbnails()
    {
        if (_thumbnailPump)
        {
            return;
        }
        _thumbnailPump = true;
        _ = PumpThumbnailsAsync();
    }

    /// <summary>
    /// Takes up to 24 pending rows whose top lies between 400 px above and 600 px below the
    /// viewport, nearest first, and starts their downloads. If none qualify it retries up to five
    /// more times, 200 ms apart. Rows outside that range stay pending for the next scroll.
    /// </summary>
    private async Task PumpThumbnailsAsync()
    {
        try
        {
            // 布局未完成时重试；只有确认没有候选项时才结束本轮调度。
            for (var attempt = 0; attempt < 6 && _pendingThumbnails.Count > 0; attempt++)
            {
                if (attempt > 0)
                {
                    await Task.Delay(200);
                }
                // PositionY is null for images not yet in the visual tree, and such images are
                // never picked.
                var visible = _pendingThumbnails
                    .Select(item => (item, Y: PositionY(item.Target)))
                    .Where(pair => pair.Y is { } y && y > -400 && y < ProductScroll.ViewportHeight + 600)
                    .OrderBy(pair => pair.Y)
                    .Take(24)
                    .Select(pair => pair.item)
                    .ToArray();
                if (visible.Length == 0)
                {
                    continue;
                }

                foreach (var item in visible)
                {
                    // Removed before starting, so a later pump cannot request the same thumbnail
                    // twice.
                    _pendingThumbnails.Remove(item);
                    _ = LoadThumbnailAsync(item.Target, item.Url);
                }
                return;
            }
        }
        catch (Exception failure)
        {
            Services.Logger.Write("千川缩略图调度失败：" + failure.Message);
        }
        finally
        {
            // Cleared on every exit so the next scroll can start a new pump.
            _thumbnailPump = false;
        }
    }

    /// <summary>
    /// Returns the image's top edge relative to the scroll viewer, or null when the image has no
    /// XamlRoot or the transform throws.
    /// </summary>
    private double? PositionY(Image image)
    {
        try
        {
            return image.XamlRoot is null ? null : image.TransformToVisual(ProductScroll).TransformPoint(new Windows.Foundation.Point(0, 0)).Y;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Downloads the full image into a per-StyleNo preview folder and opens it in the viewer. A
    /// null download result is reported in the status line; cancellation is silent.
    /// </summary>
    private async Task PreviewAsync(string url, string styleNo)
    {
        try
        {
            StatusText.Text = "正在打开原图…";
            var directory = Path.Combine(Core.Services.AppPaths.RootDirectory, "qianchuan-previews", SafeFolder(styleNo));
            var result = await QianchuanImages.DownloadAsync(Services.HttpClient, directory, url, 1, _lifetime.Token);
            if (result is null)
            {
                StatusText.Text = "原图下载失败。";
                return;
            }
            StatusText.Text = "";
            // Not awaited; the method returns while the viewer is showing.
            ImageViewer.ShowAsync(XamlRoot, result.Path);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception failure)
        {
            StatusText.Text = "打开预览失败：" + failure.Message;
        }
    }

    /// <summary>
    /// Waits for one of the four gate slots, fetches the thumbnail into the cache folder and posts
    /// the image source to the dispatcher queue. A null path leaves the image empty.
    /// </summary>
    private async Task LoadThumbnailAsync(Image image, string url)
    {
        try
        {
            await _thumbnailGate.WaitAsync(_lifetime.Token);
            // The inner try starts only after the gate is acquired, so Release runs only for a
            // slot actually held; a cancelled wait goes to the outer catch.
            try
            {
                var cache = Path.Combine(AIVideoStudio.Core.Services.AppPaths.RootDirectory, "qianchuan-thumbs");
                if (await QianchuanThumbnails.GetAsync(Services.HttpClient, url, cache, _lifetime.Token) is not { } path)
                {
                    return;
                }
                // The source is set on the UI thread; a bad path is only logged.
                DispatcherQueue.TryEnqueue(() =>
                {
                    try
                    {
                        image.Source = new BitmapImage(new Uri(path));
                    }
                    catch (Exception failure)
                    {
                        Services.Logger.Write("千川缩略图应用失败：" + failure.Message);
                    }
                });
            }
            finally
            {
                _thumbnailGate.Release();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception failure)
        {
            Services.Logger.Write("千川缩略图下载失败：" + failure.Message);
        }
    }

    // --- 左侧商品行 -------------------------------------------------------
    private Border BuildRow(QianchuanProduct product)
    {
        // Builds one row: a thumbnail box, the name, a shop/StyleNo/image-count line, and a line
        // with output, stock and sales. The thumbnail is queued for the pump rather than loaded
        // here.
        var urls = product.ImageUrls();

        var thumb = new Image { Stretch = Stretch.UniformToFill };
        // A product with no images gets an empty box and nothing is queued.
        if (urls.Count > 0)
        {
            _pendingThumbnails.Add((thumb, urls[0]));
        }
        var thumbBox = new Border
        {
            Width = 64, Height = 64, CornerRadius = new CornerRadius(8),
            Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
            Child = thumb,
        };

        var shop = ShopName(product);
        var (imageCount, videoCount) = OutputCount(product);
        // Counts come from the output index, which must already be rebuilt for current jobs.
        var output = imageCount + videoCount == 0 ? "暂无产出" : $"产出 {imageCount} 图 / {videoCount} 视频";
        var info = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
        info.Children.Add(new TextBlock { Text = product.Name, FontSize = 13, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, MaxLines = 2, TextTrimming = TextTrimming.CharacterEllipsis });
        info.Children.Add(new TextBlock { Text = $"{shop} · {product.StyleNo} · {urls.Count} 张图", FontSize = 11, Opacity = 0.7, TextWrapping = TextWrapping.NoWrap, TextTrimming = TextTrimming.CharacterEllipsis });
        // Rows with output get the accent colour and stronger opacity; rows without output keep
        // the default colour at lower opacity.
        info.Children.Add(new TextBlock
        {
            Text = $"{output} · 库存 {FormatCount(product.StockNum)} · 销量 {FormatCount(product.SellNum)}",
            FontSize = 11, Opacity = imageCount + videoCount == 0 ? 0.55 : 0.82,
            Foreground = imageCount + videoCount == 0 ? null : SelectionBrush(),
            TextTrimming = TextTrimming.CharacterEllipsis,
        });

        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.Children.Add(thumbBox);
        Grid.SetColumn(info, 1);
        grid.Children.Add(info);

        var row = new Border
        {
            Padding = new Thickness(10, 9, 10, 9),
            CornerRadius = new CornerRadius(9),
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(Colors.Transparent),
            BorderBrush = new SolidColorBrush(Colors.Transparent),
            Child = grid,
        };
        ToolTipService.SetToolTip(row, product.Name);
        // Marked handled so the tap does not bubble further after selecting.
        row.Tapped += (_, args) =>
        {
            args.Handled = true;
            SelectProduct(product);
        };
        // Registered so HighlightRows can restyle the row when the active product changes.
        _rows[product.Id] = row;
        ApplyRowSelection(row, IsActive(product));
        return row;
    }

    /// <summary>
    /// Makes the product active and refreshes what depends on it, in this order: highlight, detail,
    /// outputs, count.
    /// </summary>
    private void SelectProduct(QianchuanProduct product)
    {
        _activeProduct = product;
        HighlightRows();
        BuildDetail(product);
        RefreshOutputs(force: true);
        UpdateCountText();
    }

    /// <summary>
    /// Only the row whose Id matches the active product gets the accent style; all others are
    /// reset.
    /// </summary>
    private void HighlightRows()
    {
        foreach (var (id, row) in _rows)
        {
            ApplyRowSelection(row, _activeProduct is { } active && string.Equals(active.Id, id, StringComparison.Ordinal));
        }
    }

    private bool IsActive(QianchuanProduct product)
        => _activeProduct is { } active && string.Equals(active.Id, product.Id, StringComparison.Ordinal);

    /// <summary>
    /// New brushes are created on each call; the active state pairs the accent border with its own
    /// background colour.
    /// </summary>
    private static void ApplyRowSelection(Border row, bool active)
    {
        row.BorderBrush = active ? SelectionBrush() : new SolidColorBrush(Colors.Transparent);
        row.Background = active ? new SolidColorBrush(Color.FromArgb(0x1E, 0x9C, 0x8D, 0xF6))
            : new SolidColorBrush(Colors.Transparent);
    }

    // --- 右侧详情：商品素材 + 它的产出 -------------------------------------
    private void BuildDetail(QianchuanProduct product)
    {
        // Rebuilds the right-hand header, image strip and action buttons for one product and makes
        // its card the active card.
        DetailHeader.Children.Clear();
        SourcePanel.Children.Clear();
        ActionPanel.Children.Clear();

        var shop = ShopName(product);
        DetailHeader.Children.Add(new TextBlock { Text = product.Name, FontSize = 18, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        DetailHeader.Children.Add(new TextBlock { Text = $"{shop} · {product.CategoryName ?? "未分类"} · {product.ImageUrls().Count} 张图 · {product.StyleNo}" , FontSize = 12, Opacity = 0.72, TextWrapping = TextWrapping.Wrap});
        DetailHeader.Children.Add(new TextBlock
        {
            Text = $"创建 {FormatCreated(product.UpdatedAtValue)} · 库存 {FormatCount(product.StockNum)} · 销量 {FormatCount(product.SellNum)}",
            FontSize = 12, Opacity = 0.78, TextWrapping = TextWrapping.Wrap,
        });
        var tags = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // At most four non-blank tags are shown as chips.
        foreach (var tag in (product.Tags ?? Array.Empty<string>()).Where(tag => !string.IsNullOrWhiteSpace(tag)).Take(4))
        {
            tags.Children.Add(new Border
            {
                Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(7, 2, 7, 2),
                Child = new TextBlock { Text = tag, FontSize = 11, Opacity = 0.8 },
            });
        }
        // A restricted product gets a warning chip. Its tooltip lists the reasons, or shows a
        // fallback line when there are none.
        if (product.IsRestricted)
        {
            var notes = new TextBlock
            {
                Text = "受限：全域推广中",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xC5, 0x7C, 0x22)),
                VerticalAlignment = VerticalAlignment.Center,
            };
            ToolTipService.SetToolTip(notes, product.UnavailableReasons is { Count: > 0 } reasons
                ? string.Join("\n", reasons) : "该商品当前不能创建计划。");
            tags.Children.Add(notes);
        }
        if (tags.Children.Count > 0)
        {
            DetailHeader.Children.Add(tags);
        }

        SourcePanel.Children.Add(new TextBlock { Text = "选择要带入的素材（单击选中，双击看原图）", FontSize = 12, Opacity = 0.75 });
        // 第一次选中这款商品时默认选中第一张图。同一商品返回时尊重用户取消后的选择。
        var createdSelection = !_selection.ContainsKey(product.Id);
        // SelectionFor creates the entry when it is missing, so the ContainsKey check above has to
        // come first.
        var selected = SelectionFor(product);
        // The card shares the set stored in _selection, so tile clicks update the stored selection
        // directly.
        var card = new ProductCard(product, shop, selected);
        var strip = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var urls = product.ImageUrls();
        if (createdSelection && urls.Count > 0)
        {
            selected.Add(urls[0]);
        }
        // Tiles follow ImageUrls order, and this order also sets the order of files sent to the
        // workspace.
        for (var index = 0; index < urls.Count; index++)
        {
            strip.Children.Add(BuildTile(card, urls[index], selected.Contains(urls[index])));
        }
        SourcePanel.Children.Add(new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = strip,
        });

        // The card keeps the count text and both buttons so that tile clicks can update them.
        var selectionText = new TextBlock { Text = card.SelectionText(), VerticalAlignment = VerticalAlignment.Center, FontSize = 12, Opacity = 0.8 };
        var photo = new Button { Content = "制作图片" };
        var video = new Button { Content = "制作视频" };
        var copy = CreateCopyButton(product);
        // Fire-and-forget; SendToWorkspaceAsync handles its own errors and restores the buttons.
        photo.Click += (_, _) => _ = SendToWorkspaceAsync(card, photo: true, photo, video);
        video.Click += (_, _) => _ = SendToWorkspaceAsync(card, photo: false, photo, video);
        ActionPanel.Children.Add(selectionText);
        ActionPanel.Children.Add(photo);
        ActionPanel.Children.Add(video);
        ActionPanel.Children.Add(copy);
        card.CountText = selectionText;
        card.PhotoButton = photo;
        card.VideoButton = video;
        // Both make buttons start disabled when nothing is selected.
        UpdateActions(card);
        _activeCard = card;
    }

    /// <summary>
    /// Builds one selectable tile whose thumbnail starts downloading at once through the shared
    /// gate, without the pump. A badge and an accent border mark selection; a click toggles it and
    /// a double tap opens a preview.
    /// </summary>
    private Button BuildTile(ProductCard card, string url, bool selected)
    {
        var accent = SelectionBrush();
        var image = new Image { Stretch = Stretch.UniformToFill };
        _ = LoadThumbnailAsync(image, url);

        var check = new Border
        {
            Width = 22, Height = 22, CornerRadius = new CornerRadius(11),
            Background = accent, HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 4, 4, 0),
            Visibility = selected ? Visibility.Visible : Visibility.Collapsed,
            Child = new FontIcon { Glyph = "\uE73E", FontSize = 11, Foreground = new SolidColorBrush(Colors.White) },
        };
        var overlay = new Grid();
        overlay.Children.Add(image);
        overlay.Children.Add(check);

        var tile = new Button
        {
            Width = 92, Height = 92,
            Padding = new Thickness(0),
            CornerRadius = new CornerRadius(8),
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(3),
            BorderBrush = selected ? accent : new SolidColorBrush(Colors.Transparent),
            Content = overlay,
        };
        var entry = new TileEntry(url, tile, check);
        card.Tiles.Add(entry);

        ToolTipService.SetToolTip(tile, "单击选择，双击查看原图");
        tile.DoubleTapped += (_, args) => { args.Handled = true; _ = PreviewAsync(url, card.Product.StyleNo); };
        tile.Click += (_, _) =>
        {
            // Remove returns false when the URL was not selected, so one call both unselects and
            // detects the case that needs an add.
            if (!card.Selected.Remove(url))
            {
                card.Selected.Add(url);
            }
            var picked = card.Selected.Contains(url);
            entry.Check.Visibility = picked ? Visibility.Visible : Visibility.Collapsed;
            entry.Tile.BorderBrush = picked ? accent : new SolidColorBrush(Colors.Transparent);
            if (card.CountText is not null)
            {
                card.CountText.Text = card.SelectionText();
            }
            UpdateActions(card);
            // The page count text includes the active card's selected count, so it is refreshed
            // too.
            UpdateCountText();
        };
        return tile;
    }

    private static SolidColorBrush SelectionBrush()
        => new(Color.FromArgb(0xFF, 0x9C, 0x8D, 0xF6));

    /// <summary>
    /// The make buttons are enabled only while at least one image is selected.
    /// </summary>
    private static void UpdateActions(ProductCard card)
    {
        var any = card.Selected.Count > 0;
        if (card.PhotoButton is { } photo)
        {
            photo.IsEnabled = any;
        }
        if (card.VideoButton is { } video)
        {
            video.IsEnabled = any;
        }
    }

    /// <summary>
    /// Downloads the selected images in strip order into a per-StyleNo folder and hands the files
    /// and the product source to the composer. It then navigates to the photo or video workspace;
    /// buttons are disabled during the work and restored from the current selection.
    /// </summary>
    private async Task SendToWorkspaceAsync(ProductCard card, bool photo, Button photoButton, Button videoButton)
    {
        // Filtering the tiles instead of reading the set keeps strip order, since a HashSet has no
        // defined order.
        var urls = card.Tiles.Where(t => card.Selected.Contains(t.Url)).Select(t => t.Url).ToArray();
        if (urls.Length == 0)
        {
            StatusText.Text = "先点选要用的素材图。";
            return;
        }

        photoButton.IsEnabled = false;
        videoButton.IsEnabled = false;
        LoadProductsButton.IsEnabled = false;
        try
        {
            // Without the main view model there is no composer to receive the files.
            if (App.ViewModel is not { } main)
            {
                StatusText.Text = "工作台尚未就绪，请稍后再试。";
                return;
            }

            var directory = Path.Combine(AIVideoStudio.Core.Services.AppPaths.RootDirectory, "qianchuan-materials", SafeFolder(card.Product.StyleNo));
            var files = new List<string>();
            for (var index = 0; index < urls.Length; index++)
            {
                StatusText.Text = $"正在下载素材 {index + 1}/{urls.Length}…";
                var result = await QianchuanImages.DownloadAsync(Services.HttpClient, directory, urls[index], index + 1, _lifetime.Token);
                if (result is not null)
                {
                    files.Add(result.Path);
                }
            }
            // This stops only when every download failed; partial failures pass the remaining
            // files on.
            if (files.Count == 0)
            {
                StatusText.Text = "素材下载失败，请稍后重试。";
                return;
            }

            // The composer may accept fewer files than given; DroppedByLimit reports how many were
            // cut, and the status bar mentions them.
            var added = main.Composer.SetImagePathsDetailed(files);
            // The source lets later jobs be matched back to this product by Id or StyleNo.
            main.Composer.SetQianchuanSource(new QianchuanMaterialSource(card.Product.Id, card.Product.StyleNo, card.Product.Name));
            var dropped = added.DroppedByLimit > 0 ? $"，{added.DroppedByLimit} 张超出上限未带入" : "";
            main.StatusBar = $"已带入 {added.Accepted} 张千川素材「{card.Product.Name}」{dropped}；请选择拍摄参考后生成。";
            // Status goes to the main view model because this page is being left.
            main.RequestNavigation(photo ? "shoot-photo" : "shoot-video");
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception failure)
        {
            StatusText.Text = "带入素材失败：" + failure.Message;
        }
        finally
        {
            photoButton.IsEnabled = card.Selected.Count > 0;
            videoButton.IsEnabled = card.Selected.Count > 0;
            LoadProductsButton.IsEnabled = QianchuanAccess.Allowed;
        }
    }

    // --- 当前商品输出 ------------------------------------------------------
    private void OnRefreshOutputs(object sender, RoutedEventArgs e)
    {
        // Same three steps as a job change, with the index rebuilt first because the rows read it.
        RebuildOutputIndex();
        RenderPage();
        RefreshOutputs(force: true);
    }

    /// <summary>
    /// Redraws the output grid for the active product from its linked jobs. Unless forced, it
    /// compares a signature of each job's id, status, image count, video path and completion time
    /// with the last one, and returns early when they match, so timer ticks leave an unchanged grid
    /// alone.
    /// </summary>
    private void RefreshOutputs(bool force)
    {
        var linkedJobs = LinkedJobs(_activeProduct).ToList();
        // A job with id 7, status value 2, three images, no video and no completion time
        // contributes "7:2:3::".
        var signature = string.Join("|", linkedJobs.Select(record =>
            $"{record.Id}:{(int)record.Status}:{record.ImageOutputPaths.Count}:{record.OutputVideoPath}:{record.CompletedAt?.Ticks}"));
        if (!force && signature == _outputSignature)
        {
            return;
        }
        _outputSignature = signature;
        OutputGrid.Items.Clear();

        // The signature was stored before this check, so with no product the empty signature is
        // kept and later ticks return early.
        if (_activeProduct is null)
        {
            OutputTitle.Text = "生成内容";
            OutputNote.Text = "从左侧选择一个商品，右边会显示它的素材和产出。";
            OutputNote.Visibility = Visibility.Visible;
            return;
        }

        var outputs = new List<(string Path, bool IsVideo, JobRecord Record)>();
        foreach (var record in linkedJobs)
        {
            // Files that no longer exist are left out, both here and in the counts.
            foreach (var path in record.ImageOutputPaths.Where(File.Exists))
            {
                outputs.Add((path, false, record));
            }
            if (record.OutputVideoPath is { Length: > 0 } video && File.Exists(video))
            {
                outputs.Add((video, true, record));
            }
        }
        var imageCount = outputs.Count(item => !item.IsVideo);
        var videoCount = outputs.Count(item => item.IsVideo);
        // Queued, running and stopping jobs count as in progress, which adds the title suffix and
        // changes the empty note.
        var runningCount = linkedJobs.Count(record => record.Status is JobStatus.Queued or JobStatus.Running or JobStatus.Stopping);
        OutputTitle.Text = outputs.Count == 0 ? "生成内容" : $"生成内容 · {imageCount} 图 / {videoCount} 视频" + (runningCount > 0 ? " · 生成中…" : "");
        OutputNote.Text = outputs.Count == 0
            ? (runningCount > 0
                ? "这条商品的任务正在生成，完成后会自动出现在这里。"
                : "还没有从这个商品生成图片或视频。选好素材后点上方按钮开始制作。")
            : "";
        OutputNote.Visibility = outputs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        foreach (var (path, isVideo, record) in outputs)
        {
            OutputGrid.Items.Add(BuildOutputTile(path, isVideo, record));
        }
    }

    /// <summary>主账号的全部任务里，属于当前商品的那些（按 StyleNo 或产品 ID）。</summary>
    private IEnumerable<JobRecord> LinkedJobs(QianchuanProduct? product)
    {
        // With no product, or before the main view model exists, there are no linked jobs.
        if (product is null || App.ViewModel is not { } main)
        {
            return Array.Empty<JobRecord>();
        }

        // A job matches when its ProductId equals the product Id, or its StyleNo is non-empty and
        // equal. Newest first, using the completion time or, when absent, the creation time.
        return main.Jobs.Select(item => item.Record)
            .Where(record => record.QianchuanSource is { } source
                && (string.Equals(source.ProductId, product.Id, StringComparison.Ordinal)
                    || (source.StyleNo.Length > 0 && string.Equals(source.StyleNo, product.StyleNo, StringComparison.Ordinal))))
            .OrderByDescending(record => record.CompletedAt ?? record.CreatedAt)
            .ToList();
    }

    // --- 产出内容 ---------------------------------------------------------
    private void RebuildOutputIndex()
    {
        // Rebuilt from zero from every job on each call, so removed jobs and deleted files drop
        // out of the counts.
        _outputCounts.Clear();
        if (App.ViewModel is not { } main)
        {
            return;
        }

        // 产出数只数属于千川商品的任务；styleCode/产品 ID 都没有时不归属。
        foreach (var record in main.Jobs.Select(item => item.Record))
        {
            if (record.QianchuanSource is not { } source)
            {
                continue;
            }
            // ProductId wins when present, so a job carrying both is counted only under its
            // ProductId.
            var key = source.ProductId.Length > 0 ? source.ProductId : source.StyleNo;
            if (key.Length == 0)
            {
                continue;
            }
            // GetValueOrDefault gives (0, 0) for a new key, so counts add up across several jobs
            // for the same product.
            var (images, videos) = _outputCounts.GetValueOrDefault(key);
            images += record.ImageOutputPaths.Count(File.Exists);
            if (record.OutputVideoPath is { Length: > 0 } video && File.Exists(video))
            {
                videos++;
            }
            _outputCounts[key] = (images, videos);
        }
    }

    /// <summary>
    /// Looks up the product Id first, then StyleNo; when both keys exist only the Id entry is
    /// reported.
    /// </summary>
    private (int Images, int Videos) OutputCount(QianchuanProduct product)
    {
        if (_outputCounts.TryGetValue(product.Id, out var result))
        {
            return result;
        }
        return _outputCounts.TryGetValue(product.StyleNo, out var byStyle) ? byStyle : (0, 0);
    }

    /// <summary>
    /// Builds one output tile: a preview with a play icon for videos, a caption with type, duration
    /// and time, and an OutputRef in Tag for the click handler.
    /// </summary>
    private Border BuildOutputTile(string path, bool isVideo, JobRecord record)
    {
        var image = new Image { Stretch = Stretch.UniformToFill };
        var play = new FontIcon
        {
            Glyph = "\uE768", FontSize = 28,
            Foreground = new SolidColorBrush(Colors.White),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = isVideo ? Visibility.Visible : Visibility.Collapsed,
        };
        var thumb = new Grid { Height = 164 };
        thumb.Children.Add(image);
        thumb.Children.Add(play);

        // Duration uses the output length, falling back to the reference length; zero or less
        // shows no duration.
        var title = new TextBlock
        {
            Text = isVideo ? "视频 · " + FormatDuration(record.OutputDurationSeconds ?? record.ReferenceSeconds) : "图片",
            FontSize = 12, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // Local month-day hour:minute, using the completion time when set and the creation time
        // otherwise.
        var time = new TextBlock
        {
            Text = (record.CompletedAt ?? record.CreatedAt).ToLocalTime().ToString("MM-dd HH:mm"),
            FontSize = 11, Opacity = 0.62, TextTrimming = TextTrimming.CharacterEllipsis,
        };
        var caption = new StackPanel { Spacing = 1, Padding = new Thickness(8, 5, 8, 6) };
        caption.Children.Add(title);
        caption.Children.Add(time);

        var tileGrid = new Grid();
        tileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        tileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        tileGrid.Children.Add(thumb);
        Grid.SetRow(caption, 1);
        tileGrid.Children.Add(caption);

        var tile = new Border
        {
            Width = 168, Height = 208,
            CornerRadius = new CornerRadius(8),
            Background = (Brush)Application.Current.Resources["SurfaceInsetBrush"],
            Child = tileGrid,
            Tag = new OutputRef(path, isVideo),
        };
        ToolTipService.SetToolTip(tile, record.Title + "\n" + path);
        // Fire-and-forget; a failure only leaves the preview blank.
        _ = LoadOutputThumbnailAsync(image, path, isVideo);
        return tile;
    }

    /// <summary>
    /// Videos use a cached extracted frame; images are loaded as a preview at size 320 and
    /// converted to an image source. The source is set through the dispatcher queue, and failures
    /// other than cancellation are logged.
    /// </summary>
    private async Task LoadOutputThumbnailAsync(Image image, string path, bool isVideo)
    {
        try
        {
            if (isVideo)
            {
                if (await VideoThumbnailCache.GetOrExtractAsync(path, _lifetime.Token) is not { } poster)
                {
                    return;
                }
                DispatcherQueue.TryEnqueue(() => image.Source = new BitmapImage(new Uri(poster)));
                return;
            }

            var preview = await ImagePreviewFactory.LoadAsync(path, 320, _lifetime.Token);
            if (!preview.Succeeded)
            {
                return;
            }
            var source = Converters.PathToImageConverter.ThumbnailSource(preview);
            DispatcherQueue.TryEnqueue(() => image.Source = source);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception failure)
        {
            Services.Logger.Write("千川产出缩略图失败：" + failure.Message);
        }
    }

    private void OnOutputClick(object sender, ItemClickEventArgs e)
    {
        // Only Borders whose Tag is an OutputRef are acted on; any other clicked item is ignored.
        if (e.ClickedItem is not Border { Tag: OutputRef output })
        {
            return;
        }

        try
        {
            // Videos open through the shell; images open in the in-app viewer.
            if (output.IsVideo)
            {
                ShellFileLauncher.Open(output.Path);
            }
            else
            {
                ImageViewer.ShowAsync(XamlRoot, output.Path);
            }
        }
        catch (Exception failure)
        {
            StatusText.Text = "打开产出失败：" + failure.Message;
        }
    }

    // --- 工具 -------------------------------------------------------------
    private void AddNote(string text)
    {
        // Appends a dim, wrapped note after any rows in the product list.
        ProductList.Children.Add(new TextBlock { Text = text, FontSize = 12, TextWrapping = TextWrapping.Wrap, Opacity = 0.75 });
    }

    /// <summary>
    /// Returns the product's selection set, creating and storing an empty one on first use, so
    /// later calls get the same instance.
    /// </summary>
    private HashSet<string> SelectionFor(QianchuanProduct product)
    {
        if (!_selection.TryGetValue(product.Id, out var selected))
        {
            selected = new HashSet<string>(StringComparer.Ordinal);
            _selection[product.Id] = selected;
        }
        return selected;
    }

    /// <summary>
    /// Prefers the shop name on the product, then the name from the loaded shop list by shop id,
    /// then a placeholder.
    /// </summary>
    private string ShopName(QianchuanProduct product)
    {
        var name = product.Shop?.Name;
        if (string.IsNullOrWhiteSpace(name) && product.Shop?.Id is {Length: > 0} shopId)
        {
            name = _shopNames.GetValueOrDefault(shopId);
        }
        return string.IsNullOrWhiteSpace(name) ? "未分店铺" : name;
    }

    /// <summary>
    /// Resolves the main account id in this order: the stored cloud main account id, then the
    /// subject of an account token, then the manually entered id trimmed. Returns an empty string
    /// when none of them apply.
    /// </summary>
    private static string MainAccountId()
    {
        if (Services.Settings.CloudMainAccountId is { } cloud)
        {
            return cloud.ToString();
        }
        var claim = CloudTokenClaims.Read(Services.Settings.CloudAccountToken);
        // Only an account-kind claim with a non-empty, all-digit subject is accepted.
        if (claim?.Kind == "account" && claim.Subject.Length > 0 && claim.Subject.All(char.IsDigit))
        {
            return claim.Subject;
        }
        // 用户在设置里手填的千川主账号 ID
        return Services.Settings.QianchuanUserId?.Trim() ?? "";
    }

    /// <summary>
    /// Null shows as unknown; otherwise local time as year-month-day hour:minute.
    /// </summary>
    private static string FormatCreated(DateTimeOffset? value)
        => value is null ? "未知" : value.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm");

    /// <summary>
    /// Group separators follow the current culture, e.g. 12345 as "12,345"; null shows "-".
    /// </summary>
    private static string FormatCount(int? value)
        => value is { } count ? count.ToString("N0") : "-";

    /// <summary>
    /// One decimal place, so 12.34 gives "12.3 秒"; zero or negative gives an empty string.
    /// </summary>
    private static string FormatDuration(double seconds) => seconds > 0 ? $"{seconds:0.0} 秒" : "";

    /// <summary>
    /// Every character that is not a letter, digit, '-' or '_' becomes '-'. Outer dashes are
    /// trimmed, an empty result becomes "product", and the name is cut to 60 characters. "AB 12/3"
    /// gives "AB-12-3", and "//" gives "product".
    /// </summary>
    private static string SafeFolder(string value)
    {
        var safe = new string(value.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-').ToArray()).Trim('-');
        return safe.Length == 0 ? "product" : safe[..Math.Min(safe.Length, 60)];
    }

    /// <summary>
    /// Holds detail state for the active product: the product, its shop name, its tiles, the shared
    /// selection set, and the controls that show the selection.
    /// </summary>
    private sealed class ProductCard
    {
        public ProductCard(QianchuanProduct product, string shopName, HashSet<String> selected)
        {
            Product = product;
            ShopName = shopName;
            Tiles = new List<TileEntry>();
            Selected = selected;
        }

        public QianchuanProduct Product { get; }
        public string ShopName { get; }
        public List<TileEntry> Tiles { get; }
        /// <summary>
        /// Same instance as the entry in _selection, so changes persist after switching products.
        /// </summary>
        public HashSet<string> Selected { get; }

        /// <summary>
        /// Set in BuildDetail after construction and null until then; the tile click handler checks
        /// for null.
        /// </summary>
        public TextBlock? CountText { get; set; }

        public Button? PhotoButton { get; set; }

        public Button? VideoButton { get; set; }

        public string SelectionText()
        {
            // 0 selected shows the prompt, and 2 shows "已选 2 张".
            return Selected.Count == 0 ? "点选素材图" : $"已选 {Selected.Count} 张";
        }
    }

    /// <summary>
    /// Links a tile's URL to its button and badge so a click can restyle both.
    /// </summary>
    private sealed record TileEntry(string Url, Button Tile, Border Check);

    /// <summary>
    /// Kept in an output tile's Tag to tell OnOutputClick which file to open and whether to treat
    /// it as a video.
    /// </summary>
    private sealed record OutputRef(string Path, bool IsVideo);
}
