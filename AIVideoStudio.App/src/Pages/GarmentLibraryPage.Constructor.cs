/*
 * Sets up the garment library page's state and lifecycle. The constructor wires a Delete shortcut,
 * restores styling preferences and creates a five-second polling timer. Its Loaded and Unloaded
 * handlers resume or reconnect work when the cached page reappears, and stop timers, cancellation
 * and players when it leaves. Most fields are string-keyed dictionaries and sets, plus semaphores
 * that cap concurrent refreshes and image loads. The styling helpers keep the gender selector in
 * step with saved per-customer settings or a chosen model, using a guard flag so programmatic
 * changes are not saved back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AIVideoStudio.Core.Services;
using AIVideoStudio.Core.Models;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.Storage.Pickers;
using Microsoft.Windows.System;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;
namespace AIVideoStudio.App.Pages;
public sealed partial class GarmentLibraryPage : Page
{
    private string _catalogPrimaryRole = "AUTO";
    private readonly Dictionary<string, List<JsonElement>> _catalogRecords = new();
    private List<PendingRequest> _groupActivity = [];
    private List<JsonElement> _productGroups = [];
    private List<JsonElement> _materialPackages = [];
    private string _materialSignature = "";
    /// <summary>
    /// Created with a count of one, so only one material refresh can hold it at a time.
    /// </summary>
    private readonly SemaphoreSlim _materialRefresh = new(1, 1);
    private readonly HashSet<string> _materialFinalizing = [];
    private readonly Dictionary<string, string> _materialSaveErrors = [];
    private readonly HashSet<string> _materialRecognizing = [];
    private readonly HashSet<string> _materialSubmitting = [];
    private readonly HashSet<string> _materialRecognitionFailed = [];
    private readonly Dictionary<string, Button> _materialBoardButtons = [];
    private int _modelPhotoPages = 1;
    private string _modelPhotoContext = "";
    private string _modelPhotoWindow = "";
    private readonly Dictionary<string, BitmapImage> _modelPhotoPreviews = [];
    private readonly HashSet<string> _selectedModelPhotos = [];
    private readonly Dictionary<string, CheckBox> _modelPhotoChecks = [];
    private string _modelSelectionContext = "";
    private string[] _modelPageIds = [];
    private int _modelPreviewSize = 1;
    private readonly GarmentProductViewLoading _productViews = new();
    private string _detailGroupId = "";
    private List<JsonElement> _sourceLibraryRecords = [];
    private int _sourceVisibleLimit = 12;
    private readonly Dictionary<string, StyleGalleryCard> _styleGallery = [];
    private readonly List<string> _styleGalleryOrder = [];
    private readonly Dictionary<StyleGalleryCard, int> _clientBoardCardRuns = [];
    private readonly Dictionary<StyleGalleryCard, TextBlock> _clientBoardCardStatus = [];
    private readonly Dictionary<string, Border> _styleChoiceCards = [];
    private readonly HashSet<string> _expandedStyleDetails = [];
    /// <summary>
    /// Returns "" when the element is not an object or lacks the field; other values use
    /// JsonElement.ToString, so a number 3 gives "3" and JSON true gives "True".
    /// </summary>
    private static string Text(JsonElement element, string field) => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(field, out var value) ? value.ToString() : "";
    private static string Id(JsonElement element) => Text(element, "record_id");
    /// <summary>
    /// Accepts JSON true (read as "True"), the strings "true" and "True", and 1 as number or
    /// string; anything else, including a missing field, counts as not archived.
    /// </summary>
    private static bool IsArchived(JsonElement product) => Text(product, "archived") is "1" or "True" or "true";
    private static string Scope(JsonElement product)
    {
        var value = Text(product, "target_scope");
        // The match is case-sensitive, so "upper", an empty value or any unknown scope all fall
        // back to "AUTO".
        return value is "UPPER" or "LOWER" or "FULL_BODY" or "SET" ? Text(product, "target_scope") : "AUTO";
    }
    /// <summary>
    /// "AUTO" and any unrecognised scope share the default label.
    /// </summary>
    private static string ScopeLabel(string scope) => scope switch { "UPPER" => "上装", "LOWER" => "下装", "FULL_BODY" => "连身服装", "SET" => "套装", _ => "自动识别目标" };
    private List<JsonElement> _products = [];
    private List<JsonElement> _records = [];
    private List<JsonElement> _trashedBoards = [];
    private readonly List<FrameworkElement> _cards = [];
    private readonly HashSet<string> _selected = [];
    private readonly Dictionary<string, BitmapImage> _images = [];
    private readonly Dictionary<string, BitmapImage> _productCoverImages = [];
    private readonly Dictionary<string, MediaPlayer> _videoPlayers = [];
    /// <summary>
    /// GetProperty throws when the record has no "payload" property, so callers must pass records
    /// that carry one.
    /// </summary>
    private static JsonElement Payload(JsonElement r) => r.GetProperty("payload");
    private string _targetScope = "AUTO";
    private string _scope = "";
    private readonly GarmentGenerationActivity _generationActivity = new();
    private string _recordViewSignature = "";
    private string _gallerySignature = "";
    /// <summary>
    /// The record and library refresh gates each admit a single holder, which serialises those
    /// reloads.
    /// </summary>
    private readonly SemaphoreSlim _recordRefresh = new(1, 1);
    private readonly SemaphoreSlim _libraryRefresh = new(1, 1);
    /// <summary>
    /// Lets up to four product-card loads hold the gate at once; the poster gate below allows two
    /// and the gallery image gate four.
    /// </summary>
    private readonly SemaphoreSlim _productCardGate = new(4, 4);
    private int _productDisplayLimit = 30;
    /// <summary>
    /// Coalesces completion-triggered refreshes over a 150 ms interval.
    /// </summary>
    private readonly CoalescedRefresh _completionRefresh = new(TimeSpan.FromMilliseconds(150));
    private readonly Dictionary<string, string> _galleryCardVersions = [];
    private readonly Dictionary<string, FrameworkElement> _galleryCardsByKey = [];
    private readonly SemaphoreSlim _posterGate = new(2, 2);
    private readonly SemaphoreSlim _galleryImageGate = new(4, 4);
    private readonly Dictionary<string, SemaphoreSlim> _originalFileGates = [];
    private List<PendingRequest> _pending = [];
    private readonly List<PendingRequest> _clientBoardTasks = [];
    private List<DirectorSessionDraft> _directorDrafts = [];
    /// <summary>
    /// Cancelled on Unloaded and replaced on the next Loaded, so work started with an old token
    /// stops when the page leaves.
    /// </summary>
    private CancellationTokenSource _lifetime = new();
    private string _recordSyncSignature = "";
    /// <summary>
    /// Weak references let cached gallery previews be collected while still reusable if they stay
    /// alive.
    /// </summary>
    private readonly Dictionary<string, WeakReference<BitmapImage>> _galleryPreviews = [];
    public GarmentLibraryPage()
    {
        // The page instance survives navigation, so Loaded and Unloaded can fire repeatedly on the
        // same object; the handlers below are written for that.
        NavigationCacheMode = NavigationCacheMode.Required;
        InitializeComponent();
        PageInstance = this;
        var delete = new KeyboardAccelerator { Key = VirtualKey.Delete };
        // The accelerator's args go to the delete routine along with the key press.
        delete.Invoked += async (_, args) => await DeleteSelectedGalleryBoardAsync(args);
        KeyboardAccelerators.Add(delete);
        InitializeProductShortcuts();
        InitializeStylingPreferences();
        _timer = DispatcherQueue.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(5);
        _timer.Tick += async (_, _) =>
        {
            // The timer keeps ticking but does nothing while other work runs, in demo mode, with
            // no garment, or when materials are inactive and no visible request for the current
            // garment needs a refresh.
            if (_busy || _productViews.Loading || _polling || _demo || _garment == null || (!MaterialsActive && !VisibleGenerationRequests().Any(x =>
                    x.Garment == _garment
                    && GarmentGenerationProgress.ShouldRefresh(x.State, x.Error, x.PollingPaused))))
                return;
            // The handler is async and a poll can outlast the five-second interval; _polling stops
            // overlapping polls and is cleared in finally.
            _polling = true;
            // Cancellation from unloading is swallowed silently; other failures show a warning,
            // and the next tick tries again.
            try { CheckIdentity(); await PollAsync(false); }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Message("自动查询失败：" + ex.Message + "。稍后继续查询，或手动重试查询。", InfoBarSeverity.Warning); }
            finally { _polling = false; SetEnabled(); }
        };
        Loaded += async (_, _) =>
        {
            // Guards against a second Loaded before Unloaded resets the flag.
            if (_loaded) return;
            _loaded = true;
            // A previous Unloaded cancelled the token; a fresh source is needed or every new
            // request would be cancelled at once.
            if (_lifetime.IsCancellationRequested)
            {
                _lifetime.Dispose();
                _lifetime = new();
            }
            // Matched by the unsubscribe in Unloaded so the cached page does not stack handlers.
            Services.SettingsChanged += SettingsChanged;
            while (_busy && _loaded) await Task.Delay(25);
            if (!_loaded) return;
            var connected = _client != null;
            // CheckIdentity throwing InvalidOperationException is treated as a lost connection,
            // which sends the page through full initialisation instead.
            try { if (connected) CheckIdentity(); }
            catch (InvalidOperationException) { connected = false; }
            if (!connected)
                await RunAsync(InitializeAsync, false);
            else
            {
                if (_garment != null)
                {
                    // A miss returns default(JsonElement), whose ValueKind is Undefined, so only a
                    // real product match starts a product view load.
                    if (_products.FirstOrDefault(p => Text(p, "garment_id") == _garment).ValueKind == JsonValueKind.Object && !_demo)
                    {
                        // The product view is tied to the lifetime token and runs without being
                        // awaited, so Unloaded cancelling the token stops it.
                        var productView = _productViews.Begin(_scope, _garment, _lifetime.Token);
                        SetEnabled();
                        _ = RefreshProductViewAsync(_client, productView);
                    }
                    else _timer.Start();
                    if (!_demo) _ = RefreshDirectorAvailabilityAsync(_garment, _client);
                }
                // The library is resynchronised on every connected reload, with or without a
                // garment.
                _ = SynchronizeLibraryAsync();
            }
        };
        Unloaded += (_, _) =>
        {
            // The product view is remembered before its loading is cancelled, and the lifetime
            // token is cancelled before video players are disposed.
            RememberProductView();
            _productViews.Cancel();
            _loaded = false;
            CancelGalleryLayout();
            StopModelPhotoPreviews();
            Services.SettingsChanged -= SettingsChanged;
            _timer.Stop();
            _lifetime.Cancel();
            DisposeVideoPlayers();
        };
    }

    private void InitializeStylingPreferences()
    {
        // The flag must be set before the calls below, since RestoreStylingPreference and
        // StylingGenderChanged do nothing until it is true.
        _stylingPreferencesInitialized = true;
        // Keeps the "colour unavailable" notice the opposite of the colour choice's visibility
        // whenever that changes.
        ProductColorChoice.RegisterPropertyChangedCallback(UIElement.VisibilityProperty, (_, _) => UpdateStylingColorAvailability());
        UpdateStylingColorAvailability();
        RestoreStylingPreference();
        // Restores again on each load, because settings or the customer may change while the page
        // is cached.
        Loaded += (_, _) => RestoreStylingPreference();
    }
    private void UpdateStylingColorAvailability() =>
        ProductColorUnavailable.Visibility = ProductColorChoice.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    private void RestoreStylingPreference()
    {
        if (!_stylingPreferencesInitialized || _demo) return;
        var settings = Services.Settings;
        // A changed customer scope drops the current styling model, so one customer's model is not
        // carried over to another.
        var customer = GarmentStylingPreferences.CustomerScope(settings, StylingPreferenceEndpoint);
        if (customer != _stylingPreferenceCustomer) ResetStylingModel(false);
        _stylingPreferenceCustomer = customer;
        // A chosen styling model fixes the gender through ApplyStylingModelGender, so saved
        // preferences are not applied over it.
        if (_stylingModel != null) return;
        _restoringStylingGender = true;
        // The guard flag stops StylingGenderChanged from saving this programmatic change; index 1
        // means "MALE" and any other stored value selects index 0.
        try { StylingGender.SelectedIndex = GarmentStylingPreferences.GetGender(settings, StylingPreferenceEndpoint) == "MALE" ? 1 : 0; }
        finally { _restoringStylingGender = false; }
        StylingGenderHint.Text = "切换后自动记住，下次沿用。";
    }
    private void StylingGenderChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_stylingPreferencesInitialized || _restoringStylingGender || _demo || StylingGender.SelectedIndex < 0) return;
        // Changes go to a cloned settings object and are saved only when SetGender reports a
        // change.
        var settings = Services.CloneCurrentSettings();
        // If the customer changed since the last restore, the selector is reloaded for the new
        // customer instead of saving under the wrong one.
        if (GarmentStylingPreferences.CustomerScope(settings, StylingPreferenceEndpoint) != _stylingPreferenceCustomer)
        {
            RestoreStylingPreference();
            return;
        }
        if (_stylingModel != null) return;
        var gender = StylingGender.SelectedIndex == 1 ? "MALE" : "FEMALE";
        try
        {
            if (GarmentStylingPreferences.SetGender(settings, gender, StylingPreferenceEndpoint))
                Services.SaveSettings(settings);
        }
        catch (Exception ex) { Message("搭配对象已切换，本地偏好保存失败：" + ex.Message, InfoBarSeverity.Warning); }
    }
    private void ApplyStylingModelGender()
    {
        if (_stylingModel == null) return;
        _restoringStylingGender = true;
        // Same guard as in restore, so syncing to the model is not saved as a user preference.
        try { StylingGender.SelectedIndex = _stylingModel.Gender == "MALE" ? 1 : 0; }
        finally { _restoringStylingGender = false; }
        StylingGenderHint.Text = "搭配对象已随指定模特同步。";
    }
    private async void SupplierImportClick(object sender, RoutedEventArgs e) => await ShowSupplierImportAsync(null, false, null, null, null, null);

    /// <summary>
    /// Toggles the trash view, clamps the tab to the first three, and clears the gallery signature
    /// so the gallery rebuilds instead of being skipped as unchanged.
    /// </summary>
    private async void LookTrashClick(object sender, RoutedEventArgs e) => await RunAsync(async () =>
    {
        _lookTrash = !_lookTrash;
        if (ContentTabs.SelectedIndex is < 0 or > 2) ContentTabs.SelectedIndex = 0;
        _gallerySignature = "";
        await LoadRecordsAsync();
    }, true);
    private async Task ChangeBoardTrashAsync(string id, string action) => await RunAsync(async () =>
    {
        // The action text forms the endpoint path, for example "restore" or "permanent-delete".
        try { await _client!.PostAsync($"/api/garment/director-workbench/{action}", JsonContent.Create(new { bundleRecordId = id }), _lifetime.Token); }
        catch (HttpRequestException) when (action == "restore")
        {
            var changed = await RestoreBoardTrashAsync(false);
            if (changed != 1) throw;
            Message("已从回收站恢复1个风格板。", InfoBarSeverity.Success);
            _gallerySignature = "";
            ContentTabs.SelectedIndex = 0;
            await LoadRecordsAsync();
            return;
        }
        Message(action == "permanent-delete" ? "已永久删除。请确认所需制作结果已经下载。" : action == "restore" ? "已从回收站恢复风格板。" : "已移到回收站，可随时恢复。", InfoBarSeverity.Success);
        _gallerySignature = "";
        ContentTabs.SelectedIndex = 0;
        await LoadRecordsAsync();
    }, true);
    private static void AttachViewportImage(Image image, Func<Task> load)
    {
        // These flags are captured per image, so each attached image tracks its own load state.
        var wanted = false;
        var loading = false;
        var attempted = false;
        var view = new Rect();
        image.EffectiveViewportChanged += async (_, args) =>
        {
            view = args.EffectiveViewport;
            // Visible means a non-empty viewport that overlaps the image's bounds.
            var visible = view.Width > 0 && view.Height > 0 && view.X + view.Width >= 0 && view.Y + view.Height >= 0 && view.X <= image.ActualWidth && view.Y <= image.ActualHeight;
            if (!visible)
            {
                wanted = false;
                // Leaving the viewport clears attempted, so scrolling away and back loads the
                // image again.
                attempted = false;
                return;
            }
            // Loads at most once per visible period and never starts a second load while one runs.
            if (attempted || loading || wanted) return;
            wanted = true;
            loading = true;
            try
            {
                while (wanted)
                {
                    wanted = false;
                    await load();
                    attempted = true;
                }
            }
            finally { loading = false; }
        };
        // A reloaded image may be shown again, so it is allowed another load.
        image.Loaded += (_, _) => attempted = false;
        image.Unloaded += (_, _) =>
        {
            wanted = false;
            attempted = false;
        };
    }
    private void AttachViewportContent(Border card, Func<StackPanel> create)
    {
        var content = new ViewportContent<StackPanel>(create);
        // The minimum height gives an empty card a size, so it still gets a non-zero viewport
        // before content exists.
        card.MinHeight = 450;
        var viewport = new Rect();
        card.EffectiveViewportChanged += async (_, args) =>
        {
            viewport = args.EffectiveViewport;
            if (!IsInDetailPage()) return;
            // An empty viewport means the card is off screen; its content is released and detached
            // to free the tree.
            if (viewport.Width == 0 && viewport.Height == 0)
            {
                if (content.Release()) card.Child = null;
                return;
            }
            // The detail-page check is repeated after the await because the user may have left
            // while content was built.
            if (!await content.EnsureAsync(viewport.Height, DispatcherQueue, IsInDetailPage) || !IsInDetailPage()) return;
            card.Child = content.Value;
        };
        card.Loaded += (_, _) =>
        {
            // Content built earlier is reattached when the card loads again in the detail page.
            if (content.Value is { } value && IsInDetailPage()) card.Child = value;
        };
        card.Unloaded += (_, _) =>
        {
            if (content.Release()) card.Child = null;
        };
    }
    /// <summary>
    /// Created once on first access, using the scope at that moment.
    /// </summary>
    private AIVideoStudio.Core.Services.GarmentGalleryOrder BoardOrder => _boardOrder ??= new(Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, "board-gallery-order.json"));
    private string JournalFile => Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, "pending.json");
    /// <summary>
    /// Builds a new journal object on each access, pointing at the current scope's file.
    /// </summary>
    private DirectorSessionJournal DirectorJournal => new(Path.Combine(AppPaths.RootDirectory, "garment-cache", _scope, "director-sessions.json"));
    private string[] ResolveStyleReferencePhotoIds(string styleId)
    {
        // A blank id, a missing record or a record that fails to deserialise all yield an empty
        // array instead of an error.
        if (string.IsNullOrWhiteSpace(styleId)) return [];
        var record = _records.FirstOrDefault(x => Id(x) == styleId);
        if (record.ValueKind != JsonValueKind.Object) return [];
        try
        {
            var style = JsonSerializer.Deserialize<StyleLibraryStyle>(record);
            // The style's photos and hero photo ids go to the selector with a limit argument of 4.
            return style is null ? [] : StyleReferencePhotoSelector.Select(style.Photos, StyleHeroPhoto.Ids(style), 4).ToArray();
        }
        catch { return []; }
    }
}
