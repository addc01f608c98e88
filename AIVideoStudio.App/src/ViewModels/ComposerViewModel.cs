using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// The shooting workspace that the studio, composer, garment, style, model and Douyin pages fill:
/// the photo, video and long-video inputs, the identity, style and options. It checks what a
/// submission needs, builds the job and hands it to the queue; preparing shots and generating
/// them belong to the core and the job runner.
/// </summary>
public partial class ComposerViewModel : ObservableObject
{
    private readonly Action<JobRecord> _enqueue;
    private readonly Action<JobRecord>? _showJob;
    private readonly Action<string>? _status;
    // Progress reported from the batch loops' worker threads is posted back to the thread that made
    // the view model (the UI thread in the app; none in tests, where it runs inline).
    private readonly SynchronizationContext? _ui = SynchronizationContext.Current;

    /// <param name="enqueue">Queues a finished job for generation.</param>
    /// <param name="showJob">Shows or refreshes a job's card while the page still prepares it.</param>
    /// <param name="status">Writes the app's status bar.</param>
    public ComposerViewModel(Action<JobRecord> enqueue, Action<JobRecord>? showJob = null, Action<string>? status = null)
    {
        _enqueue = enqueue;
        _showJob = showJob;
        _status = status;
        ObserveAsset(Image);
        AppearanceImage.PropertyChanged += (_, _) => OnAppearanceChanged();
        Video.PropertyChanged += (_, _) => OnVideoAssetChanged();
        RebuildImageTiles();
        RebuildPhotoBackgroundTiles();
        ReloadProviderContext();
    }

    private static AppSettings Settings => Services.Settings;

    // ---- Modes ----

    [ObservableProperty] private bool _isImageMode;
    [ObservableProperty] private bool _isLongVideoWorkspace;
    [ObservableProperty] private bool _isAppearanceMode;
    [ObservableProperty] private string? _title;

    public bool IsImageTask => IsImageMode;
    public bool IsVideoTask => !IsImageMode;

    /// <summary>What the next normal submission makes; setting it switches between photo and video.</summary>
    public JobTaskKind TaskKind
    {
        get => IsImageMode ? JobTaskKind.Image : IsLiveVideo ? JobTaskKind.Live : JobTaskKind.Video;
        set => IsImageMode = value is JobTaskKind.Image or JobTaskKind.ClientShoot or JobTaskKind.StyleImage;
    }

    partial void OnIsImageModeChanged(bool value)
    {
        OnPropertyChanged(nameof(IsImageTask));
        OnPropertyChanged(nameof(IsVideoTask));
        OnPropertyChanged(nameof(TaskKind));
        OnPropertyChanged(nameof(VideoIdentityIsSingle));
        OnPropertyChanged(nameof(RequiresVideoReference));
        RefreshReadiness();
    }

    /// <summary>Writes the app's status bar.</summary>
    public string StatusBar
    {
        get => _statusBar;
        set
        {
            if (SetProperty(ref _statusBar, value)) _status?.Invoke(value);
        }
    }

    private string _statusBar = "";

    // ---- Readiness and cost ----

    /// <summary>No cloud address is set, so nothing can be generated.</summary>
    public bool ProviderNotReady => string.IsNullOrWhiteSpace(Settings.CloudBaseUrl);

    /// <summary>The photo inputs are there: outfit or product images, and the identity the mode needs.</summary>
    public bool ImageTaskInputsReady => ImageInputProblem() is null;

    public bool CanRun => ReadinessProblem() is null && !IsSubmitting;

    /// <summary>What the next submission still needs, or what it will make when it needs nothing.</summary>
    public string ReadinessMessage => ReadinessProblem() ?? (IsImageMode
        ? $"可以拍摄：{ImageGenerationCount} 张"
        : "可以生成视频");

    public string SubmitButtonText => IsSubmitting ? "正在提交…" : IsImageMode ? $"拍摄 {ImageGenerationCount} 张" : "生成视频";

    [ObservableProperty] private string _costTotalAmount = "";
    public string CostStatusText => CostTotalAmount.Length > 0 ? "预计费用 " + CostTotalAmount : "费用以提交时的报价为准";

    private UnitPrice? _imagePrice;
    private CancellationTokenSource? _priceLookup;

    private string? ReadinessProblem()
    {
        if (ProviderNotReady) return "还没有设置云端地址，请先在设置里登录。";
        return IsImageMode ? ImageInputProblem() : VideoInputProblem();
    }

    private string? ImageInputProblem()
    {
        if (HasReferenceBatch) return ReferenceBatchInputsReady ? null : "参考图批量还没准备好：请检查参考图、目标款和当前拍摄模式。";
        if (HasPhotoBatch) return PhotoBatchInputsReady ? null : "请勾选要拍的批量任务。";
        if (AllImagePaths.Count == 0 && ProductImagePaths.Count == 0) return "请先添加模特图或产品图。";
        if (Image.HasErrors) return Image.Errors;
        if (!AllExtraImagesReady) return "还有追加图没有准备好。";
        if (!IsProductPhoto && ImageIdentityModeIndex == 1 && !AppearanceImage.IsValid) return "请先选择一个可用的模特。";
        if (!IsProductPhoto && ImageIdentityModeIndex == 2 && StyleReferenceImagePaths.Count == 0 && !HasPhotoStyleReference)
            return "跟随摄影参考人物需要先添加参考模特图。";
        return null;
    }

    private string? VideoInputProblem()
    {
        if (IsVideoBatch) return VideoBatchInputsReady ? null : "请勾选要生成的批量搭配。";
        if (AllImagePaths.Count == 0 && ProductImagePaths.Count == 0) return "请先添加穿搭或商品图。";
        if (IsVideoGroup && AllImagePaths.Count < 2) return "同框视频至少需要两位出镜人物。";
        if (RequiresVideoReference && !Video.IsValid) return Video.HasErrors ? Video.Errors : "请先选择参考视频。";
        if (VideoUsesSpecifiedModel && !AppearanceImage.IsValid) return "请先选择出镜模特。";
        return null;
    }

    /// <summary>Tells every readiness-dependent value that the inputs changed.</summary>
    public void RefreshReadiness()
    {
        OnPropertyChanged(nameof(ImageTaskInputsReady));
        OnPropertyChanged(nameof(CanRun));
        OnPropertyChanged(nameof(ReadinessMessage));
        OnPropertyChanged(nameof(SubmitButtonText));
        OnPropertyChanged(nameof(ProviderNotReady));
        UpdateCost();
    }

    /// <summary>Reads the settings again (cloud address, account) and the photo price that goes with them.</summary>
    public void ReloadProviderContext()
    {
        RefreshReadiness();
        _priceLookup?.Cancel();
        _imagePrice = null;
        UpdateCost();
        if (Services.Billing is not { } billing || ProviderNotReady) return;
        var lookup = _priceLookup = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var resolution = ImageResolutionValue;
        _ = LoadPriceAsync();

        async Task LoadPriceAsync()
        {
            try
            {
                var price = await billing.GetUnitPriceAsync("aiimage-shot", "image-2.5-sunburst", lookup.Token, resolution);
                OnUi(() =>
                {
                    if (lookup != _priceLookup) return;
                    _imagePrice = price;
                    UpdateCost();
                });
            }
            catch (Exception error) when (error is HttpRequestException or OperationCanceledException or InvalidDataException)
            {
                Services.Logger.Write("拍照报价读取失败：" + error.Message);
            }
        }
    }

    private void UpdateCost() =>
        CostTotalAmount = IsImageMode && _imagePrice is { } price
            ? $"¥{price.CostFor(Math.Max(1, ImageGenerationCount)) / 100m:0.00}"
            : "";

    partial void OnCostTotalAmountChanged(string value) => OnPropertyChanged(nameof(CostStatusText));

    // ---- Submission ----

    /// <summary>
    /// The page's checks before a photo goes the normal way (identity, style, the client shoot it may
    /// take over); false stops the normal submission.
    /// </summary>
    public Func<CancellationToken, Task<bool>>? BeforeImageSubmitAsync { get; set; }

    /// <summary>The photo footer's submit: the page's checks, then a photo job for the queue.</summary>
    [RelayCommand]
    private async Task ImageSubmitAsync(CancellationToken cancellationToken)
    {
        if (IsSubmitting) return;
        if (ReadinessProblem() is { } problem)
        {
            SubmitError = problem;
            return;
        }
        SubmitError = "";
        if (BeforeImageSubmitAsync is { } before && !await before(cancellationToken)) return;
        IsSubmitting = true;
        try
        {
            await SubmitJobAsync(cancellationToken);
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    /// <summary>The video footer's submit: a batch goes to the page; else the reference video prepared, the person settled, then a video job.</summary>
    [RelayCommand]
    private async Task SubmitAsync(CancellationToken cancellationToken)
    {
        if (IsSubmitting) return;
        if (ReadinessProblem() is { } problem)
        {
            SubmitError = problem;
            return;
        }
        SubmitError = "";
        if (IsVideoBatch)
        {
            VideoBatchSubmitRequested?.Invoke();
            return;
        }
        if (Video.HasFile && CurrentPreparedVideo is null && !await CheckSelectedVideoTimestampAsync()) return;
        if (!await EnsureVideoIdentityForSubmitAsync()) return;
        IsSubmitting = true;
        try
        {
            if (IsReferenceEditVideo && ReferenceVideos.Count > 1) await SubmitReferenceVideoListAsync(cancellationToken);
            else await SubmitJobAsync(cancellationToken);
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    /// <summary>The compilation list: one video per reference video, queued in list order until stopped.</summary>
    private async Task SubmitReferenceVideoListAsync(CancellationToken cancellationToken)
    {
        using var submission = _referenceListSubmission = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var selected = ReferenceVideos.FirstOrDefault(item => item.IsSelected);
        var videos = ReferenceVideos.ToList();
        BeginSubmissionProgress(videos.Count);
        try
        {
            for (var index = 0; index < videos.Count && !submission.IsCancellationRequested; index++)
            {
                SelectReferenceVideo(videos[index]);
                await SubmitJobAsync(submission.Token);
                AdvanceSubmissionProgress(index + 1);
            }
        }
        finally
        {
            _referenceListSubmission = null;
            if (selected is not null && ReferenceVideos.Contains(selected)) SelectReferenceVideo(selected);
        }
    }

    /// <summary>Builds the job of the current inputs, packs its input files and queues it.</summary>
    private async Task SubmitJobAsync(CancellationToken cancellationToken)
    {
        SubmissionStage = "正在准备任务…";
        var feedback = BeginClientShootFeedback(GeneratedTitle());
        try
        {
            var job = CreateJob(true, false);
            await Task.Run(() => PackInputs(job), cancellationToken);
            if (feedback is not null) RegisterClientShootFeedback(job.Id, feedback);
            _enqueue(job);
            SubmitNotice = $"已提交「{job.Title}」，进度和结果请在任务历史查看。";
            StatusBar = SubmitNotice;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or OperationCanceledException)
        {
            SubmitError = "提交失败：" + error.Message;
            feedback?.Fail(SubmitError);
        }
        finally
        {
            SubmissionStage = "";
        }
    }

    /// <summary>
    /// The job the current inputs make, as a template that is not yet queued. With
    /// <paramref name="preferLocalPreview"/> the photography reference is its local preview copy.
    /// </summary>
    public JobRecord BuildJobRecord(bool preferLocalPreview = false) => CreateJob(false, preferLocalPreview);

    private JobRecord CreateJob(bool transferPackage, bool preferLocalPreview)
    {
        var job = JobRecordFactory.Create(Settings, GeneratedTitle(), transferPackage);
        job.TaskKind = TaskKind;
        job.CatalogSource = CurrentCatalogSource;
        job.QianchuanSource = CurrentQianchuanSource;
        job.ImagePath = AllImagePaths.FirstOrDefault();
        job.ExtraImagePaths = AllImagePaths.Skip(1).ToList();
        job.ProductImagePaths = ProductImagePaths.ToList();
        job.OutfitIsCompleteLook = IsCompleteOutfitTarget || IsLookBoardTarget || IsWhiteBoardTarget;
        if (IsImageMode) FillPhotoJob(job, preferLocalPreview);
        else FillVideoJob(job);
        return job;
    }

    private string GeneratedTitle()
    {
        if (!string.IsNullOrWhiteSpace(Title)) return Title.Trim();
        var first = AllImagePaths.Concat(ProductImagePaths).FirstOrDefault();
        var kind = IsImageMode ? (IsProductPhoto ? "产品图" : "人物照") : "视频";
        return first is null ? kind : $"{kind} · {Path.GetFileNameWithoutExtension(first)}";
    }

    /// <summary>
    /// Copies the job's input files into its work folder, so the history can rerun it after the
    /// originals moved; the job keeps pointing at the originals it was made from.
    /// </summary>
    private static void PackInputs(JobRecord job)
    {
        var folder = Directory.CreateDirectory(Path.Combine(job.WorkDirectory, "inputs")).FullName;
        var files = job.AllImagePaths.Select(path => (Path: path, Kind: InputKind.Image))
            .Concat(string.IsNullOrWhiteSpace(job.VideoPath) ? [] : new[] { (Path: job.VideoPath!, Kind: InputKind.Video) })
            .Where(input => File.Exists(input.Path)).ToList();
        job.Inputs.Clear();
        for (var index = 0; index < files.Count; index++)
        {
            var copy = Path.Combine(folder, $"{index}{Path.GetExtension(files[index].Path)}");
            File.Copy(files[index].Path, copy, overwrite: true);
            job.Inputs.Add(new InputRecord { Kind = files[index].Kind, LocalPath = copy, SortIndex = index });
        }
    }

    private void OnUi(Action action)
    {
        if (_ui is null || SynchronizationContext.Current == _ui) action();
        else _ui.Post(_ => action(), null);
    }
}
