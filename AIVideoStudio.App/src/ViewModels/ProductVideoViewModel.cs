/*
 * Keeps the selected session's inputs as bindable properties and writes each change into that
 * session, then into the session file, once RestoreAsync has run. Each cloud step goes through
 * RunAsync: it refuses to start while another step runs, sends the request, puts the returned
 * project view on its session and saves. When the open project changes, OnProjectChanged rebuilds
 * the script cards, storyboard slots and composer lists, then refreshes every binding. Sessions
 * are held newest first, and the rail shows a growing prefix of them. Cloud projects join through
 * ListProjectsAsync and MergeProjects, and PollSessionsAsync refreshes those still running.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// The composer's product video: product images and materials give three free script drafts in a new
/// cloud project; a chosen (paid) script gives the storyboard frames (paid each), and these the paid
/// video. Every project is a session of the page's rail; the inputs of each stay on this machine
/// (product-video/sessions.json), its progress in the cloud, which the page polls while something runs.
/// Failures are reported through <see cref="ProblemText"/>, not thrown.
/// </summary>
public sealed partial class ProductVideoViewModel : ObservableObject
{
    /// <summary>
    /// Relative path of the project collection; each step appends the project id and an action
    /// segment to it.
    /// </summary>
    private const string Api = "api/product-video/projects";
    /// <summary>
    /// AddTo stops filling ProductImages at this count, and CanAddProductImage turns false when it
    /// is reached.
    /// </summary>
    private const int MaxProductImages = 4;
    private const int MaxMaterials = 2;
    /// <summary>
    /// The rail first shows this many sessions, and each LoadMoreRailSessions call shows this many
    /// more.
    /// </summary>
    private const int RailPage = 20;
    /// <summary>
    /// Seconds picked by DurationIndex; the index is clamped, so 2 gives 20, 9 gives 30 and -1
    /// gives 10.
    /// </summary>
    private static readonly int[] Durations = [10, 15, 20, 30];
    /// <summary>
    /// Changing any of these properties makes OnPropertyChanged capture the inputs into the session
    /// and save. The two collections are not listed because they raise no property change; their
    /// CollectionChanged handlers call InputsChanged directly.
    /// </summary>
    private static readonly HashSet<string> InputNames =
    [
        nameof(Theme), nameof(Scene), nameof(ScriptStyleIndex), nameof(VideoModeIndex), nameof(DurationIndex),
        nameof(ReplicateReference), nameof(UseFirstFrame), nameof(FirstFrameFaceIndex), nameof(IdentityModeIndex),
        nameof(IdentityPhotoPath), nameof(ReferenceVideoPath), nameof(BackgroundPath), nameof(VideoResolution),
    ];

    private readonly HttpClient _http;
    /// <summary>
    /// Called again for every request, so a base URL or token changed since the last call is used.
    /// </summary>
    private readonly Func<(string Base, string Token)> _endpoint;
    private readonly string _statePath;
    private readonly Action<string> _log;
    /// <summary>
    /// Read at download time, so the current output folder is used.
    /// </summary>
    private readonly Func<string> _outputDirectory;
    /// <summary>
    /// Every session, drafts and cloud projects alike, newest first; RailSessions shows only its
    /// first _railShown entries.
    /// </summary>
    private readonly List<ProductVideoSession> _sessions = [];
    /// <summary>Projects taken off this machine's list whose cloud record stays.</summary>
    private readonly HashSet<string> _hidden = [];
    /// <summary>Projects the cloud could not delete yet; deleted again on the next listing.</summary>
    private readonly HashSet<string> _pendingDeletes = [];
    /// <summary>
    /// Grows by RailPage with each LoadMoreRailSessions call.
    /// </summary>
    private int _railShown = RailPage;
    /// <summary>
    /// Set while LoadInputs assigns the properties one by one. Without it, each assignment would
    /// capture a mix of old and new inputs into the session and save it.
    /// </summary>
    private bool _loadingInputs;
    /// <summary>Nothing is saved before the kept sessions are read, so they are not written over.</summary>
    private bool _restored;
    /// <summary>
    /// Why the last video submission failed. It overrides VideoState and VideoError, and is cleared
    /// by the next submission or when a session is activated.
    /// </summary>
    private string? _submitError;

    /// <summary>
    /// The draft created here is not written to disk, because Save does nothing before
    /// RestoreAsync. RestoreAsync replaces it when a session file exists.
    /// </summary>
    public ProductVideoViewModel(HttpClient http, Func<(string Base, string Token)> endpoint, string rootDirectory,
        Action<string> log, Func<string> outputDirectory)
    {
        _http = http;
        _endpoint = endpoint;
        _statePath = Path.Combine(rootDirectory, "product-video", "sessions.json");
        _log = log;
        _outputDirectory = outputDirectory;
        // Product image changes are raised as CanAddProductImage, which the composer's table also
        // maps to ProductImageCountText.
        ProductImages.CollectionChanged += (_, _) => InputsChanged(nameof(CanAddProductImage));
        MaterialPaths.CollectionChanged += (_, _) => InputsChanged(nameof(MaterialPaths));
        // The session is selected before its inputs are loaded. A new inputs record has
        // UseFirstFrame true and DurationIndex 1, and these replace the field defaults below.
        SelectedSession = NewDraft(new ProductVideoInputs());
        LoadInputs(SelectedSession.Inputs!);
    }

    // Inputs of the selected session.
    [ObservableProperty] private string _theme = "";
    [ObservableProperty] private string _scene = "";
    [ObservableProperty] private int _scriptStyleIndex;
    [ObservableProperty] private int _videoModeIndex;
    /// <summary>
    /// Duration also drives the video price: index 1 gives 15 seconds, so VideoCent is 15 times the
    /// per-second price.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(DurationSeconds), nameof(VideoCent))] private int _durationIndex;
    [ObservableProperty] private bool _replicateReference;
    [ObservableProperty] private bool _useFirstFrame;
    [ObservableProperty] private int _firstFrameFaceIndex;
    /// <summary>0: the cloud designs the person; 1: the face of <see cref="IdentityPhotoPath"/>.</summary>
    [ObservableProperty] private int _identityModeIndex;
    [ObservableProperty] private string? _identityPhotoPath;
    [ObservableProperty] private string? _referenceVideoPath;
    /// <summary>
    /// BackgroundSummary follows as well, through the composer's dependents table.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasBackground))] private string? _backgroundPath;
    [ObservableProperty] private string _videoResolution = "720p";
    public ObservableCollection<string> ProductImages { get; } = [];
    public ObservableCollection<string> MaterialPaths { get; } = [];

    public bool CanAddProductImage => ProductImages.Count < MaxProductImages;
    public bool HasBackground => !string.IsNullOrWhiteSpace(BackgroundPath);
    /// <summary>Once the project exists its inputs are what it was made from.</summary>
    public bool InputsLocked => ProjectId is not null;
    /// <summary>
    /// Once a project reports a positive duration, that value wins over the local index. For
    /// example, a draft with DurationIndex 3 shows 30 seconds, while a project made at 15 seconds
    /// keeps 15.
    /// </summary>
    public int DurationSeconds => InputsLocked && Project is { DurationSeconds: > 0 } project
        ? project.DurationSeconds : Durations[Math.Clamp(DurationIndex, 0, Durations.Length - 1)];

    // State of the selected project.
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasProblem))] private string _problemText = "";
    [ObservableProperty] private ProductVideoSession? _selectedSession;
    /// <summary>
    /// Changing this rebuilds the cards, slots and lists in OnProjectChanged.
    /// </summary>
    [ObservableProperty] private ProductVideoProjectView? _project;
    public bool HasProblem => ProblemText.Length > 0;
    public string? ProjectId => SelectedSession?.ProjectId;
    public ObservableCollection<ProductVideoScriptCard> Scripts { get; } = [];
    public ObservableCollection<ProductVideoStoryboardSlot> StoryboardSlots { get; } = [];
    public ObservableCollection<ProductVideoSession> RailSessions { get; } = [];
    public bool HasMoreRailSessions => _sessions.Count > RailSessions.Count;
    /// <summary>
    /// The page keeps polling while this is true; PollSessionsAsync raises it again after each
    /// round.
    /// </summary>
    public bool AnySessionNeedsPolling => _sessions.Any(session => session.IsRunning);

    /// <summary>
    /// Null when there is no project or no script matches the project's selected id.
    /// </summary>
    public ProductVideoScript? SelectedScript =>
        Project?.Scripts.FirstOrDefault(script => script.ScriptId == Project.SelectedScriptId);
    public bool HasSelectedScript => SelectedScript is not null;
    /// <summary>
    /// Without a project every price is zero, so the costs shown read 0.
    /// </summary>
    public ProductVideoPrices Prices => Project?.Prices ?? new ProductVideoPrices(0, 0, 0);
    public int ScriptChooseCent => Prices.ScriptChooseCent;
    public int ImageCent => Prices.ImageCent;

    private ProductVideoStoryboard? Storyboard => Project?.Storyboard;
    public string StoryboardState => Storyboard?.State ?? "";
    public bool IsStoryboardRunning => StoryboardState == "RUNNING";
    public IReadOnlyList<ProductVideoImage> Images => Storyboard?.Images ?? [];
    public bool HasStoryboardImages => Images.Count > 0;
    /// <summary>
    /// Failures count only once the run has ended; with no storyboard the comparison on null is
    /// false.
    /// </summary>
    public bool HasFrameFailures => !IsStoryboardRunning && Storyboard?.FailedIndexes.Count > 0;
    public int PlannedFrameCount => Storyboard?.PlannedCount ?? 0;
    public bool MissingFrameCountKnown => PlannedFrameCount > 0;
    /// <summary>
    /// Never below zero: with 8 frames planned and 5 images, 3 are missing; with 0 planned it is 0.
    /// </summary>
    public int MissingFrameCount => Math.Max(0, PlannedFrameCount - Images.Count);
    /// <summary>The last run was stopped before every frame was made.</summary>
    public bool StoryboardStale => StoryboardState == "CANCELLED" && (MissingFrameCount > 0 || !MissingFrameCountKnown);
    public bool StoryboardOutdated => Storyboard?.Outdated == true;
    public int StoryboardCent => Storyboard?.CostCent ?? 0;
    /// <summary>
    /// With 3 frames missing and an image price of 50 cents, the retry costs 150 cents.
    /// </summary>
    public int RetryFramesCent => MissingFrameCount * ImageCent;
    public string? IdentityUrl => Storyboard?.IdentityUrl;

    /// <summary>
    /// A local submission failure is reported as FAILED even though the cloud view still holds its
    /// own state.
    /// </summary>
    public string VideoState => _submitError is not null ? "FAILED" : Project?.Video?.State ?? "";
    public string? VideoError => _submitError ?? Project?.Video?.Error;
    public string? VideoUrl => Project?.Video?.Url;
    public int VideoCent => DurationSeconds * Prices.VideoPerSecondCent;
    public string? CurrentLocalVideoPath => SelectedSession?.LocalVideoPath;

    /// <summary>
    /// The first matching case wins. For example, a project with scripts and a finished storyboard
    /// whose video failed gets ResubmitVideo. A succeeded video opens the folder only when its
    /// download exists on this machine.
    /// </summary>
    public ProductVideoAction PrimaryAction =>
        Project is not { Scripts.Count: > 0 } ? ProductVideoAction.ScriptDrafts
        : !HasStoryboardImages || IsStoryboardRunning ? ProductVideoAction.Storyboard
        : StoryboardOutdated ? ProductVideoAction.UpgradeStoryboard
        : HasFrameFailures || StoryboardStale ? ProductVideoAction.RegenerateStoryboard
        : VideoState == "FAILED" ? ProductVideoAction.ResubmitVideo
        : VideoState == "SUCCEEDED" && File.Exists(CurrentLocalVideoPath) ? ProductVideoAction.OpenTaskFolder
        : ProductVideoAction.Video;

    // Inputs.

    public void AddProductImages(IEnumerable<string> paths) => AddTo(ProductImages, paths, MaxProductImages);

    public void RemoveProductImage(string path) => ProductImages.Remove(path);

    public void ClearProductImages() => ProductImages.Clear();

    public void AddMaterials(IEnumerable<string> paths) => AddTo(MaterialPaths, paths, MaxMaterials);

    public void RemoveMaterial(string path) => MaterialPaths.Remove(path);

    public void ClearMaterials() => MaterialPaths.Clear();

    /// <summary>
    /// A blank path counts as no background: HasBackground is false, and Attach skips it.
    /// </summary>
    public void SetBackground(string path) => BackgroundPath = path;

    public void ClearBackground() => BackgroundPath = null;

    /// <summary>
    /// Adds paths in order, skipping any already listed (case-insensitive), and stops once max is
    /// reached. For example, with 3 of 4 images, the first new path fills the list and the rest are
    /// dropped.
    /// </summary>
    private static void AddTo(ObservableCollection<string> list, IEnumerable<string> paths, int max)
    {
        foreach (var path in paths)
        {
            if (list.Count >= max) return;
            if (!list.Contains(path, StringComparer.OrdinalIgnoreCase)) list.Add(path);
        }
    }

    /// <summary>
    /// Every property change passes through here, including the generated ones, so inputs and
    /// derived texts follow without extra code.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Passes null so that InputsChanged does not raise the same name again.
        if (e.PropertyName is { } name && InputNames.Contains(name)) InputsChanged(null);
        // Dependents are raised through the base method, so they do not pass through this override
        // again; the table is therefore only one level deep.
        if (e.PropertyName is { } changed && ComposerPageDependents.TryGetValue(changed, out var dependents))
            foreach (var dependent in dependents) base.OnPropertyChanged(new PropertyChangedEventArgs(dependent));
    }

    /// <summary>
    /// The collection handlers pass a name to raise first; then the complete input set is stored on
    /// the selected session and saved.
    /// </summary>
    private void InputsChanged(string? property)
    {
        if (property is not null) OnPropertyChanged(property);
        // Skipped while inputs are being loaded, and before any session is selected.
        if (_loadingInputs || SelectedSession is null) return;
        SelectedSession.Inputs = CaptureInputs();
        SelectedSession.RefreshTitle();
        Save();
    }

    /// <summary>
    /// The lists are copied, so later page edits do not change the captured record.
    /// </summary>
    private ProductVideoInputs CaptureInputs() => new()
    {
        Theme = Theme, Scene = Scene, ScriptStyleIndex = ScriptStyleIndex, VideoModeIndex = VideoModeIndex,
        DurationIndex = DurationIndex, ReplicateReference = ReplicateReference, UseFirstFrame = UseFirstFrame,
        FirstFrameFaceIndex = FirstFrameFaceIndex, IdentityModeIndex = IdentityModeIndex, IdentityPhotoPath = IdentityPhotoPath,
        ReferenceVideoPath = ReferenceVideoPath, BackgroundPath = BackgroundPath, VideoResolution = VideoResolution,
        ProductImages = [.. ProductImages], MaterialPaths = [.. MaterialPaths],
    };

    /// <summary>
    /// The finally block clears the flag even if an assignment throws. Without it, input capture
    /// would stop for good.
    /// </summary>
    private void LoadInputs(ProductVideoInputs inputs)
    {
        _loadingInputs = true;
        try
        {
            (Theme, Scene, ScriptStyleIndex, VideoModeIndex, DurationIndex) =
                (inputs.Theme, inputs.Scene, inputs.ScriptStyleIndex, inputs.VideoModeIndex, inputs.DurationIndex);
            (ReplicateReference, UseFirstFrame, FirstFrameFaceIndex, IdentityModeIndex) =
                (inputs.ReplicateReference, inputs.UseFirstFrame, inputs.FirstFrameFaceIndex, inputs.IdentityModeIndex);
            (IdentityPhotoPath, ReferenceVideoPath, BackgroundPath, VideoResolution) =
                (inputs.IdentityPhotoPath, inputs.ReferenceVideoPath, inputs.BackgroundPath, inputs.VideoResolution);
            // Each Clear and Add still raises the collection's property names, but InputsChanged
            // returns early while the flag is set.
            ProductImages.Clear();
            foreach (var path in inputs.ProductImages) ProductImages.Add(path);
            MaterialPaths.Clear();
            foreach (var path in inputs.MaterialPaths) MaterialPaths.Add(path);
        }
        finally { _loadingInputs = false; }
    }

    // The project's steps.

    /// <summary>Creates the project from the inputs with three script drafts, or drafts three new ones.</summary>
    public Task GenerateScriptsAsync() => RunAsync("剧本没有生成", async token =>
    {
        // An existing project only asks the cloud for new drafts; its inputs are not sent again.
        if (ProjectId is { } id) return await SendAsync(HttpMethod.Post, $"{Api}/{id}/scripts", null, token);
        // RunAsync turns this message into ProblemText.
        if (ProductImages.Count == 0) throw new InvalidOperationException("先加至少一张产品图。");
        using var form = new MultipartFormDataContent();
        // The duration is sent as seconds (DurationSeconds), not as the index.
        form.Add(JsonContent.Create(new
        {
            Theme, Scene, ScriptStyleIndex, VideoModeIndex, DurationSeconds, IdentityModeIndex, ReplicateReference, VideoResolution,
        }, options: CloudHttp.Json), "inputs");
        foreach (var path in ProductImages) Attach(form, "productImages", path);
        foreach (var path in MaterialPaths) Attach(form, "materials", path);
        Attach(form, "background", BackgroundPath);
        // The person photo is sent only in mode 1, where its face is used; in mode 0 the cloud
        // designs the person.
        Attach(form, "identity", IdentityModeIndex == 1 ? IdentityPhotoPath : null);
        Attach(form, "referenceVideo", ReferenceVideoPath);
        // The raw send is used because the body is a multipart form; its response is read as the
        // project view.
        var (baseUrl, accountToken) = _endpoint();
        using var response = await CloudHttp.SendRawAsync(_http, HttpMethod.Post, baseUrl, Api, accountToken, form, token);
        var view = await response.Content.ReadFromJsonAsync<ProductVideoProjectView>(CloudHttp.Json, token)
            ?? throw new InvalidOperationException("云端没有返回项目。");
        // The id must be on the session before RunAsync calls Apply, which finds the session by
        // project id. Without it, the new view would be dropped.
        SelectedSession!.ProjectId = view.ProjectId;
        return view;
    });

    /// <summary>
    /// Blank paths add no part; the whole file is read into memory and sent under its file name.
    /// </summary>
    private static void Attach(MultipartFormDataContent form, string field, string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        form.Add(new ByteArrayContent(File.ReadAllBytes(path)), field, Path.GetFileName(path));
    }

    /// <summary>Chooses a script (charged; choosing the same one again is not).</summary>
    public Task ChooseScriptAsync(ProductVideoScriptCard card, CancellationToken cancellationToken = default) =>
        RunAsync("剧本没有选中", token => SendAsync(HttpMethod.Post,
            $"{Api}/{ProjectId}/scripts/{Uri.EscapeDataString(card.Script.ScriptId)}/choose", null, token), cancellationToken);

    /// <summary>
    /// Edits the selected script; with none selected, an empty id is put in the path.
    /// </summary>
    public Task SaveEditAsync(ProductVideoScriptEdit edit) =>
        RunAsync("剧本没有保存", token => SendAsync(HttpMethod.Put,
            $"{Api}/{ProjectId}/scripts/{Uri.EscapeDataString(SelectedScript?.ScriptId ?? "")}", edit, token));

    /// <summary>The storyboard's plan (frames, price, person photo) before it is paid for.</summary>
    public Task<ProductVideoProjectView?> PreviewStoryboardAsync() =>
        RunAsync("分镜没有规划", token => SendAsync(HttpMethod.Post, $"{Api}/{ProjectId}/storyboard/plan", null, token));

    /// <summary>Makes the whole storyboard, or only its missing frames when the made ones are still current.</summary>
    public Task GenerateStoryboardAsync() =>
        RunAsync("分镜没有生成", token => SendAsync(HttpMethod.Post, $"{Api}/{ProjectId}/storyboard",
            new { MissingOnly = HasStoryboardImages && !StoryboardOutdated }, token));

    public Task CancelStoryboardAsync() =>
        RunAsync("分镜没有终止", token => SendAsync(HttpMethod.Post, $"{Api}/{ProjectId}/storyboard/cancel", null, token));

    /// <summary>
    /// The index is the storyboard frame index, the same one Slots uses.
    /// </summary>
    public Task DeleteImageAsync(int index) =>
        RunAsync("分镜图没有删除", token => SendAsync(HttpMethod.Delete, $"{Api}/{ProjectId}/storyboard/images/{index}", null, token));

    /// <summary>Makes one frame again (charged), with the user's note for this time only.</summary>
    public Task RegenerateImageAsync(int index, string note) =>
        RunAsync("分镜图没有重出", token => SendAsync(HttpMethod.Post,
            $"{Api}/{ProjectId}/storyboard/images/{index}/regenerate", new { Note = note.Trim() }, token));

    /// <summary>Submits the paid video; a refusal shows as <see cref="VideoState"/> FAILED with its reason.</summary>
    public async Task SubmitVideoAsync()
    {
        // Cleared first, so an earlier refusal does not show while the new submission runs.
        _submitError = null;
        await RunAsync("视频没有提交", token => SendAsync(HttpMethod.Post, $"{Api}/{ProjectId}/video", new
        {
            VideoResolution, VideoModeIndex, UseFirstFrame, FirstFrameFaceIndex, ReplicateReference,
        }, token));
        // RunAsync clears ProblemText before the step, so text here comes from this submission's
        // failure.
        if (!HasProblem) return;
        // No project view came back, so OnProjectChanged does not refresh the bindings; the three
        // properties that read _submitError are raised by hand.
        _submitError = ProblemText;
        OnPropertyChanged(nameof(VideoState));
        OnPropertyChanged(nameof(VideoError));
        OnPropertyChanged(nameof(PrimaryAction));
    }

    /// <summary>
    /// Returns null when busy, when the step gives no view, or when it throws. Any exception,
    /// cancellation included, becomes a log line and ProblemText.
    /// </summary>
    private async Task<ProductVideoProjectView?> RunAsync(string failure,
        Func<CancellationToken, Task<ProductVideoProjectView?>> step, CancellationToken cancellationToken = default)
    {
        if (IsBusy) return null;
        IsBusy = true;
        ProblemText = "";
        try
        {
            var view = await step(cancellationToken);
            // An empty response leaves the page as it was and saves nothing.
            if (view is null) return null;
            Apply(view);
            Save();
            return view;
        }
        catch (Exception exception)
        {
            _log($"原创短片：{failure}：{exception.Message}");
            ProblemText = $"{failure}：{exception.Message}";
            return null;
        }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Endpoint and token are read at each call through _endpoint.
    /// </summary>
    private Task<ProductVideoProjectView?> SendAsync(HttpMethod method, string path, object? body, CancellationToken token)
    {
        var (baseUrl, accountToken) = _endpoint();
        return CloudHttp.SendAsync<ProductVideoProjectView>(_http, method, baseUrl, path, accountToken, body, token);
    }

    /// <summary>Shows <paramref name="view"/> on its session, and in the page when that session is open.</summary>
    private void Apply(ProductVideoProjectView view)
    {
        // A view whose project has no session on the rail (for example a hidden one) is dropped.
        var session = _sessions.FirstOrDefault(item => item.ProjectId == view.ProjectId);
        if (session is null) return;
        session.View = view;
        // Only the open session's view reaches the page, through OnProjectChanged.
        if (session == SelectedSession) Project = view;
    }

    /// <summary>
    /// Cards are rebuilt only when the sequence of script ids differs, so a plain refresh keeps the
    /// existing cards and updates them in place.
    /// </summary>
    partial void OnProjectChanged(ProductVideoProjectView? value)
    {
        var scripts = value?.Scripts ?? [];
        if (!scripts.Select(script => script.ScriptId).SequenceEqual(Scripts.Select(card => card.Script.ScriptId)))
        {
            Scripts.Clear();
            foreach (var script in scripts) Scripts.Add(new ProductVideoScriptCard(script));
        }
        // Pairs cards and scripts by position; after a rebuild the two lists have equal length.
        foreach (var (card, script) in Scripts.Zip(scripts))
        {
            card.Script = script;
            card.IsSelected = script.ScriptId == value?.SelectedScriptId;
        }
        StoryboardSlots.Clear();
        foreach (var slot in Slots(value?.Storyboard)) StoryboardSlots.Add(slot);
        FillComposerPageLists(value);
        // Everything shown is read from the project; one notice refreshes it all.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Counts the largest of the planned frames, the captions and the highest image index plus one.
    /// For example, 6 planned, 5 captions and images at 0 and 7 give 8 slots, where 1 to 6 are
    /// placeholders.
    /// </summary>
    private static IEnumerable<ProductVideoStoryboardSlot> Slots(ProductVideoStoryboard? storyboard)
    {
        if (storyboard is null) yield break;
        var count = Math.Max(Math.Max(storyboard.PlannedCount, storyboard.Captions.Count),
            storyboard.Images.Select(image => image.Index + 1).DefaultIfEmpty(0).Max());
        // While the run lasts, every frame without an image shows as in progress.
        var running = storyboard.State == "RUNNING";
        for (var index = 0; index < count; index++)
        {
            var url = storyboard.Images.FirstOrDefault(image => image.Index == index)?.Url ?? "";
            yield return new ProductVideoStoryboardSlot
            {
                Index = index,
                CaptionCn = storyboard.Captions.ElementAtOrDefault(index) ?? "",
                Url = url,
                Running = running && url.Length == 0,
                PlaceholderText = url.Length > 0 ? "" : running ? "生成中…"
                    : storyboard.FailedIndexes.Contains(index) ? "生成失败" : "未生成",
            };
        }
    }

    // Sessions of the rail.

    private ProductVideoSession NewDraft(ProductVideoInputs inputs)
    {
        // New drafts go first, keeping the newest-first order; saving is left to the caller's
        // ActivateSession.
        var session = new ProductVideoSession { Inputs = inputs };
        _sessions.Insert(0, session);
        ShowRail();
        return session;
    }

    public ProductVideoSession CreateDraftSession()
    {
        var session = NewDraft(new ProductVideoInputs());
        ActivateSession(session);
        return session;
    }

    /// <summary>
    /// Selects the session, loads its inputs and shows its view. The blanket notice refreshes
    /// ProjectId and everything else read through SelectedSession, which raises nothing of its own;
    /// the save records the active key.
    /// </summary>
    public void ActivateSession(ProductVideoSession session)
    {
        _submitError = null;
        SelectedSession = session;
        LoadInputs(session.Inputs ?? new ProductVideoInputs());
        Project = session.View;
        OnPropertyChanged(string.Empty);
        Save();
    }

    /// <summary>A new draft with the inputs of <paramref name="session"/>; null when this machine has none of them.</summary>
    public ProductVideoSession? DuplicateSession(ProductVideoSession session)
    {
        // A cloud project listed without a local record has nothing to copy.
        if (session.Inputs is not { } inputs) return null;
        // A with-copy would share the two lists, so new lists keep the copy's edits away from the
        // original.
        var copy = NewDraft(inputs with { ProductImages = [.. inputs.ProductImages], MaterialPaths = [.. inputs.MaterialPaths] });
        ActivateSession(copy);
        return copy;
    }

    /// <summary>Removes a draft that has no cloud project.</summary>
    public bool RemoveDraftSession(ProductVideoSession session)
    {
        // Cloud projects are never removed here, and false is returned for a session not on the
        // rail.
        if (session.HasProject || !_sessions.Contains(session)) return false;
        Remove(session);
        return true;
    }

    /// <summary>Takes the open project off this machine's list (its cloud record stays) and starts a draft with its inputs.</summary>
    public void ResetProject()
    {
        if (SelectedSession is not { ProjectId: { } projectId } current) return;
        // Hidden ids are skipped by MergeProjects and saved, so the project does not return with
        // the next listing.
        _hidden.Add(projectId);
        _sessions.Remove(current);
        // The new draft starts from the page's current inputs, and its activation writes the
        // hidden set.
        ActivateSession(NewDraft(CaptureInputs()));
    }

    /// <summary>
    /// Deleted when the cloud removes the project, RemovedLocally when the cloud cannot delete it
    /// yet, and Failed, with ProblemText set, on any other error; only Failed leaves the rail
    /// unchanged.
    /// </summary>
    public async Task<ProductVideoDeleteResult> DeleteProjectAsync(string projectId)
    {
        ProblemText = "";
        var result = ProductVideoDeleteResult.Deleted;
        try
        {
            await DeleteInCloudAsync(projectId);
        }
        catch (HttpRequestException exception) when (CloudCannotDelete(exception))
        {
            // Kept so that ListProjectsAsync deletes it again and MergeProjects does not bring it
            // back meanwhile.
            _pendingDeletes.Add(projectId);
            result = ProductVideoDeleteResult.RemovedLocally;
        }
        catch (Exception exception)
        {
            _log($"原创短片：项目 {projectId} 没有删除：{exception.Message}");
            ProblemText = "项目没有删除：" + exception.Message;
            return ProductVideoDeleteResult.Failed;
        }
        // Remove saves; a project not on the rail is saved directly, so the pending set still
        // reaches the file.
        if (_sessions.FirstOrDefault(session => session.ProjectId == projectId) is { } removed) Remove(removed);
        else Save();
        return result;
    }

    /// <summary>
    /// The response body is read only as a JsonElement and not used.
    /// </summary>
    private Task DeleteInCloudAsync(string projectId)
    {
        var (baseUrl, token) = _endpoint();
        return CloudHttp.SendAsync<JsonElement>(_http, HttpMethod.Delete, baseUrl, $"{Api}/{Uri.EscapeDataString(projectId)}",
            token, null, CancellationToken.None);
    }

    /// <summary>A cloud that does not offer deleting projects yet.</summary>
    private static bool CloudCannotDelete(HttpRequestException exception) =>
        exception.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.MethodNotAllowed or HttpStatusCode.NotImplemented;

    /// <summary>
    /// Removing the open session opens the next newest one, or a fresh draft when none is left.
    /// </summary>
    private void Remove(ProductVideoSession session)
    {
        _sessions.Remove(session);
        ShowRail();
        if (session == SelectedSession) ActivateSession(_sessions.FirstOrDefault() ?? NewDraft(new ProductVideoInputs()));
        else Save();
    }

    /// <summary>The account's projects, after deleting those the cloud could not delete before.</summary>
    public async Task<IReadOnlyList<ProductVideoProjectView>> ListProjectsAsync()
    {
        // Loops over a copy because the set shrinks inside the loop.
        foreach (var projectId in _pendingDeletes.ToList())
        {
            try
            {
                await DeleteInCloudAsync(projectId);
                // Removed only once the cloud deletes it. Non-HTTP exceptions leave this method
                // before the listing, and the shrunken set reaches the file at the next Save.
                _pendingDeletes.Remove(projectId);
            }
            catch (HttpRequestException exception)
            {
                _log($"原创短片：项目 {projectId} 仍待云端删除：{exception.Message}");
            }
        }
        // An empty response gives an empty list.
        var (baseUrl, token) = _endpoint();
        return await CloudHttp.SendAsync<List<ProductVideoProjectView>>(_http, HttpMethod.Get, baseUrl, Api, token, null,
            CancellationToken.None) ?? [];
    }

    /// <summary>Adds the cloud's projects to the rail (those taken off this machine aside) and refreshes the known ones.</summary>
    public void MergeProjects(IReadOnlyList<ProductVideoProjectView> projects)
    {
        foreach (var view in projects)
        {
            if (_hidden.Contains(view.ProjectId) || _pendingDeletes.Contains(view.ProjectId)) continue;
            // A project unknown here gets a session with the cloud's creation time and no inputs,
            // so its title comes from the view and it cannot be duplicated.
            if (_sessions.FirstOrDefault(session => session.ProjectId == view.ProjectId) is not { } session)
                _sessions.Add(session = new ProductVideoSession { ProjectId = view.ProjectId, CreatedAt = view.CreatedAt });
            session.View = view;
        }
        // Restores newest-first order after cloud sessions are appended.
        _sessions.Sort((a, b) => b.CreatedAt.CompareTo(a.CreatedAt));
        // The open session's view may have just been replaced, so it is shown again.
        if (SelectedSession?.View is { } open) Project = open;
        ShowRail();
    }

    public void LoadMoreRailSessions()
    {
        _railShown += RailPage;
        ShowRail();
    }

    /// <summary>
    /// Rebuilds the visible prefix and raises HasMoreRailSessions; RailMoreText follows through the
    /// dependents table.
    /// </summary>
    private void ShowRail()
    {
        RailSessions.Clear();
        foreach (var session in _sessions.Take(_railShown)) RailSessions.Add(session);
        OnPropertyChanged(nameof(HasMoreRailSessions));
    }

    /// <summary>Reads again the projects that are making something, and downloads the videos they finished.</summary>
    public async Task PollSessionsAsync()
    {
        // Refreshes one session at a time over a snapshot; an exception from a refresh ends the
        // round and skips the remaining sessions.
        foreach (var session in _sessions.Where(session => session.IsRunning).ToList())
            await RefreshAsync(session);
        OnPropertyChanged(nameof(AnySessionNeedsPolling));
    }

    /// <summary>
    /// Needs a project id; polling reaches only running sessions, and those have a view taken from
    /// a project.
    /// </summary>
    private async Task RefreshAsync(ProductVideoSession session)
    {
        var (baseUrl, token) = _endpoint();
        var view = await CloudHttp.SendAsync<ProductVideoProjectView>(_http, HttpMethod.Get, baseUrl,
            $"{Api}/{Uri.EscapeDataString(session.ProjectId!)}", token, null, CancellationToken.None);
        if (view is null) return;
        // Downloads only when the video succeeded, has a URL and no local copy exists, to
        // <output>/product-video/<projectId>.mp4.
        if (view.Video is { State: "SUCCEEDED", Url: { } url } && !File.Exists(session.LocalVideoPath))
        {
            var file = Path.Combine(_outputDirectory(), "product-video", $"{view.ProjectId}.mp4");
            await CloudHttp.DownloadToFileAsync(_http, baseUrl, url, token, file, CancellationToken.None);
            session.LocalVideoPath = file;
            _log("原创短片：成片已下载 " + file);
        }
        // Applied after the download, so PrimaryAction finds the file and offers the task folder.
        Apply(view);
        Save();
    }

    /// <summary>Brings back the sessions kept on this machine and reads the open project again.</summary>
    public async Task RestoreAsync()
    {
        // Set before anything else, even with no file, so that the activation below and all later
        // changes are saved.
        _restored = true;
        if (!File.Exists(_statePath)) return;
        // A malformed file throws here, out of this method.
        var saved = JsonSerializer.Deserialize<SavedState>(await File.ReadAllTextAsync(_statePath), CloudHttp.Json);
        if (saved is null) return;
        // Replaces every session, including the constructor's unsaved draft.
        _sessions.Clear();
        // Views are not stored, so restored sessions show no progress until a refresh or
        // MergeProjects.
        _sessions.AddRange(saved.Sessions.Select(item => new ProductVideoSession
        {
            Key = item.Key, CreatedAt = item.CreatedAt, ProjectId = item.ProjectId, Inputs = item.Inputs, LocalVideoPath = item.LocalVideoPath,
        }));
        _hidden.UnionWith(saved.Hidden);
        _pendingDeletes.UnionWith(saved.PendingDeletes);
        ShowRail();
        // Opens the saved active session, else the newest one, else a new draft.
        ActivateSession(_sessions.FirstOrDefault(session => session.Key == saved.Active) ?? _sessions.FirstOrDefault()
            ?? NewDraft(new ProductVideoInputs()));
        // Only the open project is read again here; the others wait for the next listing or poll.
        if (SelectedSession!.HasProject) await RefreshAsync(SelectedSession);
    }

    private sealed record SavedSession(string Key, DateTimeOffset CreatedAt, string? ProjectId, ProductVideoInputs? Inputs, string? LocalVideoPath);

    private sealed record SavedState(string? Active, List<SavedSession> Sessions, List<string> Hidden, List<string> PendingDeletes);

    /// <summary>
    /// Sessions with neither inputs nor a downloaded video are left out; cloud-only projects come
    /// back from the listing instead.
    /// </summary>
    private void Save()
    {
        if (!_restored) return;
        var state = new SavedState(SelectedSession?.Key,
            [.. _sessions.Where(session => session.Inputs is not null || session.LocalVideoPath is not null)
                .Select(session => new SavedSession(session.Key, session.CreatedAt, session.ProjectId, session.Inputs, session.LocalVideoPath))],
            [.. _hidden], [.. _pendingDeletes]);
        try
        {
            // Only IO failures are caught and logged; any other exception leaves Save.
            Directory.CreateDirectory(Path.GetDirectoryName(_statePath)!);
            File.WriteAllText(_statePath, JsonSerializer.Serialize(state, CloudHttp.Json));
        }
        catch (IOException exception)
        {
            _log("原创短片：项目记录没有保存：" + exception.Message);
        }
    }
}
