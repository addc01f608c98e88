using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AIVideoStudio.App.ViewModels;

// The photo options: what is shot (a model or the product alone), how many, in which aspect and
// resolution, the framing split, the fixed actions, the style and the buyer-show template.
public partial class ComposerViewModel
{
    private static readonly string?[] AspectRatios = [null, "3:4", "9:16", "16:9", "1:1", "4:3", "4:5"];

    /// <summary>0 a model wearing the garments, 1 the product alone.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProductPhoto), nameof(IsPersonPhoto), nameof(PhotoCaptureMode))]
    private int _photoCaptureModeIndex;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(SubmitButtonText))] private int _imageGenerationCount = 4;
    /// <summary>0 follows the photography reference; then 3:4, 9:16, 16:9, 1:1, 4:3, 4:5.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ImageAspectRatioValue), nameof(SelectedAspectRatio))] private int _imageAspectRatioIndex;
    /// <summary>0 2K, 1 4K.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ImageResolutionValue))] private int _imageResolutionIndex;
    /// <summary>0 leaves the photo line to the cloud; then lines A, B and C.</summary>
    [ObservableProperty] private int _photoLineSetIndex;
    [ObservableProperty] private int _photoShotScriptIndex;
    [ObservableProperty] private string _photoTextCompanions = "";
    [ObservableProperty] private string _photoShotMix = PhotoAngleMix.Auto.Serialize();
    [ObservableProperty] private bool _photoShotWalk;
    [ObservableProperty] private string _photoShotHeight = "varied";
    [ObservableProperty] private bool _imageReplicatePose;
    /// <summary>0 the outfit's own accessories, 1 the photography reference's.</summary>
    [ObservableProperty] private int _imageAccessorySourceIndex;
    [ObservableProperty] private CaptureLook? _selectedImageCaptureLook;
    [ObservableProperty] private bool _useImageDirectorMode;
    [ObservableProperty] private bool _isCompleteOutfitTarget;
    [ObservableProperty] private bool _isLookBoardTarget;
    [ObservableProperty] private bool _isWhiteBoardTarget;
    /// <summary>The outfit came in from the style or garment library as one complete look.</summary>
    [ObservableProperty] private bool _hasImportedOutfit;
    [ObservableProperty] private CatalogGenerationSource? _currentCatalogSource;
    [ObservableProperty] private QianchuanMaterialSource? _currentQianchuanSource;

    public bool IsProductPhoto
    {
        get => PhotoCaptureModeIndex == 1;
        set
        {
            if (value) PhotoCaptureModeIndex = 1;
        }
    }

    public bool IsPersonPhoto
    {
        get => PhotoCaptureModeIndex == 0;
        set
        {
            if (value) PhotoCaptureModeIndex = 0;
        }
    }

    public PhotoCaptureMode PhotoCaptureMode => IsProductPhoto ? PhotoCaptureMode.Catalog : PhotoCaptureMode.ModelWorn;
    public string? ImageAspectRatioValue => AspectRatios.ElementAtOrDefault(ImageAspectRatioIndex);
    public string ImageResolutionValue => ImageResolutionIndex == 1 ? "4K" : "2K";

    /// <summary>The chosen photo line, the same for every capture mode; null leaves it to the cloud.</summary>
    public string? PhotoLineSetFor(PhotoCaptureMode mode) => PhotoLineSetIndex switch
    {
        1 => "A",
        2 => "B",
        3 => "C",
        _ => null,
    };

    partial void OnPhotoCaptureModeIndexChanged(int value) => RefreshReadiness();
    partial void OnImageGenerationCountChanged(int value)
    {
        OnPropertyChanged(nameof(ImageFramingPlanSummary));
        RefreshReadiness();
    }

    partial void OnImageResolutionIndexChanged(int value) => ReloadProviderContext();

    public void SetQianchuanSource(QianchuanMaterialSource? source) => CurrentQianchuanSource = source;

    /// <summary>Restores what the restored images were: one complete outfit, a look board, or single garments.</summary>
    public void RestoreTargetKind(bool singleOutfit, bool lookBoard)
    {
        IsCompleteOutfitTarget = singleOutfit;
        IsLookBoardTarget = lookBoard;
        IsWhiteBoardTarget = false;
    }

    // ---- Framing split ----

    /// <summary>The framing choices in slider order: the automatic remainder first, then full body to close-up.</summary>
    public IReadOnlyList<string> ImageFramingChoices { get; } = ["自动（跟随参考）", "全身", "七分身", "半身", "上半身", "特写"];

    /// <summary>The percentage of the shots each framing gets, in <see cref="ImageFramingChoices"/> order.</summary>
    public IReadOnlyList<int> FramingWeights => _framingWeights;

    private int[] _framingWeights = new int[6];

    public void SetFramingWeights(IReadOnlyList<int> weights)
    {
        _framingWeights = Enumerable.Range(0, 6).Select(index => Math.Clamp(weights.ElementAtOrDefault(index), 0, 100)).ToArray();
        OnPropertyChanged(nameof(FramingWeights));
        OnPropertyChanged(nameof(ImageFramingMixSummary));
        OnPropertyChanged(nameof(ImageFramingPlanSummary));
    }

    public IReadOnlyList<PhotoFraming> BuildFramingPlan(int count) => BuildFramingPlan(_framingWeights, count);

    /// <summary>
    /// Splits <paramref name="count"/> shots by percentage weights (index 0 automatic, then full body
    /// to close-up); what the weights leave below 100% follows the reference. Shares are rounded by
    /// largest remainder, ties to the wider framing, and the plan lists the framings in that order.
    /// </summary>
    public static IReadOnlyList<PhotoFraming> BuildFramingPlan(IReadOnlyList<int> weights, int count)
    {
        count = Math.Max(0, count);
        var shares = Enumerable.Range(0, 6).Select(index => Math.Clamp(weights.ElementAtOrDefault(index), 0, 100)).ToArray();
        var total = shares.Sum();
        if (total < 100) shares[0] += 100 - total;
        total = Math.Max(100, total);
        var exact = shares.Select(share => (double)count * share / total).ToArray();
        var counts = exact.Select(value => (int)Math.Floor(value)).ToArray();
        foreach (var index in Enumerable.Range(0, 6).OrderByDescending(index => exact[index] - counts[index]).ThenBy(index => index)
                     .Take(count - counts.Sum()))
            counts[index]++;
        return Enumerable.Range(0, 6).SelectMany(index => Enumerable.Repeat((PhotoFraming)index, counts[index])).ToList();
    }

    public string ImageFramingMixSummary => _framingWeights.All(weight => weight == 0)
        ? "全部跟随参考"
        : string.Join(" · ", Enumerable.Range(1, 5).Where(index => _framingWeights[index] > 0)
            .Select(index => $"{ImageFramingChoices[index]} {_framingWeights[index]}%"));

    public string ImageFramingPlanSummary => string.Join(" ", BuildFramingPlan(Math.Max(1, ImageGenerationCount))
        .Select((framing, index) => $"{index + 1}{ImageFramingChoices[(int)framing][..2]}"));

    // ---- Fixed actions ----

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasImageFixedAction1))] private string _imageFixedAction1 = "";
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasImageFixedAction2))] private string _imageFixedAction2 = "";
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasImageFixedAction3))] private string _imageFixedAction3 = "";
    /// <summary>Fill the shots from the action library rather than the reference's poses.</summary>
    [ObservableProperty] private bool _preferLibraryActions;
    [ObservableProperty] private int _libraryActionMatchCount;
    [ObservableProperty] private int _actionCategoryIndex;

    public bool HasImageFixedAction1 => ImageFixedAction1.Length > 0;
    public bool HasImageFixedAction2 => ImageFixedAction2.Length > 0;
    public bool HasImageFixedAction3 => ImageFixedAction3.Length > 0;

    public void SetImageFixedAction(int slot, string actionId)
    {
        switch (slot)
        {
            case 1: ImageFixedAction1 = actionId; break;
            case 2: ImageFixedAction2 = actionId; break;
            case 3: ImageFixedAction3 = actionId; break;
        }
    }

    public void ClearImageFixedAction(int slot) => SetImageFixedAction(slot, "");

    public IReadOnlyList<string> CaptureFixedActions() => [ImageFixedAction1, ImageFixedAction2, ImageFixedAction3];

    /// <summary>How many shots take library actions; none unless the library is preferred.</summary>
    public int CaptureLibraryActionMatchCount() => PreferLibraryActions ? Math.Clamp(LibraryActionMatchCount, 0, ImageGenerationCount) : 0;

    /// <summary>Drops the fixed actions whose user white model was deleted from the library.</summary>
    public void RefreshActionLibraryState()
    {
        var kept = PhotoWhiteModelStore.ListLibrary(null).Select(entry => entry.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
        for (var slot = 1; slot <= 3; slot++)
        {
            var id = CaptureFixedActions()[slot - 1];
            if (id.StartsWith("user-", StringComparison.OrdinalIgnoreCase) && !kept.Contains(id)) ClearImageFixedAction(slot);
        }
    }

    // ---- Style ----

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPhotoStyleReference), nameof(PhotoStyleLabel))]
    private PhotoStyleReference? _photoStyle;

    [ObservableProperty] private StyleShootSelection? _activeStyleShootSelection;
    [ObservableProperty] private string? _photoStylePreviewPath;
    [ObservableProperty] private string? _photoStyleBackgroundLabel;
    [ObservableProperty] private string? _photoStyleBackgroundPath;
    [ObservableProperty] private IReadOnlyList<string> _photoStyleBackgroundPaths = [];
    [ObservableProperty] private IReadOnlyList<string> _selectedAccessoryPaths = [];
    [ObservableProperty] private IReadOnlyList<SelectedAccessoryImage> _selectedAccessories = [];

    public bool HasPhotoStyleReference => PhotoStyle is not null;
    public string PhotoStyleLabel => PhotoStyle is { } style ? "参考风格：" + style.Name : "";

    partial void OnPhotoStyleChanged(PhotoStyleReference? value) => RefreshReadiness();

    /// <summary>
    /// Shoots in <paramref name="reference"/>: its reference photos replace the photography
    /// references, and its background plates become the backgrounds the shots may use.
    /// </summary>
    public void SelectPhotoStyle(PhotoStyleReference reference, IReadOnlyList<string> referencePaths, string? makeupReferencePath,
        string? backgroundSceneLabel, string? backgroundScenePath, IReadOnlyList<string>? usableBackgrounds)
    {
        StyleReferenceImages.Clear();
        foreach (var path in referencePaths.Where(File.Exists).Take(StyleReferenceLimit)) StyleReferenceImages.Add(new LocalImageItem(path));
        PhotoStylePreviewPath = makeupReferencePath;
        PhotoStyleBackgroundLabel = backgroundSceneLabel;
        PhotoStyleBackgroundPath = backgroundScenePath;
        PhotoStyleBackgroundPaths = usableBackgrounds ?? (string.IsNullOrWhiteSpace(backgroundScenePath) ? [] : [backgroundScenePath]);
        PhotoStyle = reference;
        OnStyleReferencesChanged();
    }

    /// <summary>Shows the style by its cover; the cover is only for display.</summary>
    public void SetPhotoStylePreview(string? path) => PhotoStylePreviewPath = path;

    private void ClearPhotoStyle()
    {
        PhotoStyle = null;
        PhotoStylePreviewPath = null;
        PhotoStyleBackgroundLabel = null;
        PhotoStyleBackgroundPath = null;
        PhotoStyleBackgroundPaths = [];
        SelectedAccessoryPaths = [];
        SelectedAccessories = [];
    }

    // ---- Buyer show ----

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasAnyBuyerShowPhotoBatch))] private BuyerShowPending? _pendingBuyerShow;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasAnyBuyerShowPhotoBatch))] private BuyerShowPhotoBatch[]? _buyerShowPhotoBatches;
    /// <summary>The photos of a buyer-show template whose poses the shots follow, one shot each.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasAnyBuyerShowPhotoBatch))] private string[]? _buyerShowFixedActionPaths;
    [ObservableProperty] private string? _buyerShowStyling;
    [ObservableProperty] private IReadOnlyList<PhotoFraming>? _buyerShowFramingPlan;

    public bool HasAnyBuyerShowPhotoBatch =>
        BuyerShowPhotoBatches is { Length: > 0 } || BuyerShowFixedActionPaths is { Length: > 0 } || PendingBuyerShow is not null;

    /// <summary>
    /// A pending buyer-show photo set's photos as the poses of its shots, one each from shot 1 (at most 12);
    /// none when the template designs new actions or is not a photo set.
    /// </summary>
    public IReadOnlyList<PhotoFixedActionSource> CaptureBuyerShowFixedActions() =>
        PendingBuyerShow is { SceneMode: "photo", ActionMode: not "design" }
            ? (BuyerShowFixedActionPaths ?? []).Where(File.Exists).Take(12).Select((path, shot) => new PhotoFixedActionSource(
                shot + 1, "buyer-show-ref-" + (shot + 1), "照片批次 " + (shot + 1), path, "", false)).ToArray()
            : [];

    /// <summary>Clears what an earlier shoot left before a buyer-show template is applied.</summary>
    public void ResetForBuyerShowTemplate()
    {
        ClearPhotoBatch();
        ClearReferenceBatch();
        ClearStyleReferenceImages();
        for (var slot = 1; slot <= 3; slot++) ClearImageFixedAction(slot);
        PendingBuyerShow = null;
        BuyerShowPhotoBatches = null;
        BuyerShowFixedActionPaths = null;
        BuyerShowStyling = null;
        BuyerShowFramingPlan = null;
        PhotoTextCompanions = "";
    }

    // ---- The photo job ----

    /// <summary>The photo settings a batch takes once, so every job of it shoots alike.</summary>
    public CatalogPhotoBatchSettings CaptureCatalogPhotoBatchSettings() => new()
    {
        CaptureMode = PhotoCaptureMode,
        Photo = new PhotographySettings.PhotoOptions
        {
            Count = Math.Clamp(ImageGenerationCount, 1, 30),
            IdentitySource = ImageIdentitySource,
            AppearancePath = ImageIdentityModeIndex == 1 && HasAppearanceImage ? AppearanceImage.Path : null,
            AspectRatio = ImageAspectRatioValue,
            Resolution = ImageResolutionValue,
            Replicate = ImageReplicatePose,
            AccessorySource = AccessorySource,
            PhotoFinish = Settings.PhotoFinish,
            PhotoCreativeVersion = UseImageDirectorMode ? 1 : 0,
        },
    };

    private string AccessorySource => ImageAccessorySourceIndex == 1 ? "reference" : "outfit";

    private void FillPhotoJob(JobRecord job, bool preferLocalPreview)
    {
        job.ImageGenerationCount = Math.Clamp(ImageGenerationCount, 1, 30);
        job.AspectRatioOverride = ImageAspectRatioValue;
        job.ImageResolution = ImageResolutionValue;
        job.PhotoCaptureMode = PhotoCaptureMode;
        job.PhotoLineSet = PhotoLineSetFor(PhotoCaptureMode);
        job.PhotoTextCompanions = PhotoTextCompanions;
        job.PhotoShotScript = PhotoShotScriptIndex;
        job.ImageReplicatePose = ImageReplicatePose;
        job.ImageAccessorySource = AccessorySource;
        job.PhotoStyleReference = PhotoStyle;
        job.PhotoFinish = Settings.PhotoFinish;
        job.ImageFramingPlan = BuildFramingPlan(job.ImageGenerationCount).ToList();
        job.PhotoBackgroundPaths = PhotoBackgroundPaths.Count > 0 ? PhotoBackgroundPaths.ToList() : PhotoStyleBackgroundPaths.ToList();
        var reference = StyleReferenceImages.FirstOrDefault();
        job.StyleToneTargetPath = preferLocalPreview ? reference?.PreviewPath : reference?.Path;
        if (IsProductPhoto)
        {
            job.ImageIdentitySource = ModelPhotoIdentitySource.None;
            return;
        }
        job.ImageIdentitySource = ImageIdentitySource;
        job.ImageOutfitIdentityIndex = ImageIdentityModeIndex == 0 ? Math.Max(0, ImageOutfitIdentityIndex) : null;
        if (ImageIdentityModeIndex == 1 && HasAppearanceImage) job.AppearanceImagePath = AppearanceImage.Path;
        if (ImageIdentityModeIndex == 3 && HasRerunRandomIdentity)
        {
            job.RandomIdentitySeed = RerunRandomIdentitySeed!;
            job.RandomIdentityGender = RerunRandomIdentityGender ?? "";
            job.RandomIdentityEnglish = RerunRandomIdentityProfile;
            job.RandomIdentitySummary = RerunRandomIdentitySummary;
        }
        else if (ImageIdentityModeIndex == 3)
            job.RandomIdentityGender = RandomIdentityGenderIndex switch { 1 => "FEMALE", 2 => "MALE", _ => "" };
    }

    /// <summary>Puts a history photo job's inputs and options back, so it can be shot again.</summary>
    public void RestorePhotoForRerun(JobRecord job)
    {
        IsImageMode = true;
        IsLongVideoWorkspace = false;
        ClearPhotoBatch();
        ClearReferenceBatch();
        Title = job.Title;
        SetImagePathsDetailed(new[] { job.ImagePath }.Concat(job.ExtraImagePaths).Where(File.Exists).Select(path => path!));
        ClearProductImages();
        AppendProductImagePathsDetailed(job.ProductImagePaths.Where(File.Exists));
        PhotoCaptureModeIndex = job.PhotoCaptureMode == PhotoCaptureMode.Catalog ? 1 : 0;
        ImageGenerationCount = Math.Max(1, job.ImageGenerationCount);
        ImageAspectRatioIndex = Math.Max(0, Array.IndexOf(AspectRatios, job.AspectRatioOverride));
        ImageResolutionIndex = job.ImageResolution == "4K" ? 1 : 0;
        PhotoTextCompanions = job.PhotoTextCompanions;
        PhotoShotScriptIndex = job.PhotoShotScript;
        ImageReplicatePose = job.ImageReplicatePose;
        CurrentCatalogSource = job.CatalogSource;
        SetPhotoBackgroundPaths(job.PhotoBackgroundPaths.Where(File.Exists));
        SetAppearanceImagePath(File.Exists(job.AppearanceImagePath) ? job.AppearanceImagePath : null);
        ImageIdentityModeIndex = job.ImageIdentitySource switch
        {
            ModelPhotoIdentitySource.Specified or ModelPhotoIdentitySource.LookBoard when HasAppearanceImage => 1,
            ModelPhotoIdentitySource.PhotographyReference => 2,
            ModelPhotoIdentitySource.Random or ModelPhotoIdentitySource.RandomSynthetic or ModelPhotoIdentitySource.RandomGenerated => 3,
            _ => 0,
        };
        SetRerunRandomIdentity(job.RandomIdentitySeed, job.RandomIdentityGender, job.RandomIdentityEnglish, job.RandomIdentitySummary);
    }
}
