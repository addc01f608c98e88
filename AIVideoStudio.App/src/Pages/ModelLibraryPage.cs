/*
 * Shows the cloud model library as a gallery, either as the full library page or as a picker that
 * hides the create, portrait and digital-human buttons. Everything is tied to a session value
 * hashed from the base URL and account token, and work started under one session is dropped once
 * that value changes. OnLoaded registers for settings changes, waits out any running load, then
 * either keeps a list fetched less than 30 seconds ago or refreshes. On the full page it then
 * re-reads the stored portrait job and handles any queued grooming request. One portrait job is
 * polled every five seconds until it leaves the pending state. Opening the digital-human workspace
 * stops that polling and swaps the page's Content for the studio, keeping the library content for
 * the way back.
 */
using Microsoft.UI.Xaml;
using CloudClient = AIVideoStudio.Core.Services.CloudModelLibraryClient;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using AIVideoStudio.App.Platform;
using AIVideoStudio.App.Views;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;

namespace AIVideoStudio.App.Pages;

public sealed partial class ModelLibraryPage : Page
{
    /// <summary>
    /// The studio that replaces Content. It is reused while IsSessionCurrent is true, and released
    /// and rebuilt when a reference card is given or its session has gone stale.
    /// </summary>
    DigitalHumanStudioPage _digitalHumanStudio;
    /// <summary>
    /// Filled only once through ??=, so later opens keep the library view here rather than an
    /// earlier studio.
    /// </summary>
    UIElement _libraryContent;
    Core.Services.CloudModelPortraitClient _portraitClient;
    Core.Services.ModelPortraitJob _portraitJob;
    Action<Core.Services.ModelPortraitJob> _portraitObserver;
    /// <summary>
    /// The running poll task; null or completed means RestorePortrait may start a new one.
    /// </summary>
    Task _portraitTracking;
    readonly bool _picker;
    readonly bool _allowLooks;
    Core.Services.CloudModelLibraryClient _client;
    /// <summary>
    /// While true, OnLoaded waits and the studio refuses to open.
    /// </summary>
    bool _busy;
    /// <summary>
    /// Blocks a second studio open until the first one's finally runs.
    /// </summary>
    bool _dialogOpen;
    bool _rebuildingStyleFilter;
    bool _styleFilterInitialized;
    /// <summary>
    /// Read by OnLoaded: a list fetched within the last 30 seconds is kept on reload.
    /// </summary>
    DateTimeOffset _lastRefresh;
    /// <summary>
    /// StopPortraitTracking cancels this source; RestorePortrait replaces it once it is cancelled
    /// or the session has changed.
    /// </summary>
    CancellationTokenSource _portraitLifetime = new();
    /// <summary>
    /// The Session value the current portrait client was built for.
    /// </summary>
    string _portraitSession = "";

    public ObservableCollection<ModelLibraryCard> VisibleModels { get; } = new();
    List<ModelLibraryCard> _models = new();
    List<ModelLibraryCard> _lookCards = new();
    CancellationTokenSource _lifetime = new();
    readonly SemaphoreSlim _photos = new(3);
    /// <summary>
    /// The Session value the loaded list belongs to; CheckSession compares it with the live value.
    /// </summary>
    string _session = "";

    public ModelLibraryCard Selected => Gallery.SelectedItem as ModelLibraryCard;

    public ModelLibraryPage() : this(false) { }

    ModelLibraryPage(bool picker) : this(picker, false) { }

    /// <summary>
    /// NavigationCacheMode.Required keeps this instance across navigations, which the 30-second
    /// reuse in OnLoaded depends on. The double-tap handler is added with handledEventsToo set to
    /// true, so it still fires after the GridView marks the event handled.
    /// </summary>
    ModelLibraryPage(bool picker, bool allowLooks)
    {
        _picker = picker;
        _allowLooks = allowLooks;
        NavigationCacheMode = NavigationCacheMode.Required;
        InitializeComponent();
        CreateButton.Visibility = PortraitButton.Visibility = DigitalHumanButton.Visibility =
            picker ? Visibility.Collapsed : Visibility.Visible;
        Heading.Text = picker ? "选择模特" : "模特库";
        IdentityKindFilter.Visibility = allowLooks ? Visibility.Visible : Visibility.Collapsed;
        if (GenderFilter.Items.Count > 0) GenderFilter.SelectedIndex = 0;
        Gallery.AddHandler(DoubleTappedEvent, new DoubleTappedEventHandler(OnCardDoubleTapped), true);
        Gallery.ContainerContentChanging += OnGalleryContainerChanging;
    }

    /// <summary>
    /// Uses the environment variable when it is non-blank, then the saved setting, then the
    /// built-in default.
    /// </summary>
    static string BaseUrl =>
        !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL"))
            ? Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
            : Services.Settings.CloudBaseUrl ?? "https://studio-cloud.example:18444/cloud";

    /// <summary>
    /// A hex SHA-256 of the base URL, a newline and the account token. Changing either one gives a
    /// new value, so switching accounts on the same server also counts as a new session.
    /// </summary>
    static string Session => Convert.ToHexString(SHA256.HashData(
        Encoding.UTF8.GetBytes(BaseUrl + "\n" + Services.Settings.CloudAccountToken)));

    /// <summary>
    /// Each call builds a new client; a null token is passed as "", and models are cached under
    /// model-cache in the app root.
    /// </summary>
    static Core.Services.CloudModelLibraryClient Client() =>
        new(Services.HttpClient, BaseUrl, Services.Settings.CloudAccountToken ?? "",
            System.IO.Path.Combine(Core.Services.AppPaths.RootDirectory, "model-cache"));

    /// <summary>
    /// The lists are cleared before the throw so the previous account's models are not left on
    /// screen.
    /// </summary>
    void CheckSession()
    {
        if (_session != Session)
        {
            VisibleModels.Clear();
            _models.Clear();
            throw new InvalidOperationException("账号已切换，请刷新模特库。");
        }
    }

    async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removing the handler before adding it keeps a single subscription on the cached page,
        // even though Loaded fires on every return.
        Services.SettingsChanged -= OnSettingsChanged;
        Services.SettingsChanged += OnSettingsChanged;
        if (_session != Session)
        {
            VisibleModels.Clear();
            _models.Clear();
        }
        while (_busy && IsLoaded) await Task.Delay(25);
        if (!IsLoaded) return;
        // A reload after 10 seconds on the same account keeps the list and only swaps in a fresh
        // lifetime source; one after 45 seconds, or after an account switch, refreshes.
        if (!_picker && _client != null && _session == Session && !_busy
            && DateTimeOffset.UtcNow - _lastRefresh < TimeSpan.FromSeconds(30))
        {
            _lifetime.Dispose();
            _lifetime = new();
        }
        else await RefreshSafe();
        if (!_picker) await RestorePortrait();
        if (!_picker)
        {
            // The take clears the static slot, so a queued grooming request is shown at most once.
            var pending = TakePendingGroomingModel();
            if (pending != null) await ShowModelGroomingAsync(new ModelLibraryCard(pending, false));
        }
    }

    async void OnDigitalHuman(object sender, RoutedEventArgs e) =>
        await OpenDigitalHumanStudioAsync();

    void ShowOpenError(string message)
    {
        PortraitStatus.Text = message;
        PortraitStatus.Visibility = Visibility.Visible;
        Status.Text = message;
        try { Services.Logger.Write("数字人工作区入口：" + message); } catch { }
    }

    /// <summary>
    /// Session, lifetime, token and client are captured at the start, so an account switch or
    /// lifetime change during any await makes the later checks abort instead of opening a studio
    /// for the wrong account.
    /// </summary>
    async Task OpenDigitalHumanStudioAsync(ModelLibraryCard source = null)
    {
        if (_picker) return;
        if (_dialogOpen) return;
        if (_busy)
        {
            ShowOpenError("模特库正在加载，请稍后再打开数字人工作区。");
            return;
        }
        _dialogOpen = true;
        Status.Text = source == null ? "正在打开数字人工作区…" : "正在载入参考人物…";
        var openSession = Session;
        var openLifetime = _lifetime;
        var openCancellation = openLifetime.Token;
        var library = _client;
        try
        {
            CheckSession();
            openCancellation.ThrowIfCancellationRequested();
            if (library == null) throw new InvalidOperationException("请先刷新模特库，再打开数字人工作区。");
            (
                Core.Services.LibraryModel Model,
                string SourcePhotoUrl
            )? reference = default;
            Core.Services.LibraryModel editTarget = null;
            if (source != null)
            {
                Status.Text = "正在载入参考人物…";
                // The card is fetched again so the latest server state is used. A digital human
                // becomes the edit target; any other model becomes a reference together with its
                // photo URL.
                var latest = await library.GetAsync(
                    source.Model.ModelId,
                    openCancellation,
                    source.Model.Scope == "PUBLIC");
                openCancellation.ThrowIfCancellationRequested();
                if (latest.IsDigitalHuman) editTarget = latest;
                else
                {
                    var url = await library.PhotoAsync(latest, openCancellation);
                    openCancellation.ThrowIfCancellationRequested();
                    reference = (latest, url);
                }
            }
            openCancellation.ThrowIfCancellationRequested();
            // A reference card always gets a fresh studio, while a plain open reuses a studio that
            // is still current.
            bool replaceExistingWorkspace = source != null;
            if (replaceExistingWorkspace) _digitalHumanStudio?.Release();
            if (replaceExistingWorkspace || _digitalHumanStudio?.IsSessionCurrent != true)
            {
                _digitalHumanStudio?.Release();
                await RestorePortrait();
                openCancellation.ThrowIfCancellationRequested();
                // RestorePortrait must have left a client built for the same session captured at
                // the start.
                if (_portraitSession != openSession || _portraitClient == null)
                    throw new InvalidOperationException(
                        "数字人工作区初始化失败，请刷新模特库后重试。");
                // Release the model-list poller before the studio takes over the same portrait client.
                StopPortraitTracking();
                _portraitTracking = null;
                var resultClient = _portraitClient;
                // The studio captures one session only when this successful open enters it.
                // Never refresh it from the mutable current values after that snapshot point.
                var studioSession = openSession;
                openCancellation.ThrowIfCancellationRequested();
                // Carries the opening snapshot to the studio's save, progress and back callbacks.
                var back = new WorkspaceReturn { studioSession = studioSession, opening = new WorkspaceOpening { page = this, openSession = openSession, openLifetime = openLifetime, openCancellation = openCancellation, library = library } };
                // The studio keeps the fixed session captured at the start and compares it with
                // the live Session through the supplied function.
                _digitalHumanStudio = new DigitalHumanStudioPage(resultClient, library,
                    studioSession,
                    () => Session,
                    back.ShowSavedAsync,
                    back.ShowProgress,
                    back.ReturnToLibrary,
                    reference, editTarget);
            }
            else if (reference != null)
            {
                var value = reference.Value;
                openCancellation.ThrowIfCancellationRequested();
                var studio = _digitalHumanStudio;
                // The existing current studio takes the reference model, and afterwards it must
                // still be the same, current instance.
                await studio.UseSourceModelAsync(value.Model, value.SourcePhotoUrl);
                // The result stays on a detached workspace after an account switch. Never graft a
                // model across that boundary.
                openCancellation.ThrowIfCancellationRequested();
                if (!ReferenceEquals(studio, _digitalHumanStudio) || !studio.IsSessionCurrent)
                    throw new OperationCanceledException("工作区已变化，已停止载入参考人物。", openCancellation);
            }
            openCancellation.ThrowIfCancellationRequested();
            if (_digitalHumanStudio?.IsSessionCurrent != true)
                throw new OperationCanceledException("账号已切换，已停止打开数字人工作区。", openCancellation);
            // The workspace is now the single active model page. Do not let a live model-job
            // refresh replace it with a second portrait page; preserve the library for Back.
            _libraryContent ??= Content;
            StopPortraitTracking();
            Content = _digitalHumanStudio;
        }
        catch (OperationCanceledException op)
        {
            // Errors are shown only while the page is loaded, the session is unchanged and the
            // open was not cancelled; other failures also require that the client was not
            // replaced.
            if (IsLoaded && openSession == Session && !openCancellation.IsCancellationRequested)
                ShowOpenError("数字人工作区未打开：" + op.Message);
        }
        catch (Exception ex)
        {
            if (IsLoaded && openSession == Session && !openCancellation.IsCancellationRequested
                && ReferenceEquals(_client, library)) ShowOpenError("数字人工作区未打开：" + ex.Message);
        }
        finally { _dialogOpen = false; }
    }

    /// <summary>
    /// With no token the list is empty. Private styles are added first, skipping any with a
    /// non-zero DeletedAt. Non-admins also get public styles, minus copies whose SourceStyleId
    /// matches a private id. A failure in either fetch is logged and the other part is still
    /// returned. Duplicate Ids keep the first entry, so a private style outranks a public one with
    /// the same Id, and the result is sorted by name.
    /// </summary>
    static async Task<List<GroomingStyleChoice>> LoadGroomingStylesAsync()
    {
        var client = CreateStyleLibraryClient();
        if (client == null) return new List<GroomingStyleChoice>();
        var result = new List<GroomingStyleChoice>();
        var privateIds = new HashSet<string>(StringComparer.Ordinal);
        try
        {
            foreach (var style in await client.ListAsync(default))
            {
                if (style.DeletedAt != 0) continue;
                privateIds.Add(style.StyleId);
                result.Add(new GroomingStyleChoice(
                    style.StyleId, style.Name, false, style, null));
            }
        }
        catch (Exception ex) { Services.Logger.Write("模特妆发：私有风格列表失败：" + ex.Message); }
        if (!Core.Services.CloudAdmin.IsSignedInAsAdmin(Services.Settings))
        {
            try
            {
                foreach (var style in await client.PublicListAsync(default))
                {
                    if (!string.IsNullOrWhiteSpace(style.SourceStyleId)
                        && privateIds.Contains(style.SourceStyleId)) continue;
                    result.Add(new GroomingStyleChoice(
                        style.PublicId, style.DisplayTitle, true, null, style));
                }
            }
            catch (Exception ex) { Services.Logger.Write("模特妆发：公共风格列表失败：" + ex.Message); }
        }
        return result
            .GroupBy(style => style.Id, StringComparer.Ordinal)
            .Select(group => group.First())
            .OrderBy(style => style.Name, StringComparer.CurrentCulture)
            .ToList();
    }
    /// <summary>
    /// Returns null when the token is blank; the cache folder is style-library-cache.
    /// </summary>
    static Core.Services.CloudStyleLibraryClient CreateStyleLibraryClient()
    {
        var token = Services.Settings.CloudAccountToken;
        if (string.IsNullOrWhiteSpace(token)) return null;
        var baseUrl = Environment.GetEnvironmentVariable("AIVIDEO_CLOUD_BASE_URL")
            ?? Services.Settings.CloudBaseUrl ?? "https://studio-cloud.example:18444/cloud";
        return new Core.Services.CloudStyleLibraryClient(
            Services.HttpClient, baseUrl, token,
            System.IO.Path.Combine(Core.Services.AppPaths.RootDirectory, "style-library-cache"));
    }
    /// <summary>
    /// The button is returned only if the realized container's template holds a visible
    /// ModelActionsButton whose Tag is the selected card, which excludes a container still showing
    /// another item.
    /// </summary>
    internal Button GuidanceActionsTarget()
    {
        var item = Selected == null ? null : Gallery.ContainerFromItem(Selected)
            as GridViewItem;
        var root = item?.ContentTemplateRoot as FrameworkElement;
        return root?.FindName("ModelActionsButton") is Button button
            && ReferenceEquals(button.Tag, Selected)
            && button.Visibility == Visibility.Visible
            ? button : null;
    }
    /// <summary>
    /// Scrolls to the selection, then tries up to 10 times, 50 ms apart (about half a second), to
    /// find the button. It stops early if the page unloads or the selection changes.
    /// </summary>
    internal async Task<Button> RevealGuidanceActionsAsync()
    {
        if (!IsLoaded) return null;
        var expected = Selected;
        if (expected == null) return null;
        Gallery.ScrollIntoView(expected, ScrollIntoViewAlignment.Leading);
        for (var attempt = 0; attempt < 10; attempt++)
        {
            if (!IsLoaded || !ReferenceEquals(Selected, expected)) return null;
            Gallery.UpdateLayout();
            var target = GuidanceActionsTarget();
            if (target?.IsLoaded == true) return target;
            await Task.Delay(50);
        }
        return null;
    }

    void StopPortraitTracking() => _portraitLifetime.Cancel();

    async Task RestorePortrait()
    {
        if (_picker) return;
        try
        {
            // The client and lifetime are rebuilt only when the session changed or tracking was
            // stopped, so a repeat call on a live session reuses the running poll.
            if (_portraitSession != Session || _portraitLifetime.IsCancellationRequested)
            {
                StopPortraitTracking();
                _portraitLifetime.Dispose();
                _portraitLifetime = new();
                _portraitSession = Session;
                _portraitClient = new(Services.HttpClient, BaseUrl,
                    Services.Settings.CloudAccountToken ?? "",
                    System.IO.Path.Combine(Core.Services.AppPaths.RootDirectory, "model-portraits"),
                    Services.Logger.Write);
                _portraitTracking = null;
            }
            var job = await _portraitClient.ReadAsync(_portraitLifetime.Token);
            CheckSession();
            ShowPortraitState(job);
            // Re-attach to the job this device already submitted instead of submitting a replacement.
            if (job?.IsPending == true && (_portraitTracking == null || _portraitTracking.IsCompleted))
                _portraitTracking = TrackPortrait(
                    _portraitClient, _portraitSession, _portraitLifetime.Token);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            PortraitStatus.Text = ex.Message;
            PortraitStatus.Visibility = Visibility.Visible;
        }
    }

    void ShowPortraitState(Core.Services.ModelPortraitJob job)
    {
        _portraitJob = job;
        // Status is hidden for no job or a saved one. The wait hint appears after 600 seconds
        // pending; a CreatedAt of 0 or less counts as now, so elapsed stays 0. For example, a job
        // created 700 seconds ago shows the hint.
        PortraitStatus.Visibility = job == null || job.Saved ? Visibility.Collapsed : Visibility.Visible;
        PortraitStatus.Text = job == null ? "" : PortraitMessage(job);
        PortraitProgress.Visibility = job?.IsPending == true ? Visibility.Visible : Visibility.Collapsed;
        var now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var elapsed = job?.IsPending == true ? now - (job.CreatedAt > 0 ? job.CreatedAt : now) : 0;
        PortraitWait.Visibility = elapsed >= 600 ? Visibility.Visible : Visibility.Collapsed;
        _portraitObserver?.Invoke(job);
    }

    /// <summary>
    /// A pending job's error text wins first. Arm order matters: SUCCEEDED with Saved true matches
    /// the first arm even when IsDigitalHuman is true, and any unknown status falls to the last
    /// message.
    /// </summary>
    static string PortraitMessage(Core.Services.ModelPortraitJob job) =>
        job.IsPending && !string.IsNullOrWhiteSpace(job.Error) ? job.Error
        : (job.Status, job.Saved, job.IsDigitalHuman) switch
    {
        ("SUCCEEDED", true, _) => "模特已保存到我的模特。",
        ("SUCCEEDED", _, true) => "完整数字人制作完成，打开“数字人工作区”核对两张结果并保存。",
        ("SUCCEEDED", _, _) => "AI 模特制作完成，打开“制作 AI 模特”预览并保存。",
        ("AWAITING_BODY", _, _) => "头肩六视图已完成并计费50分；可在“数字人工作区”继续全身三视图。",
        ("FAILED", _, _) => "制作失败：" + (job.Error ?? "请重新制作。"),
        ("QUEUED", _, _) => "AI 模特已提交，正在排队。关闭面板后仍会继续制作。",
        ("GENERATING", _, _) => "正在制作 AI 模特，关闭面板后仍会继续制作。",
        _ => "正在确认已提交的 AI 模特任务，请勿重复提交。"
    };

    /// <summary>
    /// The loop ends on cancellation, a session change or a non-pending job. An
    /// OperationCanceledException not caused by ct goes to the general catch, so polling carries
    /// on.
    /// </summary>
    async Task TrackPortrait(Core.Services.CloudModelPortraitClient client, string session,
        CancellationToken ct)
    {
        while (!ct.IsCancellationRequested && session == Session)
        {
            try
            {
                var job = await client.RefreshAsync(ct);
                // Checked again after the await because the account may have switched during the
                // request.
                if (ct.IsCancellationRequested || session != Session) break;
                ShowPortraitState(job);
                if (!job.IsPending) break;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
            catch (Exception ex)
            {
                if (ct.IsCancellationRequested || session != Session) break;
                // Keep polling the same job after a transient fault.
                PortraitStatus.Text = "原任务正在恢复查询：" + ex.Message;
                Services.Logger.Write("模特制作恢复查询：" + ex.Message);
            }
            // Check for completion every five seconds rather than in a tight loop.
            try { await Task.Delay(TimeSpan.FromSeconds(5), ct); }
            catch (OperationCanceledException) { break; }
        }
    }

    async void OnPortrait(object sender, RoutedEventArgs e) => await ShowPortraitStudioAsync();

    public event Action SelectionUpdated;

    /// <summary>
    /// One static slot shared by all instances: a second request before a full page loads replaces
    /// the first one.
    /// </summary>
    public static void RequestGroomingForModel(Core.Services.LibraryModel model)
    {
        _pendingGroomingModel = model;
    }

    static Core.Services.LibraryModel _pendingGroomingModel;
    static Core.Services.LibraryModel TakePendingGroomingModel()
    {
        var model = _pendingGroomingModel;
        _pendingGroomingModel = null;
        return model;
    }
}
