using System.Collections.ObjectModel;
using AIVideoStudio.Core.Batch;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AIVideoStudio.App.ViewModels;

/// <summary>
/// The batch page's state: image batches (each model image shot after the reference images) and
/// video batches (model images paired with reference videos by the chosen shape). Start turns the
/// plan into jobs and queues them one by one; Stop leaves the jobs not yet queued.
/// </summary>
public sealed partial class BatchViewModel : ObservableObject
{
    private static readonly string[] VideoExtensions = [".mp4", ".mov", ".m4v", ".avi", ".mkv", ".webm"];

    private readonly Action<JobRecord> _enqueue;
    private readonly Action<JobRecord> _showJob;
    private readonly IAssetPicker _picker;
    private readonly SynchronizationContext? _ui = SynchronizationContext.Current;
    private CancellationTokenSource? _run;
    private string? _imageDirectory;
    private string? _videoDirectory;
    private IReadOnlyList<string> _groupPaths = [];

    /// <param name="enqueue">Queues a finished job for generation.</param>
    /// <param name="showJob">Shows a job's card as soon as it is made.</param>
    public BatchViewModel(Action<JobRecord> enqueue, Action<JobRecord> showJob, IAssetPicker picker)
    {
        _enqueue = enqueue;
        _showJob = showJob;
        _picker = picker;
        _selectedShape = Shapes[0];
        UpdatePlan();
    }

    public IReadOnlyList<BatchShapeOption> Shapes { get; } =
    [
        new(BatchShape.OneToN, "一张模特图 × 多个视频", "同一张模特图按目录里的每个参考视频各出一条。"),
        new(BatchShape.NtoN, "多张模特图 × 多个视频", "模特图目录与视频目录按文件名顺序一一配对。"),
        new(BatchShape.Nto1, "多张模特图 × 一个视频", "目录里的每张模特图都按同一个参考视频出一条。"),
    ];

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsVideoBatch), nameof(IsVideoSingle))] private bool _isImageBatch;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsVideoSingle))] private int _videoPresentationIndex;
    [ObservableProperty] private BatchShapeOption _selectedShape;
    [ObservableProperty] private double _imageShotsPerModelValue = 5;
    [ObservableProperty] private bool _imageReplicatePose;
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(StartCommand), nameof(StopCommand))] private bool _isRunning;
    [ObservableProperty] private string? _singleVideoPath;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasAppearanceImage), nameof(AppearanceImageDisplay))] private string? _appearanceImagePath;
    [ObservableProperty] private string _planError = "";
    [ObservableProperty] private string _previewText = "";
    [ObservableProperty] private string _progressText = "";
    [ObservableProperty] private string _countersText = "";
    [ObservableProperty] private string _summaryText = "";
    [ObservableProperty] private string _costStatusText = "";
    [ObservableProperty] private string _costPriceLine = "";

    public bool IsVideoBatch => !IsImageBatch;
    public bool IsVideoSingle => IsVideoBatch && VideoPresentationIndex == 0;

    public string ModeHint => IsImageBatch
        ? "图片批量：每张模特图按参考图目录的风格各拍一组。"
        : VideoPresentationIndex switch
        {
            1 => "合集：所有模特图一起出现在每条视频里。",
            2 => "群模特：所有模特图作为同框人物，按每个参考视频各出一条。",
            _ => "单人：按下面的配对方式，每对模特图与参考视频出一条。",
        };

    public ObservableCollection<LocalImageItem> ReferenceImages { get; } = [];
    public bool HasReferenceImages => ReferenceImages.Count > 0;
    public string ReferenceImagesDisplay => HasReferenceImages ? $"{ReferenceImages.Count} 张参考图" : "未选择";

    public ObservableCollection<LocalImageItem> SingleImageTiles { get; } = [];
    public bool HasSingleImageTiles => SingleImageTiles.Count > 0;
    public string SingleImageDisplay => HasSingleImageTiles
        ? string.Join("、", SingleImageTiles.Select(item => item.FileName))
        : "未选择";

    public bool HasAppearanceImage => !string.IsNullOrWhiteSpace(AppearanceImagePath);
    public string AppearanceImageDisplay => _appearanceName ?? Path.GetFileName(AppearanceImagePath) ?? "";
    private string? _appearanceName;

    public async Task PickReferenceDirectoryAsync()
    {
        var folder = await _picker.PickFolderAsync();
        if (string.IsNullOrWhiteSpace(folder)) return;
        SetReferenceImages(DirectoryImages(folder));
    }

    public void ClearReferenceImages() => SetReferenceImages([]);

    public async Task PickSingleImagesAsync()
    {
        var paths = await _picker.PickImagesAsync();
        foreach (var path in paths.Where(path => SingleImageTiles.All(item => !PathEquals(item.Path, path))))
            SingleImageTiles.Add(new LocalImageItem(path));
        InputsChanged();
    }

    public void RemoveSingleImage(LocalImageItem item)
    {
        SingleImageTiles.Remove(item);
        InputsChanged();
    }

    public void ClearSingleImage()
    {
        SingleImageTiles.Clear();
        InputsChanged();
    }

    public async Task PickGroupAsync()
    {
        var paths = await _picker.PickImagesAsync();
        if (paths.Count == 0) return;
        _groupPaths = paths;
        InputsChanged();
    }

    public async Task PickImageDirectoryAsync()
    {
        var folder = await _picker.PickFolderAsync();
        if (string.IsNullOrWhiteSpace(folder)) return;
        _imageDirectory = folder;
        InputsChanged();
    }

    public async Task PickSingleVideoAsync()
    {
        var path = await _picker.PickVideoAsync();
        if (!string.IsNullOrWhiteSpace(path)) SingleVideoPath = path;
    }

    public async Task PickVideoDirectoryAsync()
    {
        var folder = await _picker.PickFolderAsync();
        if (string.IsNullOrWhiteSpace(folder)) return;
        _videoDirectory = folder;
        InputsChanged();
    }

    public void ClearSingleVideo() => SingleVideoPath = null;

    public async Task PickAppearanceImageAsync()
    {
        var path = await _picker.PickImageAsync();
        if (string.IsNullOrWhiteSpace(path)) return;
        _appearanceName = null;
        AppearanceImagePath = path;
    }

    public void ClearAppearanceImage()
    {
        _appearanceName = null;
        AppearanceImagePath = null;
    }

    /// <summary>A model from the library plays the person of every video in the batch.</summary>
    public void SelectVideoLibraryModel(string identityPath, string name)
    {
        _appearanceName = name;
        AppearanceImagePath = identityPath;
    }

    /// <summary>The image batch the automation preset names; blank values leave the inputs as they are.</summary>
    public void ApplyImagePreset(string? imageDirectory, string? styleDirectory, string? image, int shots, bool replicatePose)
    {
        IsImageBatch = true;
        if (imageDirectory != null) _imageDirectory = imageDirectory;
        if (!string.IsNullOrWhiteSpace(styleDirectory) && Directory.Exists(styleDirectory)) SetReferenceImages(DirectoryImages(styleDirectory));
        if (image != null) SingleImageTiles.Add(new LocalImageItem(image));
        ImageShotsPerModelValue = shots;
        ImageReplicatePose = replicatePose;
        InputsChanged();
    }

    /// <summary>The video batch the automation preset names.</summary>
    public void ApplyPreset(bool compilation, BatchShape shape, string? image, IReadOnlyList<string>? group,
        string? imageDirectory, string? video, string? videoDirectory)
    {
        IsImageBatch = false;
        VideoPresentationIndex = compilation ? 1 : 0;
        SelectedShape = Shapes.First(option => option.Shape == shape);
        if (image != null) SingleImageTiles.Add(new LocalImageItem(image));
        if (group != null) _groupPaths = group;
        if (imageDirectory != null) _imageDirectory = imageDirectory;
        if (videoDirectory != null) _videoDirectory = videoDirectory;
        if (video != null) SingleVideoPath = video;
        InputsChanged();
    }

    /// <summary>One job to make: its title, model images, and the reference video (video batch) or style image (image batch).</summary>
    public sealed record BatchUnit(string Title, IReadOnlyList<string> Images, string? Video, string? Style = null);

    /// <summary>The jobs the inputs make, or why they make none.</summary>
    public (IReadOnlyList<BatchUnit> Units, string Error) Plan()
    {
        var models = SingleImageTiles.Select(item => item.Path!)
            .Concat(_imageDirectory is { } folder && Directory.Exists(folder) ? DirectoryImages(folder) : []).ToList();
        if (IsImageBatch)
        {
            if (!HasReferenceImages) return ([], "图片批量必须有一个参考图目录才能开始。");
            if (models.Count == 0) return ([], "先选模特图或模特图目录。");
            // The reference images take turns as the style of successive model images.
            return (models.Select((path, index) => new BatchUnit("批量图片 · " + Path.GetFileNameWithoutExtension(path), [path], null,
                ReferenceImages[index % ReferenceImages.Count].Path)).ToList(), "");
        }

        var videos = (_videoDirectory is { } videoFolder && Directory.Exists(videoFolder)
                ? Directory.EnumerateFiles(videoFolder).Where(path => VideoExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
                    .Order(StringComparer.OrdinalIgnoreCase)
                : Enumerable.Empty<string>())
            .Concat(string.IsNullOrWhiteSpace(SingleVideoPath) ? [] : [SingleVideoPath]).ToList();
        if (VideoPresentationIndex == 2) models = _groupPaths.ToList();
        if (models.Count == 0) return ([], VideoPresentationIndex == 2 ? "先选群模特的图片。" : "先选模特图或模特图目录。");
        if (videos.Count == 0) return ([], "先选参考视频或视频目录。");

        static string Title(string video) => "批量视频 · " + Path.GetFileNameWithoutExtension(video);
        // Compilation and group put every model image into each video.
        if (VideoPresentationIndex != 0) return (videos.Select(video => new BatchUnit(Title(video), models, video)).ToList(), "");
        IEnumerable<BatchUnit> units = SelectedShape.Shape switch
        {
            BatchShape.NtoN => models.Zip(videos, (model, video) => new BatchUnit(Title(video), [model], video)),
            BatchShape.Nto1 => models.Select(model => new BatchUnit(Title(videos[0]) + " · " + Path.GetFileNameWithoutExtension(model), [model], videos[0])),
            _ => videos.Select(video => new BatchUnit(Title(video), [models[0]], video)),
        };
        return (units.ToList(), "");
    }

    /// <summary>The job for one unit, with the batch's settings.</summary>
    public JobRecord CreateJob(BatchUnit unit)
    {
        var settings = Services.Settings;
        var job = JobRecordFactory.Create(settings, unit.Title);
        job.ImagePath = unit.Images[0];
        job.ExtraImagePaths = unit.Images.Skip(1).ToList();
        job.AppearanceImagePath = AppearanceImagePath;
        if (IsImageBatch)
        {
            job.TaskKind = JobTaskKind.Image;
            job.ImageGenerationCount = Math.Clamp((int)ImageShotsPerModelValue, 1, 30);
            job.ImageReplicatePose = ImageReplicatePose;
            job.StyleToneTargetPath = unit.Style;
            job.ImageIdentitySource = HasAppearanceImage ? ModelPhotoIdentitySource.Specified : ModelPhotoIdentitySource.Auto;
            return job;
        }
        job.TaskKind = JobTaskKind.Video;
        job.VideoPath = unit.Video;
        job.SendReferenceVideo = true;
        job.AspectRatioOverride = "9:16";
        job.ServiceId = settings.ActiveProviderId;
        job.Method = VideoPresentationIndex switch { 1 => "collection", 2 => "group", _ => "single" };
        job.Mode = "reshoot";
        job.GenerationMode = GenerationMode.VideoReplication;
        if (VideoPresentationIndex == 2)
            job.Subjects = unit.Images.Select((path, index) => new JobSubject
            {
                Kind = JobSubjectKinds.Person,
                Label = $"人物 {index + 1}",
                ImagePaths = [path],
            }).ToList();
        return job;
    }

    [RelayCommand(CanExecute = nameof(CanStart))]
    private async Task StartAsync()
    {
        var (units, error) = Plan();
        if (units.Count == 0)
        {
            PlanError = error;
            return;
        }
        IsRunning = true;
        _run = new CancellationTokenSource();
        ProgressText = $"正在提交 0 / {units.Count}…";
        CountersText = "";
        try
        {
            var result = await PhotoBatchPreparationLoop.RunAsync(units,
                (_, unit) =>
                {
                    var job = CreateJob(unit);
                    OnUi(() => _showJob(job));
                    _enqueue(job);
                    return Task.CompletedTask;
                },
                (done, total) => OnUi(() => ProgressText = $"正在提交 {done} / {total}…"),
                (_, queued) => OnUi(() => CountersText = $"已提交 {queued}"),
                (index, ex) => OnUi(() => CountersText += $" · 第 {index + 1} 个失败：{ex.Message}"),
                null, _run.Token, 1);
            SummaryText = $"已提交 {result.Submitted} 个任务" + (result.Failed > 0 ? $"，{result.Failed} 个失败。" : "。");
        }
        catch (OperationCanceledException)
        {
            SummaryText = "已停止：后面的任务没有提交。";
        }
        finally
        {
            ProgressText = "";
            IsRunning = false;
            _run.Dispose();
            _run = null;
        }
    }

    private bool CanStart() => !IsRunning;

    /// <summary>
    /// Prices an image batch from the cloud's photo unit price: every job shoots its count of
    /// photos. Videos are priced by the cloud when each job is submitted.
    /// </summary>
    [RelayCommand]
    private async Task RefreshEstimateAsync()
    {
        CostPriceLine = "";
        var (units, _) = Plan();
        if (!IsImageBatch || units.Count == 0 || Services.Billing is not { } billing)
        {
            CostStatusText = "费用以提交时的报价为准";
            return;
        }
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            var price = await billing.GetUnitPriceAsync("aiimage-shot", "image-2.5-sunburst", timeout.Token, "");
            var photos = units.Count * Math.Clamp((int)ImageShotsPerModelValue, 1, 30);
            CostPriceLine = $"每张 ¥{price.CostFor(1) / 100m:0.00}";
            CostStatusText = $"预计费用 ¥{price.CostFor(photos) / 100m:0.00}（{units.Count} 个任务，共 {photos} 张）";
        }
        catch (Exception error) when (error is HttpRequestException or OperationCanceledException or InvalidDataException)
        {
            CostStatusText = "报价读取失败：" + error.Message;
        }
    }

    [RelayCommand(CanExecute = nameof(IsRunning))]
    private void Stop() => _run?.Cancel();

    partial void OnIsImageBatchChanged(bool value) => InputsChanged();
    partial void OnVideoPresentationIndexChanged(int value) => InputsChanged();
    partial void OnSelectedShapeChanged(BatchShapeOption value) => UpdatePlan();
    partial void OnSingleVideoPathChanged(string? value) => UpdatePlan();

    private void SetReferenceImages(IEnumerable<string> paths)
    {
        ReferenceImages.Clear();
        foreach (var path in paths) ReferenceImages.Add(new LocalImageItem(path));
        OnPropertyChanged(nameof(HasReferenceImages));
        OnPropertyChanged(nameof(ReferenceImagesDisplay));
        UpdatePlan();
    }

    private void InputsChanged()
    {
        OnPropertyChanged(nameof(HasSingleImageTiles));
        OnPropertyChanged(nameof(SingleImageDisplay));
        OnPropertyChanged(nameof(ModeHint));
        UpdatePlan();
    }

    private void UpdatePlan()
    {
        var (units, error) = Plan();
        PlanError = error;
        PreviewText = units.Count == 0 ? "" : $"共 {units.Count} 个任务：" + string.Join("；", units.Take(5).Select(unit => unit.Title))
            + (units.Count > 5 ? "…" : "");
    }

    private static IEnumerable<string> DirectoryImages(string folder) =>
        PhotoBatchDirectory.Scan(folder, flat: true).Select(unit => unit.Paths[0]);

    private static bool PathEquals(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private void OnUi(Action action)
    {
        if (_ui is null || SynchronizationContext.Current == _ui) action();
        else _ui.Post(_ => action(), null);
    }
}
