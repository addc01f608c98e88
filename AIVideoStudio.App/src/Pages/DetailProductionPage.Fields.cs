/*
 * Holds the detail-production page's state and the small helpers that its other partial fragments
 * call. The constructor binds the product list and loads the stored media settings and private
 * templates. When the page loads, it restores the saved session, then syncs cloud templates and
 * brand settings in that order. Adding folders runs from the folder picker, through a per-folder
 * subfolder choice, to a scan, with _busy blocking overlapping scans and the session saved
 * afterwards. Layout billing authorizes one usage unit before the local render and later settles
 * or voids it, using the automatic fixture's simulated billing session whenever a fixture exists.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using AIVideoStudio.App.Platform;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

/// <summary>The page's state, its start, and the names its fragments call it by.</summary>
public sealed partial class DetailProductionPage
{
    /// <summary>
    /// The constructor sets this collection as ProductList's ItemsSource, so adding or removing a
    /// state here updates the cards directly.
    /// </summary>
    private readonly ObservableCollection<ProductState> _products = [];
    /// <summary>
    /// Cancelled on Unloaded; scans pass its token, so a scan that is still running stops adding
    /// products once the page is gone.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private readonly DetailProductionFolderReader _reader = new(new WindowsDetailProductionImagePreparer(), new WindowsDetailProductionPdfPageReader());
    private readonly DetailProductionRenderer _renderer = new();
    private readonly DetailProductionTemplate _template = DetailProductionTemplateCatalog.Yep;
    /// <summary>
    /// Ticks once a second while it runs, refreshing the elapsed run time through UpdateRunElapsed.
    /// </summary>
    private readonly DispatcherTimer _runTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly Stopwatch _runWatch = new();
    private readonly DetailWorkflow _vm = new();
    private readonly string _editorPreviewRoot = Path.Combine(Path.GetTempPath(), "aivideo-detail-template-preview");
    private DetailProductionMediaSettings _mediaSettings = DetailProductionMediaSettings.Default;
    private IReadOnlyList<DetailProductionTemplate> _privateTemplates = [];
    private DetailProductionAnalysisService? _analysis;
    private AutomaticModelFixture? _automaticFixture;
    private DetailProductionTemplate? _huTemplate;
    private DetailProductionTemplate? _blankTemplate;
    private CancellationTokenSource _quotePreparation = new();
    private ScrollViewer _detailScroll = new();
    private string _accountScope = "local";
    private string _runStage = "";
    private int _quoteVersion;
    /// <summary>
    /// _busy guards folder scanning and selection changes, and together with _quotePreparing it
    /// makes up _productWorkflowBusy.
    /// </summary>
    private bool _busy, _quotePreparing, _compactList, _syncingSelectAll, _suppressTemplateChange;
    private bool _sessionRestored, _restoringSession, _brandSyncInFlight;

    private const string AutomaticModelFixtureVariable = "AIVIDEO_DETAIL_PRODUCTION_MODEL_FIXTURE";
    private const string SettlementTitle = "分析按次结算，详情页本机排版。";
    /// <summary>
    /// Media settings, the logo and the session all live under
    /// AppPaths.RootDirectory/detail-production: settings.json and logo.png sit in its media
    /// subfolder, while session.json sits one level up.
    /// </summary>
    private string MediaSettingsDirectory => Path.Combine(AppPaths.RootDirectory, "detail-production", "media");
    private string MediaSettingsPath => Path.Combine(MediaSettingsDirectory, "settings.json");
    private string StoredLogoPath => Path.Combine(MediaSettingsDirectory, "logo.png");
    private string SessionPath => Path.Combine(AppPaths.RootDirectory, "detail-production", "session.json");

    public DetailProductionPage()
    {
        // Must run first so that ProductList and AccountHint exist before they are assigned below.
        InitializeComponent();
        ProductList.ItemsSource = _products;
        ProductList.ItemTemplate = new ProductCardFactory();
        _accountScope = CurrentAccountScope();
        _runTimer.Tick += (_, _) => UpdateRunElapsed();
        LoadMediaSettings();
        LoadPrivateTemplates();
        RefreshBatchTemplatePicker();
        InitializeAutomaticFixtureIfRequested();
        AccountHint.Text = "分析会把图片压缩副本和文档文本发送给模型；成品在本机生成。";
        UpdateActions();
        // Each step is awaited in turn, so the cloud syncs start only after the saved session has
        // been restored, and the pending button refreshes last.
        Loaded += async (_, _) =>
        {
            await RestoreSessionAsync();
            await SyncCloudTemplatesAsync();
            await SyncBrandSettingsFromCloudAsync();
            RefreshPendingButton();
        };
        Unloaded += (_, _) => { _lifetime.Cancel(); _runTimer.Stop(); };
    }

    /// <summary>Adds each picked folder as a product; a folder with subfolders asks whether each subfolder is one product.</summary>
    private async void OnAddFoldersClick(object sender, RoutedEventArgs e)
    {
        // Returns before opening the picker while a scan is running or when the current account
        // cannot be used.
        if (_busy || !CanUseCurrentAccount()) return;
        var picked = await FilePickerHelpers.PickMultipleProductFoldersAsync(App.MainWindowHandle);
        var folders = new List<string>();
        foreach (var folder in picked)
        {
            // A folder with no subfolders becomes one product. Otherwise the dialog is given the
            // subfolder count and the folder's own file count. For example, with 3 subfolders:
            // Primary adds the 3 subfolders as separate products, Secondary adds the folder
            // itself, and any other result skips it.
            var subfolders = Directory.GetDirectories(folder);
            if (subfolders.Length == 0) { folders.Add(folder); continue; }
            var choice = await AskFolderImportModeAsync(folder, subfolders.Length, Directory.GetFiles(folder).Length);
            if (choice == ContentDialogResult.Primary) folders.AddRange(subfolders);
            else if (choice == ContentDialogResult.Secondary) folders.Add(folder);
        }
        // Also called when nothing was chosen; an empty list adds nothing, reports 0 added, saves
        // the session and refreshes the actions.
        await ScanProductFoldersAsync(folders);
    }

    private async Task ScanProductFoldersAsync(IReadOnlyList<string> folders)
    {
        // Checked again here because _busy can change while the picker and dialogs are awaited.
        if (_busy) return;
        var added = 0;
        _busy = true; UpdateActions();
        try
        {
            foreach (var folder in folders)
            {
                // A folder already in the list is skipped and not counted, with paths compared
                // case-insensitively, so adding the same path twice does not duplicate a card.
                if (_products.Any(product => string.Equals(product.Folder, folder, StringComparison.OrdinalIgnoreCase))) continue;
                PageStatus.Text = "正在读取 " + new DirectoryInfo(folder).Name + "…";
                ProductState state;
                // Cancellation leaves the whole loop, but finally still runs, so products already
                // added are saved. Any other error becomes a failed product card, and the
                // remaining folders are still scanned.
                try { state = await ScanProductAsync(folder, _lifetime.Token); }
                catch (OperationCanceledException) { return; }
                catch (Exception ex) { state = CreateFailedProduct(folder, ex.Message); }
                state.RefreshCard();
                _products.Add(state);
                added++;
            }
            PageStatus.Text = $"已添加 {added} 款商品。";
        }
        finally
        {
            _busy = false; SaveSession(); SyncSelectAll();
            // Quotes are requested only when at least one product was added; otherwise only the
            // action buttons are refreshed.
            if (added > 0) RefreshQuotesForUnpreparedProducts("正在获取分析报价…");
            else UpdateActions();
        }
    }

    /// <summary>Rescans every product in the list from its source folder.</summary>
    private async Task ScanProductFoldersAsync()
    {
        // Iterates over a snapshot, so rescans that change _products do not disturb the loop.
        foreach (var state in _products.ToArray()) await RescanProductAsync(state);
    }

    private void OnTemplateEditorClick(object sender, RoutedEventArgs e) => OpenTemplateEditor();
    private async void OnMediaSettingsClick(object sender, RoutedEventArgs e) => await ShowMediaSettingsAsync();
    private async void OnMainImageLogoClick(object sender, RoutedEventArgs e) => await ShowMainImageLogoSettingsAsync();
    private void OnTrimBatchClick(object sender, RoutedEventArgs e) => BatchHandleOverLimitAsync();

    /// <summary>
    /// True while either a scan or a quote preparation is in progress.
    /// </summary>
    private bool _productWorkflowBusy => _busy || _quotePreparing;
    private void SetStatus(string message) => PageStatus.Text = message;
    private void ApplySelection(bool selected)
    {
        // Ignored while a scan runs; otherwise the select-all state, the saved session and the
        // actions are brought up to date.
        if (_busy) return;
        SyncSelectAll(); SaveSession(); UpdateActions();
    }

    /// <summary>
    /// Requires at least one of the two flags, so passing both as false always gives false, even
    /// when the page is idle and the account is usable.
    /// </summary>
    private bool SubmitDetailSideIntentOnly(bool detail = true, bool mainImage = true) =>
        (detail || mainImage) && !_productWorkflowBusy && CanUseCurrentAccount();
    /// <summary>
    /// The returned task is discarded, so the caller does not wait for the run to finish.
    /// </summary>
    private void StartProductFlow(ProductState state, bool mainImageOnlyIntent = true) =>
        _ = RunProductsAsync([state], includeMainImages: mainImageOnlyIntent);
    private void StartMainImageOnlyFlow(ProductState state) => _ = MakeMainImagesAsync(state);
    private void StartManualDetailFlow(ProductState state) => _ = ShowMissingInformationAsync(state, manualSeed: true);
    private void OpenProductMetadataEditor(ProductState state, bool force) => _ = ShowMissingInformationAsync(state, reviewOnly: force);
    private void OpenPreview(ProductState state) => _ = PreviewAsync(state);
    private Task OpenMainImageOrderAsync(ProductState state) => EditMainImageOrderAsync(state);
    /// <summary>
    /// The rescan completes before identification starts on the refreshed state.
    /// </summary>
    private async Task ResolveAndBindProductState(ProductState state) { await RescanProductAsync(state); await RunIdentifyOnlyAsync(state); }
    private Task RunIdentifyOnlyAsync(ProductState state) => IdentifyProductsAsync([state]);
    private Task SupplementMissingMaterialsAsync(ProductState state) => SupplementAndContinueAsync(state);
    private Task ProductMainImageActionAsync(ProductState state) => MakeMainImagesAsync(state);
    private void RemoveProductCard(ProductState state) => RemoveProduct(state);
    private static void OpenPath(string? path)
    {
        // Opens only a path that exists as a file or a directory; null, blank or missing paths do
        // nothing.
        if (!string.IsNullOrWhiteSpace(path) && (File.Exists(path) || Directory.Exists(path))) _ = OpenOutputAsync(path);
    }

    private Task<bool> ConfirmPaidRunAsync(IReadOnlyList<ProductState> products, bool standaloneBlank, bool analysisOnly = false) =>
        ConfirmGenerationAsync(products, analysisOnly, standaloneBlank);

    /// <summary>
    /// False while the product has no facts; otherwise the facts are checked against the template
    /// chosen for that product.
    /// </summary>
    private bool OverLimit(ProductState state) =>
        state.Facts is { } facts && HasOverLimitRoles(facts, TemplateFor(state.TemplateId));

    /// <summary>
    /// Any non-null footer counts, even an empty one, while a logo counts only when its file still
    /// exists on disk.
    /// </summary>
    private static bool HasBranding(DetailProductionMediaSettings settings) =>
        settings.FooterText != null || (settings.LogoPath != null && File.Exists(settings.LogoPath));

    private static CloudDetailBrandSettingsClient? BrandSettingsClient()
    {
        var settings = Services.Settings;
        if (!CloudIdentity.IsSignedIn(settings) || string.IsNullOrWhiteSpace(settings.CloudBaseUrl)) return null;
        // The subaccount token is used when it is non-blank, and the account token otherwise. Null
        // is returned when the user is not signed in, the base URL is blank, or both tokens are
        // blank.
        var bearer = string.IsNullOrWhiteSpace(settings.CloudSubaccountToken) ? settings.CloudAccountToken : settings.CloudSubaccountToken;
        return string.IsNullOrWhiteSpace(bearer) ? null : new CloudDetailBrandSettingsClient(Services.HttpClient, settings.CloudBaseUrl, bearer);
    }

    private async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog)
    {
        // Keeps a XamlRoot already set on the dialog. A COMException from ShowAsync becomes a
        // status message and None, so callers handle it like a dismissed dialog.
        dialog.XamlRoot ??= XamlRoot;
        try { return await dialog.ShowAsync(); }
        catch (System.Runtime.InteropServices.COMException)
        {
            PageStatus.Text = "已有其他弹窗打开，请先关闭后再试。";
            return ContentDialogResult.None;
        }
    }

    private Task ShowMessageAsync(string title, string message) => ShowDialogAsync(new ContentDialog
    {
        Title = title, Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, CloseButtonText = "知道了", XamlRoot = XamlRoot
    });

    /// <summary>
    /// Each brush is resolved through ModelLibraryPage.ResourceBrush from a theme resource key
    /// together with an ARGB colour.
    /// </summary>
    private static Brush ThemeBorder() => ModelLibraryPage.ResourceBrush("BorderSolidBrush", Windows.UI.Color.FromArgb(255, 67, 75, 91));
    private static Brush ThemePanel() => ModelLibraryPage.ResourceBrush("SurfaceSolidBrush", Windows.UI.Color.FromArgb(255, 32, 34, 40));
    private static Brush ThemeText() => ModelLibraryPage.ResourceBrush("TextFillColorPrimaryBrush", Windows.UI.Color.FromArgb(255, 242, 243, 245));
    private static Brush ThemeWindow() => ModelLibraryPage.ResourceBrush("WindowBackgroundBrush", Windows.UI.Color.FromArgb(255, 20, 21, 25));

    /// <summary>
    /// Builds a semibold title over a smaller, dimmed, wrapping description, placed 8 pixels below
    /// the previous content.
    /// </summary>
    private static StackPanel MissingSection(string title, string description) => new()
    {
        Spacing = 2, Margin = new Thickness(0, 8, 0, 0),
        Children =
        {
            new TextBlock { Text = title, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold },
            new TextBlock { Text = description, FontSize = 12, Opacity = 0.75, TextWrapping = TextWrapping.Wrap }
        }
    };

    /// <summary>The layout charge of a detail page: held before the local render, settled after export, voided on failure.</summary>
    private async Task<long> AuthorizeLayoutAsync(string journalId, CancellationToken token) =>
        AutomaticFixture?.CreateBillingSession(AnalysisSettingsForService()) is { } simulated
            ? await simulated.AuthorizeAsync(journalId, token)
            : (await LayoutBilling().AuthorizeAsync(new BillingAuthorizeRequest("detail-layout", "detail-render", 1, journalId, BillingMode.Usage,
                TaskKind: "detail-layout"), token)).UsageId;
    /// <summary>
    /// As with authorization, the fixture's simulated session takes over when a fixture exists;
    /// otherwise the cloud client settles quantity 1, matching the single unit that was authorized.
    /// </summary>
    private Task SettleLayoutAsync(long usageId, CancellationToken token) =>
        AutomaticFixture?.CreateBillingSession(AnalysisSettingsForService()).SettleAsync(usageId, token) ?? LayoutBilling().SettleAsync(usageId, 1, token);
    /// <summary>
    /// A null usage id means nothing was authorized, so the returned task is already complete and
    /// no call is made.
    /// </summary>
    private Task VoidLayoutAsync(long? usageId, CancellationToken token) => usageId is not { } id ? Task.CompletedTask
        : AutomaticFixture?.CreateBillingSession(AnalysisSettingsForService()).VoidAsync(id, token) ?? LayoutBilling().VoidAsync(id, token);
    /// <summary>
    /// A new client is created on each call, and it reads Services.Settings through a delegate, so
    /// it sees the settings current at the time of each request.
    /// </summary>
    private static CloudBillingClient LayoutBilling() => new(Services.HttpClient, () => Services.Settings, Services.Logger.Write);

    /// <summary>What the card menu's identify entry records; nothing else reads the page's workflow yet.</summary>
    private sealed class DetailWorkflow
    {
        public string? ProductId { get; set; }
    }
}
