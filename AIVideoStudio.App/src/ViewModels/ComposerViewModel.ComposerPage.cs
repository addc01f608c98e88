using System.ComponentModel;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.ViewModels;

// What the composer page's bindings read and no other part declares.
public partial class ComposerViewModel
{
    /// <summary>The properties below, by the ones they are read from (raised when those change).</summary>
    private static readonly Dictionary<string, string[]> ComposerPageDependents = new()
    {
        [nameof(VideoPresentationIndex)] = [nameof(IsSingleOutfitPresentationTab), nameof(IsCompilationPresentationTab),
            nameof(IsGroupPresentationTab), nameof(IsProductPresentationTab), nameof(IsLivePresentationTab),
            nameof(VideoPageSubtitle), nameof(VideoSourcesHint)],
        [nameof(IsLongVideoWorkspace)] = [nameof(IsSingleOutfitPresentationTab), nameof(IsCompilationPresentationTab),
            nameof(IsGroupPresentationTab), nameof(IsProductPresentationTab), nameof(IsLivePresentationTab),
            nameof(VideoPageSubtitle)],
        [nameof(VideoSources)] = [nameof(VideoSourcesHint)],
        [nameof(ImageIdentityModeIndex)] = [nameof(IsImageIdentityOutfit), nameof(IsImageIdentitySpecified), nameof(IsImageIdentityRandom)],
        [nameof(PhotoCaptureModeIndex)] = [nameof(CanUseRandomIdentity), nameof(ReferenceBatchHint), nameof(PhotoWorkspaceHelp)],
        [nameof(HasStyleReferenceImages)] = [nameof(CanUsePhotographyIdentity)],
        [nameof(ImageAspectRatioIndex)] = [nameof(ImageAspectRatioSummary), nameof(ShowImageAspectPreview),
            nameof(ImageAspectPreviewWidth), nameof(ImageAspectPreviewHeight)],
        [nameof(PhotoStyleBackgroundPaths)] = [nameof(HasPhotoStyleBackgrounds), nameof(PhotoBackgroundHelpText)],
        [nameof(PhotoBackgroundPaths)] = [nameof(PhotoBackgroundLabel), nameof(PhotoBackgroundHelpText)],
        [nameof(PhotoStyle)] = [nameof(ReferenceBatchHint)],
        [nameof(BuyerShowPhotoBatches)] = [nameof(HasBuyerShowPhotoBatchItems)],
        [nameof(ReferenceBatchSummary)] = [nameof(ReferenceBatchSelectionSummary)],
        [nameof(ImageGenerationCount)] = [nameof(LibraryActionCapacityForUi), nameof(PhotoFixedActionAllocationText), nameof(CostSceneText),
            nameof(ShowLibraryActionPreference), nameof(PhotoFixedActionsHint)],
        [nameof(IsPersonPhoto)] = [nameof(ShowPhotoFramingSettings), nameof(ShowPhotoPoseControls), nameof(ShowPhotoFixedActions),
            nameof(ShowLibraryActionPreference)],
        [nameof(HasAnyBuyerShowPhotoBatch)] = [nameof(ShowPhotoFramingSettings), nameof(ShowPhotoPoseControls),
            nameof(ShowPhotoFixedActions), nameof(ShowPhotoBackgroundInput), nameof(ShowLibraryActionPreference)],
        [nameof(PhotoShotMix)] = [nameof(PhotoShotMixSummary)],
        [nameof(PhotoShotWalk)] = [nameof(PhotoShotMixSummary)],
        [nameof(ImageFixedAction1)] = [nameof(PhotoFixedActionsSummary), nameof(ImageFixedActionName1), nameof(ImageFixedActionPreview1),
            nameof(ShowLibraryActionPreference), nameof(PhotoFixedActionsHint)],
        [nameof(ImageFixedAction2)] = [nameof(PhotoFixedActionsSummary), nameof(ImageFixedActionName2), nameof(ImageFixedActionPreview2),
            nameof(ShowLibraryActionPreference), nameof(PhotoFixedActionsHint)],
        [nameof(ImageFixedAction3)] = [nameof(PhotoFixedActionsSummary), nameof(ImageFixedActionName3), nameof(ImageFixedActionPreview3),
            nameof(ShowLibraryActionPreference), nameof(PhotoFixedActionsHint)],
        [nameof(RandomIdentityGenderIndex)] = [nameof(RandomIdentitySummary)],
        [nameof(ActionCategoryIndex)] = [nameof(PhotoActionLibrarySummary)],
        [nameof(PreferLibraryActions)] = [nameof(PhotoFixedActionAllocationText)],
        [nameof(LibraryActionMatchCount)] = [nameof(PhotoFixedActionAllocationText)],
        [nameof(PhotoFixedActionsSummary)] = [nameof(PhotoFixedActionAllocationText)],
        [nameof(CostTotalAmount)] = [nameof(CostSceneText)],
        // The photo finish dialog saves the settings; the page then reloads the provider context, which raises this.
        [nameof(ProviderNotReady)] = [nameof(PhotoFinishStatus)],
    };

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName is { } name && ComposerPageDependents.TryGetValue(name, out var dependents))
            foreach (var dependent in dependents) base.OnPropertyChanged(new PropertyChangedEventArgs(dependent));
    }

    // The video tabs: 0 one outfit, 1 a compilation, 2 several people, 3 the product video, 4 LIVE; none while the long video is open.
    public bool IsSingleOutfitPresentationTab => !IsLongVideoWorkspace && VideoPresentationIndex == 0;
    public bool IsCompilationPresentationTab => !IsLongVideoWorkspace && VideoPresentationIndex == 1;
    public bool IsGroupPresentationTab => !IsLongVideoWorkspace && VideoPresentationIndex == 2;
    public bool IsProductPresentationTab => !IsLongVideoWorkspace && VideoPresentationIndex == 3;
    public bool IsLivePresentationTab => !IsLongVideoWorkspace && VideoPresentationIndex == 4;

    // The photo identity modes (see ImageIdentityModeIndex); the reference's person needs a reference, a random model a person shoot.
    public bool IsImageIdentityOutfit => ImageIdentityModeIndex == 0;
    public bool IsImageIdentitySpecified => ImageIdentityModeIndex == 1;
    public bool IsImageIdentityRandom => ImageIdentityModeIndex == 3;
    public bool CanUsePhotographyIdentity => HasStyleReferenceImages;
    public bool CanUseRandomIdentity => IsPersonPhoto;
    /// <summary>In RandomIdentityGenderIndex order.</summary>
    public IReadOnlyList<string> RandomIdentityGenderOptions { get; } = ["跟随商品", "女", "男"];

    public string ImageAspectRatioSummary => ImageAspectRatioValue is { } ratio ? "画幅 " + ratio : "画幅跟随摄影参考";
    public bool ShowImageAspectPreview => ImageAspectRatioValue is not null;
    /// <summary>The chosen ratio as a small frame whose long side is 24.</summary>
    public double ImageAspectPreviewWidth => AspectPreviewSide(0);
    public double ImageAspectPreviewHeight => AspectPreviewSide(1);

    private double AspectPreviewSide(int side)
    {
        if (ImageAspectRatioValue?.Split(':') is not [var width, var height]) return 24;
        double w = double.Parse(width), h = double.Parse(height);
        return 24 * (side == 0 ? w : h) / Math.Max(w, h);
    }

    public bool HasPhotoStyleBackgrounds => PhotoStyleBackgroundPaths.Count > 0;
    public bool HasBuyerShowPhotoBatchItems => BuyerShowPhotoBatches is { Length: > 0 };
    public string ReferenceBatchSelectionSummary => $"已选 {ReferenceBatchSelectedPaths.Count}/{ReferenceBatchItems.Count} 张";
    /// <summary>The library-action count can reach every shot of the job.</summary>
    public int LibraryActionCapacityForUi => Math.Max(0, ImageGenerationCount);

    // A buyer-show set brings its own framing, poses and scene, so those settings are shown only without one.
    public bool ShowPhotoFramingSettings => IsPersonPhoto && !HasAnyBuyerShowPhotoBatch;
    public bool ShowPhotoPoseControls => IsPersonPhoto && !HasAnyBuyerShowPhotoBatch;
    public bool ShowPhotoFixedActions => IsPersonPhoto && !HasAnyBuyerShowPhotoBatch;
    public bool ShowPhotoBackgroundInput => !HasAnyBuyerShowPhotoBatch;

    /// <summary>The angle split as the shot-mix dialog sets it, e.g. "正面 40% · 三分之四 30% · 侧面 20% · 回眸 10%".</summary>
    public string PhotoShotMixSummary
    {
        get
        {
            var mix = PhotoAngleMix.TryParse(PhotoShotMix, out var parsed) ? parsed : PhotoAngleMix.Auto;
            return string.Join(" · ", new[] { ("正面", mix.Front), ("三分之四", mix.ThreeQuarter), ("侧面", mix.Profile), ("回眸", mix.LookBack) }
                .Where(part => part.Item2 > 0).Select(part => $"{part.Item1} {part.Item2:0}%")) + (PhotoShotWalk ? " · 走动" : "");
        }
    }

    public string PhotoFixedActionsSummary => CaptureFixedActions().Count(id => id.Length > 0) is var count and > 0
        ? $"已固定 {count}/3 个动作" : "未固定动作";

    // The fixed action in each slot is a white model of the library, shown by its name and image.
    public string ImageFixedActionName1 => FixedActionEntry(ImageFixedAction1)?.Name ?? "";
    public string ImageFixedActionName2 => FixedActionEntry(ImageFixedAction2)?.Name ?? "";
    public string ImageFixedActionName3 => FixedActionEntry(ImageFixedAction3)?.Name ?? "";
    public string? ImageFixedActionPreview1 => FixedActionEntry(ImageFixedAction1)?.Path;
    public string? ImageFixedActionPreview2 => FixedActionEntry(ImageFixedAction2)?.Path;
    public string? ImageFixedActionPreview3 => FixedActionEntry(ImageFixedAction3)?.Path;

    private static PhotoWhiteModelEntry? FixedActionEntry(string id) =>
        id.Length == 0 ? null : PhotoWhiteModelStore.ListLibrary(null).FirstOrDefault(entry => entry.Id == id);

    /// <summary>Who the random model is (see RandomIdentityGenderIndex): a chosen gender, else the one the product and references suggest.</summary>
    public string RandomIdentitySummary => RandomIdentityGenderIndex switch
    {
        1 => "每次提交生成一位随机女模特",
        2 => "每次提交生成一位随机男模特",
        _ => "按商品和参考人物判断性别，生成一位随机模特",
    };

    public string PhotoFinishStatus => Settings.PhotoFinish is { Enabled: true } ? "后期 · 已开启" : "后期 · 未开启";

    /// <summary>The white-model library's filters (PhotoWhiteModelStore.ListLibrary), then its categories; picked by ActionCategoryIndex.</summary>
    public IReadOnlyList<string> ActionCategoryChoices =>
        ["全部", "系统", "我的", .. PhotoWhiteModelStore.ListLibrary(null).Select(entry => entry.Category)
            .Where(category => !string.IsNullOrWhiteSpace(category)).Distinct().Except(["全部", "系统", "我的"])];

    public string PhotoActionLibrarySummary => ActionCategoryChoices.ElementAtOrDefault(ActionCategoryIndex) is { } category
        ? $"{category}：{PhotoWhiteModelStore.ListLibrary(category).Count} 个动作" : "";

    /// <summary>How many of the job's shots take a fixed action and how many a library action.</summary>
    public string PhotoFixedActionAllocationText =>
        $"共 {Math.Max(1, ImageGenerationCount)} 张：固定动作 {CaptureFixedActions().Count(id => id.Length > 0)} 个 · 动作库 {CaptureLibraryActionMatchCount()} 张";

    public string PhotoBackgroundLabel => PhotoBackgroundPaths.Count > 0 ? $"背景参考（{PhotoBackgroundPaths.Count} 张）" : "背景参考";

    /// <summary>What the shoot's background follows when none is chosen: the style's backgrounds, else the photography reference.</summary>
    public string PhotoBackgroundHelpText => PhotoBackgroundPaths.Count > 0 ? "按所选背景拍摄。"
        : HasPhotoStyleBackgrounds ? "未选背景时沿用风格背景。" : "未选背景时跟随摄影参考。";

    public string ReferenceBatchHint => ReferenceBatchReplicateAvailable
        ? "每张参考图各拍一单，穿上你的服装复刻其动作与构图。"
        : "风格拍摄和商品图不能按目录复刻参考图。";

    /// <summary>What the estimate beside the title is for; empty (hidden) while there is none.</summary>
    public string CostSceneText => CostTotalAmount.Length > 0 ? $"拍照 {Math.Max(1, ImageGenerationCount)} 张 · 预计 {CostTotalAmount}" : "";

    private int FixedActionCount => CaptureFixedActions().Count(id => id.Length > 0);

    /// <summary>The action library fills the shots the fixed actions leave, so it is offered only while some are left.</summary>
    public bool ShowLibraryActionPreference => ShowPhotoFixedActions && FixedActionCount < Math.Max(1, ImageGenerationCount);

    public string PhotoFixedActionsHint => FixedActionCount > 0
        ? $"前 {FixedActionCount} 张按固定动作拍，其余可从动作库取动作。" : "不固定动作时，可从动作库取动作。";

    public string PhotoWorkspaceHelp => IsProductPhoto
        ? "商品图：加产品图，按背景和画幅拍静物图。" : "模特图：加服装图，选模特和摄影参考后拍上身图。";

    public string VideoPageSubtitle => IsLongVideoWorkspace ? "分段规划，生成超清长视频" : VideoPresentationIndex switch
    {
        1 => "几套穿搭合成一条合集视频",
        2 => "几位人物同框出镜",
        3 => "用产品图和资料做原创短片",
        4 => "用参考照片做 LIVE 短片",
        _ => "一套穿搭做一条视频",
    };

    public string VideoSourcesHint => (IsVideoGroup ? "每张图是一位出镜人物，至少两张。"
        : IsVideoCollection ? "每张图是一套穿搭，按顺序合成。" : "加穿搭图或商品图作为出镜服装。") + $"已加 {VideoSources.Count} 张。";
}
